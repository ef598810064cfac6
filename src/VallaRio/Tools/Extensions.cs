/*
 * CutAt truncates a string to its first cutAt characters; null and shorter strings come back
 * unchanged.
 */
namespace VallaRio.Tools
{
    public static class Extensions
    {
        public static string CutAt(this string str, int cutAt)
        {
            if (str != null && str.Length > cutAt)
                return str.Substring(0, cutAt);
            else
                return str;
        }
    }
}
