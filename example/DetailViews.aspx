<%@ Page Language="C#" %>
<%@ Register TagPrefix="ae" Namespace="IxsaTra" Assembly="IxsaTra" %>
<%-- A second page of the example site: the directory with each kind of Detail View link. --%>
<!DOCTYPE html>
<html>
<head runat="server"><title>AE Employee Directory: detail views</title></head>
<body>
<form id="form1" runat="server">
<ae:AlneTor ID="EditPopup" runat="server" ListName="Staff" Template="Last Name;First Name" DetailView="editview/popup=Last Name" />
<ae:AlneTor ID="Card" runat="server" ListName="Staff" Template="Last Name;First Name" DetailView="detailpopup=Last Name/Template=Card.txt" />
<ae:AlneTor ID="OwnPage" runat="server" ListName="Staff" Template="Last Name;First Name" DetailView="/People.aspx^=First Name" />
</form>
</body>
</html>
