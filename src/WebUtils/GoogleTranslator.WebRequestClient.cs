/*
 * Keeps an optional Accept-Charset value and GETs m_uri using the class's media type, proxy choice
 * and encoding fields. A failure is recorded in m_hasError and m_error instead of being thrown.
 */
using System;
using System.IO;
using System.Net;

namespace WebUtils
{
    public partial class GoogleTranslator
    {
        internal sealed partial class WebRequestClient
        {
            private string m_acceptCharset;

            internal void SetAcceptCharset(string acceptCharset)
            {
                m_acceptCharset = acceptCharset;
            }

            /// <summary>
            /// GETs m_uri and returns the body read with m_encoding, or null when the request fails.
            /// </summary>
            internal string DownloadData()
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_uri);
                    request.Method = "GET";
                    request.Accept = m_mediaType;
                    // With no charset set, no Accept-Charset header is sent.
                    if (m_acceptCharset != null)
                        request.Headers[HttpRequestHeader.AcceptCharset] = m_acceptCharset;
                    // When m_useDefaultProxy is false, Proxy is null, so the request bypasses any
                    // system proxy and goes direct.
                    request.Proxy = m_useDefaultProxy ? WebRequest.DefaultWebProxy : null;
                    using (WebResponse response = request.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), m_encoding))
                    {
                        return reader.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    m_hasError = true;
                    m_error = ex.Message;
                    return null;
                }
            }
        }
    }
}
