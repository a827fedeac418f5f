// Stand-in for the SharePoint server: a list is one XML file of the web's App_Data folder, holding
// <Field Name DisplayName Type [List]>, <View Name Scope> with its CAML <Query>, and <Item ID ...> whose
// attributes are the values as SharePoint stores them as text, by internal name. An item's attachments
// are the files of <web>/Lists/<title>/Attachments/<ID>/ in the site.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Xml;

namespace Microsoft.SharePoint
{
    public enum PAGETYPE { PAGE_DISPLAYFORM = 4, PAGE_EDITFORM = 6, PAGE_NEWFORM = 8 }

    public enum SPViewScope { Default, Recursive, FilesOnly }

    [Flags]
    public enum SPBasePermissions : long { AddListItems = 2 }

    public class SPList
    {
        private readonly XmlElement xml;

        internal SPList(SPWeb web, string file)
        {
            ParentWeb = web;
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            xml = doc.DocumentElement;
            Title = xml.GetAttribute("Title");
            ID = new Guid(xml.GetAttribute("ID"));
            // An int here, where SharePoint's BaseTemplate is of type SPListTemplateType.
            BaseTemplate = xml.HasAttribute("BaseTemplate") ? int.Parse(xml.GetAttribute("BaseTemplate")) : 100;
            Fields = new SPFieldCollection(this, xml.SelectNodes("Field"));
            Views = new SPViewCollection(xml.SelectNodes("View"));
            Forms = new SPFormCollection(this);
        }

        internal SPWeb ParentWeb { get; private set; }
        public string Title { get; private set; }
        internal Guid ID { get; private set; }
        public int BaseTemplate { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPViewCollection Views { get; private set; }
        public SPFormCollection Forms { get; private set; }

        public SPFolder RootFolder
        {
            // The folder is named after the list's current title, whereas in SharePoint it keeps
            // the URL given when the list was created, which need not match the title.
            get { return new SPFolder(ParentWeb.ServerRelativeUrl + "/Lists/" + Title); }
        }

        public string DefaultViewUrl
        {
            get { return RootFolder.ServerRelativeUrl + "/AllItems.aspx"; }
        }

        public SPListItemCollection Items
        {
            get
            {
                return new SPListItemCollection(xml.SelectNodes("Item").Cast<XmlElement>().Select(e => new SPListItem(this, e)));
            }
        }

        // Permissions are SharePoint's: here whoever is signed in may do anything, and nobody else.
        public bool DoesUserHavePermissions(SPBasePermissions permissions)
        {
            return HttpContext.Current.User != null && HttpContext.Current.User.Identity.IsAuthenticated;
        }

        public SPListItemCollection GetItems(SPView view)
        {
            // Only the view's <Query> element is run: its Scope and a <RowLimit> beside the Query,
            // which SharePoint's GetItems applies, are ignored here.
            return new SPListItemCollection(Caml.Select(this, view.Query));
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = Items.FirstOrDefault(i => i.ID == id);
            if (item == null)
            {
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            }
            return item;
        }
    }

    public class SPFolder
    {
        internal SPFolder(string url)
        {
            ServerRelativeUrl = url;
        }

        public string ServerRelativeUrl { get; private set; }
    }

    public class SPForm
    {
        internal SPForm(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }

    public class SPFormCollection
    {
        private readonly SPList list;

        internal SPFormCollection(SPList list)
        {
            this.list = list;
        }

        public SPForm this[PAGETYPE type]
        {
            get
            {
                string page = type == PAGETYPE.PAGE_EDITFORM ? "EditForm" : type == PAGETYPE.PAGE_NEWFORM ? "NewForm" : "DispForm";
                return new SPForm("Lists/" + list.Title + "/" + page + ".aspx");
            }
        }
    }

