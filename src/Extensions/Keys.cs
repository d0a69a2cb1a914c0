/*
 * Holds shared string key constants for page index and sort key.
 */
namespace ElbeVel.Web.Extensions
{
    public static class Keys
    {
        public const string PageIndex = "pagenum";
        public const string SortKey = "sortkey";
    }
}
