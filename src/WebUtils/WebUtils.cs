/*
 * Checks online for a newer release of the running program. It downloads a releases page, extracts
 * a version number with a regex and compares it with the entry assembly's major.minor. When the
 * online version is newer, it follows two more scraped links to reach a download URL, resolving
 * each against the page before and upgrading it to https. ExtractString does the scraping and
 * ToSecureUrl the link resolution. The file also declares the browser's COM event interface, whose
 * DispIds must match the dispatch IDs the browser fires.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Reflection;
using System.ComponentModel.Composition;

/* ******************** *\
|* Web utilities module
|*
\* ******************** */

namespace WebUtils
{
    /// <summary>
    /// Utilities to fetch online sites and work with IE browser
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Looks only at the first match and returns the named group's value, or null when nothing
        /// matches or the group took no part in the match.
        /// </summary>
        internal static string ExtractString(this string strData, string Pattern, string MatchName, RegexOptions Options)
        {
            Match MyMatch = null;
            string strReturn = null;
            try
            {
                MyMatch = Regex.Match(strData, Pattern, Options);
                if (MyMatch.Success)
                {
                    // A group name that is not in the pattern gives an unsuccessful group rather
                    // than an exception, so the result is null.
                    if (MyMatch.Groups[MatchName].Success)
                    {
                        strReturn = MyMatch.Groups[MatchName].Value;
                    }
                }
            }
            catch
            {
                // Any exception from Regex, for example a null input or a malformed pattern,
                // reports null just as a failed match does.
                strReturn = null;
            }
            return strReturn;
        }

