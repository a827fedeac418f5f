// Stand-in for the SharePoint server: a list's fields, read from its <Field> elements. Every list also
// has SharePoint's built-in ID and Attachments fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Microsoft.SharePoint
{
    public enum SPFieldType { Invalid, Text, Note, DateTime, Counter, Choice, Lookup, Number, URL, MultiChoice, Attachments, User }

    public static class SPBuiltInFieldId
    {
        public static readonly Guid Attachments = new Guid("67df98f4-9dec-48ff-a553-29bece9c5bf4");
    }

    public class SPField
    {
        internal SPField(string internalName, string title, string typeAsString, Guid id)
        {
            InternalName = internalName;
            Title = title;
            TypeAsString = typeAsString;
            Id = id;
            SPFieldType type;
            // Types this enum lacks, such as Boolean or Integer, come out as Invalid, whereas
            // SharePoint's SPFieldType has members for them.
            Type = Enum.TryParse(typeAsString.Replace("Multi", ""), out type) ? type : SPFieldType.Invalid;
            if (typeAsString == "MultiChoice")
            {
                Type = SPFieldType.MultiChoice;
            }
        }

        public string InternalName { get; private set; }
        public string Title { get; private set; }
        internal string TypeAsString { get; private set; }
        public SPFieldType Type { get; private set; }
        internal Guid Id { get; private set; }

        public Type FieldValueType
        {
            get
            {
                if (TypeAsString == "LookupMulti")
                {
                    return typeof(SPFieldLookupValueCollection);
                }
                // Every field that is not a lookup gives string here, while SharePoint's own field
                // classes give, for instance, double for a number field and SPFieldUserValue for a
                // person.
                return Type == SPFieldType.Lookup ? typeof(SPFieldLookupValue) : typeof(string);
            }
        }
    }

    public class SPFieldLookup : SPField
    {
        internal SPFieldLookup(string internalName, string title, string typeAsString, Guid id, string lookupList, Guid lookupWebId)
            : base(internalName, title, typeAsString, id)
        {
            LookupList = lookupList;
            LookupWebId = lookupWebId;
        }

        public string LookupList { get; private set; }
        public Guid LookupWebId { get; private set; }
    }

    public class SPFieldCollection : IEnumerable
    {
        private readonly List<SPField> fields = new List<SPField>();

        internal SPFieldCollection(SPList list, XmlNodeList xml)
        {
            foreach (XmlElement e in xml)
            {
                string name = e.GetAttribute("Name");
                string title = e.HasAttribute("DisplayName") ? e.GetAttribute("DisplayName") : name;
                string type = e.GetAttribute("Type");
                Guid id = e.HasAttribute("ID") ? new Guid(e.GetAttribute("ID")) : Guid.Empty;
                if (type.StartsWith("Lookup"))
                {
                    Guid web = e.HasAttribute("WebId") ? new Guid(e.GetAttribute("WebId")) : list.ParentWeb.ID;
                    fields.Add(new SPFieldLookup(name, title, type, id, e.GetAttribute("List"), web));
                }
                else
                {
                    fields.Add(new SPField(name, title, type, id));
                }
            }
            // Only ID and Attachments are supplied: a SharePoint list also has built-in fields
            // such as Title, Created, Modified, Author and Editor, which are absent here unless
            // the XML declares them.
            if (Find("ID") == null)
            {
                fields.Add(new SPField("ID", "ID", "Counter", Guid.Empty));
            }
            if (Find("Attachments") == null)
            {
                fields.Add(new SPField("Attachments", "Attachments", "Attachments", SPBuiltInFieldId.Attachments));
            }
        }

        // By display name first, then by internal name; null where the list has no such field.
        internal SPField Find(string name)
        {
            return fields.Find(f => f.Title == name) ?? fields.Find(f => f.InternalName == name);
        }

        public SPField this[string name]
        {
            get { return GetField(name); }
        }

        public SPField this[Guid id]
        {
            get
            {
                SPField field = fields.Find(f => f.Id == id);
                if (field == null)
                {
                    throw new ArgumentException("Value does not fall within the expected range.");
                }
                return field;
            }
        }

        public bool ContainsField(string name)
        {
            return Find(name) != null;
        }

        public SPField GetField(string name)
        {
            SPField field = Find(name);
            if (field == null)
            {
                throw new ArgumentException("Column '" + name + "' does not exist. It may have been deleted by another user.");
            }
            return field;
        }

        public SPField GetFieldByInternalName(string name)
        {
            SPField field = fields.Find(f => f.InternalName == name);
            if (field == null)
            {
                throw new ArgumentException("Value does not fall within the expected range.");
            }
            return field;
        }

        public IEnumerator GetEnumerator()
        {
            return fields.GetEnumerator();
        }

        internal IEnumerable<SPField> All
        {
            get { return fields; }
        }
    }

    public class SPFieldLookupValue
    {
        internal SPFieldLookupValue(int lookupId, string lookupValue)
        {
            LookupId = lookupId;
            LookupValue = lookupValue;
        }

        internal int LookupId { get; private set; }
        public string LookupValue { get; private set; }

        public override string ToString()
        {
            return LookupId + ";#" + LookupValue;
        }
    }

    // A multi-value lookup as SharePoint stores it: "1;#First;#2;#Second".
    public class SPFieldLookupValueCollection : List<SPFieldLookupValue>
    {
        internal SPFieldLookupValueCollection(string fieldValue)
        {
            string[] parts = fieldValue.Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                Add(new SPFieldLookupValue(int.Parse(parts[i]), parts[i + 1]));
            }
        }

        public override string ToString()
        {
            return string.Join(";#", this.Select(v => v.ToString()));
        }
    }
}
