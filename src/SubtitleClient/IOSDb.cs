using System.Collections;
using CookComputing.XmlRpc;

namespace SubtitleClient
{
    /// <summary>
    /// The calls of the subtitle service's XML-RPC interface, made through XmlRpcProxyGen.
    /// </summary>
    public interface IOSDb : IXmlRpcProxy
    {
        /// <summary>
        /// Logs in; empty user and password log in anonymously. The result holds the "token".
        /// </summary>
        Hashtable LogIn(string username, string password, string language, string useragent);

        oDownloadSummaryList SearchSubtitles(string token, lMovieInfo[] movies);

        oDownloadDataList DownloadSubtitles(string token, string[] ids);

        Hashtable LogOut(string token);
    }
}
