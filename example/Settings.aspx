<%@ Page Language="C#" %>
<%@ Register TagPrefix="ae" Namespace="IxsaTra" Assembly="IxsaTra" %>
<%-- A second page of the example site: the directory with settings that the query string cannot give. --%>
<!DOCTYPE html>
<html>
<head runat="server"><title>AE Employee Directory: settings</title>
<%-- SharePoint's page scripts keep this list of functions to run on load. --%>
<script type="text/javascript">var _spBodyOnLoadFunctionNames = [];</script>
</head>
<body>
<form id="form1" runat="server">
<ae:AlneTor ID="EditPopup" runat="server" ListName="Staff" Template="Last Name;First Name" DetailView="editview/popup=Last Name" />
<ae:AlneTor ID="Card" runat="server" ListName="Staff" Template="Last Name;First Name" DetailView="detailpopup=Last Name/Template=Card.txt" />
<ae:AlneTor ID="OwnPage" runat="server" ListName="Staff" Template="Last Name;First Name" DetailView="/People.aspx^=First Name" />
<ae:AlneTor ID="Semicolon" runat="server" ListName="Staff" Template="Last Name;First Name;Job Title" ExportEnabled="true" CSVSeparator=";" />
<ae:AlneTor ID="Unicode" runat="server" ListName="Staff" Template="Last Name;First Name" ExportEnabled="true" CSVSeparator=",/unicode" />
<ae:AlneTor ID="BadKey" runat="server" ListName="Staff" Template="Last Name" LicenseKey="AESD-2-x" />
<ae:AlneTor ID="Utf8" runat="server" ListName="Staff" Template="Last Name;First Name" ExportEnabled="true" CSVSeparator=",/utf-8" />
</form>
</body>
</html>
