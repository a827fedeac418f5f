// Stand-in for ASP.NET's ConnectionConsumerAttribute, compiled into IxsaTra.dll: Mono has none.
namespace System.Web.UI.WebControls.WebParts
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ConnectionConsumerAttribute : Attribute
    {
        public ConnectionConsumerAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; private set; }
    }
}