        /// <summary>
        /// Check the program version if it's one the web then it need to upgraded
        /// </summary>
        /// <param name="downloadUrl">Newer version download Url</param>
        /// <returns>Does need to upgraded?</returns>
        public static bool IsNewVersion(out string downloadUrl, out float onlineVersion)
        {
            #region Local Variables
            string strWebText, strVersion;
            bool result = false;
            #endregion

            downloadUrl = null;
            // onlineVersion stays 0 unless a version is found. Being a float, it holds 1.1 for the
            // text "1.10", while the comparison below uses the text itself.
            onlineVersion = 0;
            // The releases page is both what the caller gets back when nothing newer is found and
            // the base for resolving the first relative link.
            downloadUrl = ("https://languagetranslator.codeplex.com/releases/");

            // Network, parsing and reflection failures all land in the catch below.
            try
            {
                // One WebClient serves both downloads, and disposing it is the caller's only
                // cleanup.
                using (WebClient wcWebSite = new WebClient())
                {
                    // Download the web page
                    strWebText = wcWebSite.DownloadString(downloadUrl);
                    // Extract the version among the text
                    strVersion = strWebText.ExtractString(@"maintitle2.*?slvalues2_3.*?>Version(?<VersionNum>\d{1,2}.\d{1,2})", "VersionNum", RegexOptions.IgnoreCase);
                    // If the version is extracted
                    if (!string.IsNullOrEmpty(strVersion))
                    {
                        // Parse to float
                        onlineVersion = float.Parse(strVersion, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                        // Get the source code version
                        Assembly asmCode = Assembly.GetEntryAssembly();
                        // Build and revision are dropped before comparing, so a running 2.3.5
                        // against an online 2.3 counts as not newer.
                        Version verCode = asmCode.GetName().Version;
                        // The assignment stores the comparison itself, so result is true only when
                        // the online version is strictly greater; versions compare part by part,
                        // so 1.10 is newer than 1.9.
                        if (result = new Version(verCode.Major, verCode.Minor) < new Version(strVersion))
                        {
                            // Get the Download URL 
                            string strDownloadUrl = strWebText.ExtractString(@"<div id=""releases""[^>]*>(?:(\s*<[^>]*>)*)*<dt>(?:(\s*<[^>]*>)*)*<a\s*name=""[^>]*>(?:(\s*<[^>]*>)*)*<a\s*href=""(?<DownloadURL>[^""]*)""", "DownloadURL", RegexOptions.Multiline);
                            // If the version is extracted
                            if (!string.IsNullOrEmpty(strDownloadUrl))
                            {
                                // Upgrade the download URL
                                downloadUrl = ToSecureUrl(new Uri(downloadUrl), strDownloadUrl);
                                // Download the new page to get a new download URL
                                strWebText = wcWebSite.DownloadString(downloadUrl);
                                // Extract the version among the text
                                string strNewDownloadUrl = strWebText.ExtractString(@"div\s*id=""file[^>]{0,60}>(?:(\s*<[^>]*>)*)*<a\s*href=""(?<DownloadURL>[^""]*)""", "DownloadURL", RegexOptions.Multiline);
                                // Without a file link, downloadUrl stays at the resolved release
                                // page and true is still returned. Otherwise the file link is
                                // resolved against that release page.
                                if (string.IsNullOrEmpty(strNewDownloadUrl))
                                    return result;
                                else
                                    downloadUrl = ToSecureUrl(new Uri(downloadUrl), strNewDownloadUrl);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is owned by the first open form, if there is one; result keeps
                // whatever value it had when the exception was raised.
                System.Windows.Forms.MessageBox.Show(System.Windows.Forms.Application.OpenForms.Count > 0 ? System.Windows.Forms.Application.OpenForms[0] : null, ex.Message, "Version");
            }
            // True means only that the online major.minor is higher. The URL may still be the
            // releases page or the release page if a later scrape found nothing.
            return result;
        }

        private static string ToSecureUrl(Uri pageUri, string link)
        {
            Uri uri = new Uri(pageUri, link);
            // Any other scheme, https included, is returned as resolved, with no change.
            if (uri.Scheme == Uri.UriSchemeHttp)
            {
                UriBuilder builder = new UriBuilder(uri);
                builder.Scheme = Uri.UriSchemeHttps;
                // A default port 80 would otherwise be carried into the https URL. Setting -1 lets
                // https use its own default, while an explicit port such as 8080 is kept.
                if (uri.IsDefaultPort)
                    builder.Port = -1;
                uri = builder.Uri;
            }
            // AbsoluteUri gives the full escaped form, ready for WebClient.DownloadString.
            return uri.AbsoluteUri;
        }
    }

    #region HTML Objects
    /// <summary>
    /// IE WebBrowser Events
    /// </summary>
    [
        ComImport,
        Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"),
        InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
        TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)
    ]
    internal interface DWebBrowserEvents2
    {
        #region IDWebBrowserEvents2
        /// <summary>
        /// Since the interface is dispatch-only, the browser routes each event by DispId, not by
        /// member order. A wrong DispId silently sends the event to the wrong method or to none.
        /// </summary>
        [DispId(102)]
        void StatusTextChange([In, MarshalAs(UnmanagedType.BStr)] string Text);

        [DispId(108)]
        void ProgressChange([In] int Progress, [In] int ProgressMax);

        [DispId(105)]
        void CommandStateChange([In] int Command, [In] bool Enable);

        [DispId(106)]
        void DownloadBegin();

        [DispId(104)]
        void DownloadComplete();

        [DispId(113)]
        void TitleChange([In, MarshalAs(UnmanagedType.BStr)] string Text);

        [DispId(112)]
        void PropertyChange([In, MarshalAs(UnmanagedType.BStr)] string szProperty);

        /// <summary>
        /// URL and the other VARIANT arguments arrive as object. Setting Cancel to true stops the
        /// navigation before it starts.
        /// </summary>
        [DispId(250)]
        void BeforeNavigate2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In, MarshalAs(UnmanagedType.Struct)] ref object URL, [In, MarshalAs(UnmanagedType.Struct)] ref object Flags, [In, MarshalAs(UnmanagedType.Struct)] ref object TargetFrameName, [In, MarshalAs(UnmanagedType.Struct)] ref object PostData, [In, MarshalAs(UnmanagedType.Struct)] ref object Headers, [In, Out] ref bool Cancel);

        /// <summary>
        /// A handler can set Cancel to stop the new window, or return its own browser object
        /// through ppDisp to host it.
        /// </summary>
        [DispId(251)]
        void NewWindow2([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool Cancel);

        [DispId(252)]
        void NavigateComplete2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In, MarshalAs(UnmanagedType.Struct)] ref object URL);

        [DispId(259)]
        void DocumentComplete([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In, MarshalAs(UnmanagedType.Struct)] ref object URL);

        [DispId(253)]
        void OnQuit();

        [DispId(254)]
        void OnVisible([In] bool Visible);

        [DispId(255)]
        void OnToolBar([In] bool ToolBar);

        [DispId(256)]
        void OnMenuBar([In] bool MenuBar);

        [DispId(257)]
        void OnStatusBar([In] bool StatusBar);

        [DispId(258)]
        void OnFullScreen([In] bool FullScreen);

        [DispId(260)]
        void OnTheaterMode([In] bool TheaterMode);

        [DispId(262)]
        void WindowSetResizable([In] bool Resizable);

        [DispId(264)]
        void WindowSetLeft([In] int Left);

        [DispId(265)]
        void WindowSetTop([In] int Top);

        [DispId(266)]
        void WindowSetWidth([In] int Width);

        [DispId(267)]
        void WindowSetHeight([In] int Height);

        /// <summary>
        /// Setting Cancel to true keeps the window open.
        /// </summary>
        [DispId(263)]
        void WindowClosing([In] bool IsChildWindow, [In, Out] ref bool Cancel);

        /// <summary>
        /// CX and CY come in as client-area size and go back adjusted in place.
        /// </summary>
        [DispId(268)]
        void ClientToHostWindow([In, Out] ref int CX, [In, Out] ref int CY);

        [DispId(269)]
        void SetSecureLockIcon([In] int SecureLockIcon);

        /// <summary>
        /// Setting Cancel to true blocks the download.
        /// </summary>
        [DispId(270)]
        void FileDownload([In, Out] ref bool Cancel);

        /// <summary>
        /// StatusCode arrives as a VARIANT, and Cancel set to true suppresses the browser's own
        /// error page.
        /// </summary>
        [DispId(271)]
        void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In, MarshalAs(UnmanagedType.Struct)] ref object URL, [In, MarshalAs(UnmanagedType.Struct)] ref object Frame, [In, MarshalAs(UnmanagedType.Struct)] ref object StatusCode, [In, Out] ref bool Cancel);

        [DispId(225)]
        void PrintTemplateInstantiation([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp);

        [DispId(226)]
        void PrintTemplateTeardown([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp);

        [DispId(227)]
        void UpdatePageStatus([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In, MarshalAs(UnmanagedType.Struct)] ref object nPage, [In, MarshalAs(UnmanagedType.Struct)] ref object fDone);

        [DispId(272)]
        void PrivacyImpactedStateChange([In] bool bImpacted);

        /// <summary>
        /// Extends NewWindow2 with flags plus the opening page's URL and the requested URL, both as
        /// BSTR strings.
        /// </summary>
        [DispId(273)]
        void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool Cancel, [In] UInt32 dwFlags, [In, MarshalAs(UnmanagedType.BStr)] String bstrUrlContext, [In, MarshalAs(UnmanagedType.BStr)] String bstrUrl);
        #endregion
    }
    #endregion
}
