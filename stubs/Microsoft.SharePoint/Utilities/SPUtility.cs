// Stand-in for the SharePoint server's utilities that the web part calls.
using System;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        // A short phrase for the time between two dates; "No Date" when both fall on the same day.
        public static string TimeDeltaAsString(DateTime start, DateTime end)
        {
            int days = Math.Abs((end.Date - start.Date).Days);
            if (days == 0)
            {
                return "No Date";
            }
            if (days >= 365)
            {
                return Plural(days / 365, "year");
            }
            return days >= 30 ? Plural(days / 30, "month") : Plural(days, "day");
        }

        private static string Plural(int n, string unit)
        {
            return n + " " + unit + (n == 1 ? "" : "s");
        }
    }

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string value)
        {
            return HttpUtility.HtmlEncode(value);
        }
    }
}