    public class SPView
    {
        internal SPView(XmlElement xml)
        {
            Name = xml.GetAttribute("Name");
            Scope = xml.HasAttribute("Scope") ? (SPViewScope)Enum.Parse(typeof(SPViewScope), xml.GetAttribute("Scope")) : SPViewScope.Default;
            SchemaXml = xml.OuterXml;
            XmlNode query = xml.SelectSingleNode("Query");
            Query = query == null ? "" : query.OuterXml;
        }

        internal string Name { get; private set; }
        public SPViewScope Scope { get; set; }
        public string SchemaXml { get; private set; }
        internal string Query { get; private set; }
    }

    public class SPViewCollection
    {
        private readonly List<SPView> views;

        internal SPViewCollection(XmlNodeList xml)
        {
            views = xml.Cast<XmlElement>().Select(e => new SPView(e)).ToList();
        }

        public SPView this[string name]
        {
            get
            {
                SPView view = views.Find(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));
                if (view == null)
                {
                    throw new ArgumentException("The view '" + name + "' does not exist.");
                }
                return view;
            }
        }
    }

    public class SPListItemCollection : IEnumerable
    {
        private readonly List<SPListItem> items;

        internal SPListItemCollection(IEnumerable<SPListItem> items)
        {
            this.items = items.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal SPListItem FirstOrDefault(Func<SPListItem, bool> match)
        {
            return items.FirstOrDefault(match);
        }

        internal IEnumerable<SPListItem> All
        {
            get { return items; }
        }
    }

    public class SPListItem
    {
        private readonly SPList list;
        private readonly XmlElement xml;

        internal SPListItem(SPList list, XmlElement xml)
        {
            this.list = list;
            this.xml = xml;
            ID = int.Parse(xml.GetAttribute("ID"));
        }

        internal int ID { get; private set; }

        public SPFieldCollection Fields
        {
            get { return list.Fields; }
        }

        // By display name or internal name; a field the list lacks throws, as in SharePoint.
        public object this[string name]
        {
            get
            {
                SPField field = list.Fields.Find(name);
                if (field == null)
                {
                    throw new ArgumentException("Value does not fall within the expected range.");
                }
                string text = Text(field);
                switch (field.TypeAsString)
                {
                    case "Attachments":
                        return text == "True";
                    case "Counter":
                        return ID;
                    case "LookupMulti":
                        return text == "" ? null : new SPFieldLookupValueCollection(text);
                }
                // Any other value is its stored text, or null when empty, where SharePoint gives
                // typed values such as a DateTime for a date field or a double for a number field.
                return text == "" ? null : text;
            }
        }

        // The value as text: what the data source shows and what CAML compares.
        internal string Text(SPField field)
        {
            if (field.TypeAsString == "Attachments")
            {
                return Attachments.Count > 0 ? "True" : "False";
            }
            if (field.TypeAsString == "Counter")
            {
                return ID.ToString();
            }
            return xml.GetAttribute(field.InternalName);
        }

        public SPAttachmentCollection Attachments
        {
            get
            {
                string folder = "Lists/" + list.Title + "/Attachments/" + ID + "/";
                string path = HostingEnvironment.MapPath("~/" + (list.ParentWeb.Name == "" ? "" : list.ParentWeb.Name + "/") + folder);
                string[] files = Directory.Exists(path) ? Directory.GetFiles(path).Select(Path.GetFileName).OrderBy(f => f).ToArray() : new string[0];
                return new SPAttachmentCollection(list.ParentWeb.Url + "/" + folder, files);
            }
        }
    }

    public class SPAttachmentCollection : IEnumerable
    {
        private readonly string[] files;

        internal SPAttachmentCollection(string urlPrefix, string[] files)
        {
            UrlPrefix = urlPrefix;
            this.files = files;
        }

        public string UrlPrefix { get; private set; }

        internal int Count
        {
            get { return files.Length; }
        }

        public IEnumerator GetEnumerator()
        {
            return files.GetEnumerator();
        }
    }
}
