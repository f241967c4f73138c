/*
 * Thin static wrappers that URL-decode and URL-encode strings through HttpUtility.
 */
using System.Web;

namespace EvraroWeb
{
    public static class Server
    {
        public static string UrlDecode(string s)
        {
            return HttpUtility.UrlDecode(s);
        }

        public static string UrlEncode(string s)
        {
            return HttpUtility.UrlEncode(s);
        }
    }
}
