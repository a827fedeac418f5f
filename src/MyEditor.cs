/*
 * Provides an editor panel that shows only a fixed product notice and the shared license text; it
 * edits no properties.
 */
using System;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace IxsaTra
{
    public class MyEditor : EditorPart
    {
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("AE Employee Directory Web Part");
            writer.Write("<br>&copy; 2024 <a href='http://www.torvatec.example/sharepoint' title='Torvatec Engineering Sharepoint Homepage'>TORVATEC ENGINEERING AG</a>");
            writer.Write("<br><span style='color:gray'>Version 1.2.49</span>");
            writer.Write("&nbsp;<a href='http://www.torvatec.example/apps/page.asp?Q=5785' target=_blank>(Details..)</a>");

            if (AlneTor.licenseInfo != "")
            {
                // Shows the static license text only when it is not empty.
                writer.Write("<br/><font color=green>" + AlneTor.licenseInfo + "</font>");
            }
        }
        public override void SyncChanges()
        {
            return;
        }
        /// <summary>
        /// Returning true without changing anything leaves the web part as it was.
        /// </summary>
        public override bool ApplyChanges()
        {
            return true;
        }
    }
}
