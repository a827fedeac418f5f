// Stand-in for the SharePoint server: runs a CAML query over a list's items: <Where> with And, Or,
// Eq, Contains and BeginsWith on a FieldRef's internal name, compared without regard to case on the
// text of each value (the text part of a lookup or person, each part of a multi value, a term's label);
// <OrderBy> with its FieldRefs; <RowLimit>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.SharePoint
{
    internal static class Caml
    {
        public static List<SPListItem> Select(SPList list, string caml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Caml>" + caml + "</Caml>");
            IEnumerable<SPListItem> items = list.Items.All;
            XmlElement where = doc.SelectSingleNode("//Where/*") as XmlElement;
            if (where != null)
            {
                items = items.Where(item => Matches(list, where, item));
            }
            XmlNodeList order = doc.SelectNodes("//OrderBy/FieldRef");
            if (order.Count > 0)
            {
                List<SPListItem> sorted = items.ToList();
                sorted.Sort((a, b) => Compare(list, order, a, b));
                items = sorted;
            }
            XmlNode limit = doc.SelectSingleNode("//RowLimit");
            if (limit != null)
            {
                items = items.Take(int.Parse(limit.InnerText.Trim()));
            }
            return items.ToList();
        }

        private static bool Matches(SPList list, XmlElement condition, SPListItem item)
        {
            IEnumerable<XmlElement> operands = condition.ChildNodes.OfType<XmlElement>();
            switch (condition.Name)
            {
                case "And":
                    return operands.All(c => Matches(list, c, item));
                case "Or":
                    return operands.Any(c => Matches(list, c, item));
            }
            string value = condition["Value"].InnerText;
            IEnumerable<string> texts = Texts(Value(list, condition, item));
            switch (condition.Name)
            {
                case "Eq":
                    return texts.Any(t => string.Equals(t, value, StringComparison.OrdinalIgnoreCase));
                case "Contains":
                    return texts.Any(t => t.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0);
                case "BeginsWith":
                    return texts.Any(t => t.StartsWith(value, StringComparison.OrdinalIgnoreCase));
            }
            // Every other CAML element ends here, Neq, Gt, Lt, IsNull and In among them, all of
            // which SharePoint's own queries accept.
            throw new NotSupportedException("CAML element <" + condition.Name + "> is not supported.");
        }

        private static string Value(SPList list, XmlElement fieldRefHolder, SPListItem item)
        {
            XmlElement fieldRef = fieldRefHolder.Name == "FieldRef" ? fieldRefHolder : fieldRefHolder["FieldRef"];
            string name = fieldRef.GetAttribute("Name");
            SPField field = list.Fields.All.FirstOrDefault(f => f.InternalName == name || f.InternalName.Replace(" ", "_x0020_") == name);
            if (field == null)
            {
                throw new ArgumentException("One or more field types are not installed properly. Field: " + name);
            }
            return item.Text(field);
        }

        private static int Compare(SPList list, XmlNodeList order, SPListItem a, SPListItem b)
        {
            foreach (XmlElement fieldRef in order)
            {
                string x = Texts(Value(list, fieldRef, a)).FirstOrDefault() ?? "";
                string y = Texts(Value(list, fieldRef, b)).FirstOrDefault() ?? "";
                double dx, dy;
                // SharePoint orders by the field's type, but this stub judges by the text alone,
                // so in a Text field "9" and "10" sort as 9, 10 here, where SharePoint puts "10"
                // first.
                int result = double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out dx) && double.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out dy)
                    ? dx.CompareTo(dy)
                    : string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
                if (result != 0)
                {
                    return fieldRef.GetAttribute("Ascending").ToLowerInvariant() == "false" ? -result : result;
                }
            }
            return 0;
        }

        private static readonly Regex Term = new Regex(@"^(.*)\|[0-9a-fA-F-]{36}$");

        // The texts a stored value stands for: "3;#Sales" is Sales, ";#A;#B;#" is A and B,
        // "1;#A;#2;#B" is A and B, "1;#Anna Adams,#i:0#.w|..." is Anna Adams, "Term|guid" is Term.
        internal static IEnumerable<string> Texts(string value)
        {
            string[] parts = value.Split(new[] { ";#" }, StringSplitOptions.None);
            int id;
            if (value.StartsWith(";#"))
            {
                return parts.Where(p => p != "");
            }
            if (parts.Length > 1 && int.TryParse(parts[0], out id))
            {
                return parts.Where((p, i) => i % 2 == 1).Select(p => p.Split(new[] { ",#" }, StringSplitOptions.None)[0]);
            }
            string[] terms = value.Split(';');
            if (terms.All(t => Term.IsMatch(t)))
            {
                return terms.Select(t => Term.Match(t).Groups[1].Value);
            }
            return new[] { value };
        }
    }
}
