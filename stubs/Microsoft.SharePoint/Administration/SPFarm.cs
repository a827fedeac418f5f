// Stand-in for the SharePoint server: the farm reports SharePoint Server 2016's version.
using System;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        public static SPFarm Local { get; } = new SPFarm();

        public Version BuildVersion { get; } = new Version(16, 0, 4351, 1000);
    }
}
