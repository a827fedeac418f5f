<%@ Application Language="C#" %>
<script runat="server">
    // Sign-in is SharePoint's: here each request runs as the account that web.config's ExampleUser names.
    void Application_AuthenticateRequest(object sender, EventArgs e)
    {
        string user = System.Configuration.ConfigurationManager.AppSettings["ExampleUser"];
        if (!string.IsNullOrEmpty(user))
        {
            Context.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(user), new string[0]);
        }
    }
</script>
