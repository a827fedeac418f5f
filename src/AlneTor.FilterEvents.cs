/*
 * Handles postback events from the web part's filter controls: cascaded drop-down lists and the
 * A–Z index link buttons. A cascaded list's change event records the list's number in
 * cascadedComboChanged. Its data binding splits ';#'-delimited lookup and multichoice values into
 * plain entries, then drops repeated texts. An A–Z click stores the chosen character in azIndex,
 * azActive and ViewState, rewinds paging and sets filterSubmitted. The handlers set fields of the
 * partial class rather than returning values.
 */
using System;
using System.Collections;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace IxsaTra
{

    public partial class AlneTor : System.Web.UI.WebControls.WebParts.WebPart
    {

        /// <summary>
        /// Takes the digits after "cascaded" in the list's ID, so ID "filtercascaded3" gives 3. An
        /// ID that starts with "cascaded" (index 0) or lacks it leaves cascadedComboChanged
        /// unchanged. A non-numeric suffix makes Int32.Parse throw.
        /// </summary>
        protected void cascadedCombo_Changed(Object sender, EventArgs e)
        {
            if (trace) { traceLog += "<li><b>CascadedCombo changed</b>"; }
            DropDownList ccCombo = (DropDownList)sender;
            string ccName = ccCombo.ID;
            int ccStart = ccName.IndexOf("cascaded");
            if (ccStart > 0)
            {
                ccName = ccName.Substring(ccStart + 8);
                cascadedComboChanged = Int32.Parse(ccName);
            }
            if (trace) { traceLog = traceLog + ":" + cascadedComboChanged; }
            
        }
        protected void cascadedCombo_DataBound(Object sender, EventArgs e)
        {
            if (trace) { traceLog += "<li><b>Combo DataBound</b>"; }
            DropDownList ccCombo = (DropDownList)sender;            
            // A blank first entry gives the list an empty choice. It is skipped below and, being
            // first, survives duplicate removal.
            ccCombo.Items.Insert(0, new ListItem("",""));

            string ccItem;
            
            // Enumerates a copy because entries are removed and appended inside the loop, so
            // appended items are not revisited.
            foreach (ListItem li in new ArrayList(ccCombo.Items))
            {
                try
                {
                    if (li != null)
                    {

                        ccItem = li.ToString();
                        if (ccItem == null || ccItem.Equals("")) { continue; }
                        if (trace) { traceLog = traceLog + "<br>- Combo Value:" + ccItem; }


                        // For example ";#Red;#Blue;#" becomes "|Red|Blue|", then "Red|Blue", which
                        // adds Red and Blue and removes the original entry.
                        if (ccItem.StartsWith(";#") && ccItem.EndsWith(";#"))
                        {
                            //Multichoice names start with ;# and end with ;#
                            ccItem = ccItem.Replace(";#", "|");
                            ccItem = ccItem.Trim('|');
                            if (trace) { traceLog = traceLog + "|Multichoice=" + ccItem; }
                            string[] ccItems = ccItem.Split('|');
                            for (var i = 0; i < ccItems.Length; i++)
                            {
                                if (trace) { traceLog = traceLog + "|MultiChoice added to Combo:" + ccItems[i]; }
                                ccCombo.Items.Add(ccItems[i]);
                            }
                            ccCombo.Items.Remove(li);
                        }
                        else
                        {
                            // Cuts everything up to the first ";#" from text and value, so
                            // "12;#Sales" becomes "Sales".
                            if (ccItem.Contains(";#"))
                            {
                                li.Value = ccItem.Substring(ccItem.IndexOf(";#") + 2);
                                li.Text = ccItem.Substring(ccItem.IndexOf(";#") + 2);
                                ccItem = ccItem.Substring(ccItem.IndexOf(";#") + 2);
                            }
                            
                        }

                        // Only the lookup branch can still hold ";#" here, since the multichoice
                        // branch replaced every marker.
                        if (ccItem.Contains(";#") == true)
                        {

                                // MLU detected: remove item, add new
                                if (trace) { traceLog += "|MLU"; }
                                ccCombo.Items.Remove(li);
                                // Splitting on '#' and trimming ';' yields alternating ID and text
                                // parts. Parts that parse as integers are dropped, so "A;#2;#B"
                                // adds A and B.
                                string[] sp = ccItem.Split('#');
                                foreach (string s in sp)
                                {
                                    string ccText = s.TrimEnd(new char[] { ';', '#' });
                                    if (trace) { traceLog = traceLog + "<br>- " + ccText; }
                                    int i = 0;
                                    if (!Int32.TryParse(ccText, out i))
                                    {
                                        ccCombo.Items.Add(ccText);
                                        if (trace) { traceLog = traceLog + " ..added"; }
                                    }
                                }

                                if (trace) { traceLog += " ..ok"; }
                       
                        }


                        }
                    }
                catch (Exception ex)
                    {
                    // A failing item is abandoned, and the error is logged only when tracing; the
                    // loop continues with the next item.
                    if (trace)
                    {
                        traceLog += "<li>CascadedCombo exception:" + ex.Message + "<br>" + ex.StackTrace;
                    }
                
                }            };
                
            
            try
            {
                if (trace) { traceLog += "<li>Combo Remove Duplicates"; }

                // Keeps the first occurrence of each text and removes later equal ones. c1 steps
                // back after RemoveAt because the next item shifts into that index. Texts are read
                // through SelectedIndex, so the selection is reset to 0 after each pass.
                for (int c = 0; c < ccCombo.Items.Count; c++)
                {
                    ccCombo.SelectedIndex = c;
                    String itemText = ccCombo.SelectedItem.ToString();
                    traceLog = traceLog + "<br>- " + itemText;

                    for (int c1 = c + 1; c1 < ccCombo.Items.Count; c1++)
                    {

                        ccCombo.SelectedIndex = c1;
                        String otherText = ccCombo.SelectedItem.ToString();

                        if (itemText == otherText)
                        {
                            ccCombo.Items.RemoveAt(c1);
                            c1--;
                            continue;
                        }
                    }
                    ccCombo.SelectedIndex = 0;
                }

            }
            catch (Exception ex)
            { 
                if (trace)
                {
                    traceLog += "<li>CascadedCombo Duplicate Removal exception:" + ex.Message + "<br>" + ex.StackTrace;
                }
                
            }
            if (trace) { traceLog += "<br>Combo DataBound OK"; }

        }


        /// <summary>
        /// The clicked button's ID is the chosen character. "[" is shown as localeString[1] and "]"
        /// as azClear. "[" is saved to ViewState as an empty string, while "]" is saved unchanged.
        /// </summary>
        private void azSubmit_Click(Object sender, EventArgs e)
        {
            LinkButton cmdCat = (LinkButton)sender;
            azIndex = cmdCat.ID;
            string showChar = azIndex;
            if (showChar == "[")
            {
                showChar = localeString[1].Replace(" ", "&nbsp;");
            }

            if (showChar == "]")
            {
                showChar = azClear;
            }

            azActive = azIndex;
            if (trace) { traceLog = traceLog + "<li>AZ changing=" + azIndex; }

            if (azIndex == "[")
                azIndex = "";
            this.ViewState["azIndex"] = azIndex;
            // A new letter rewinds the grid to its first page when paging is on.
            if (pageSize > 0)
            {
                gridView.PageIndex=0;
            }

            if (trace) { traceLog = traceLog + "<li>azClick/azIndex=" + azIndex; }

            filterSubmitted = true;
            // Redraws the clicked button as the active character with azStyle and activeHover,
            // followed by the grey separator azSep.
            cmdCat.Text =
                "<span class=AESDazcharacter style='" + 
                azStyle + 
                "'" + 
                this.activeHover + 
                ">&nbsp;"+
                showChar + "&nbsp;</span>" + "<span style='color:#d0d0d0'>" + azSep + "</span>";

            return;

        }

    }
}
