/*
 * Translates text through a web translation service in one of three ways: a single JSON request
 * when SpecialFormat is set, a mobile web page, or a JSON endpoint. Translate chooses the way. On
 * the two non-JSON-request paths it calls GetRawContent and, when the status is OK, parseContent,
 * which turns Content into output. Url, GetPostData and parseContent all branch on the static
 * _bUseGoogleApi flag, so switching it changes every instance. The static markers StrFromSource
 * and StrTargetSource are read from persisted XML by LoadPersistedData and written back by
 * GetAvailableLanguagesAsXML, which produces that same Url/Url1/Url2 layout. GuessLanguage uses
 * the same JSON parser to report a detected language code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace WebUtils
{
    /// <summary>
    /// Translates content using Google's Translation APIs.
    /// </summary>
    public partial class GoogleTranslator : TranslatorBase
    {
        /// <summary>
        /// Created at most once by NagUser; once it is non-null, no further assistant is created
        /// for the rest of the process.
        /// </summary>
        private static CustomerAssistant s_customerassistant;
        /// <summary>
        /// Input text after its line breaks are rewritten for the current mode; GetPostData sends
        /// it, parseContent sizes its buffer from it, and Translate counts its leading newlines.
        /// </summary>
        private string m_strRequestText = string.Empty;
        /// <summary>
        /// Result buffer shared by Translate and parseContent; parseContent clears it before
        /// filling it, so it only holds the latest response.
        /// </summary>
        private string output = string.Empty;

        /// <summary>
        /// Sets the default languages; Translate replaces them whenever it is given non-empty
        /// arguments.
        /// </summary>
        internal GoogleTranslator(string strFromLang, string strToLang)
        {
            FromLang = strFromLang;
            ToLang = strToLang;
        }


        /// <summary>
        /// Static, so one instance's switch to API mode affects all others; Translate sets it to
        /// true after a failed page attempt, and nothing shown sets it back to false.
        /// </summary>
        public static bool _bUseGoogleApi = false;
        /// <summary>
        /// Default start marker, replaced by persisted CDATA in LoadPersistedData and set to null
        /// when Translate switches to API mode.
        /// </summary>
        private static string StrFromSource = "<a class=\"new sls\">";
        /// <summary>
        /// Default end marker, handled the same way as StrFromSource.
        /// </summary>
        private static string StrTargetSource = "<option value=\"pt\">";

        /// <summary>
        /// Loads the persisted languge. order data.
        /// </summary>
        /// <returns></returns>
        public static XmlDocument LoadPersistedData()
        {
            // Determine whereter an updated list might be available.
            // Use this assemblies' CreationTime to determine if we should download an updated list.
            string s = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // s is the directory holding the assembly, so this reads that folder's creation time;
            // from seven days after it on, every call to this method invokes NagUser.
            DateTime d = File.GetCreationTime(s);
            d = d.AddDays(7);
            if (DateTime.Now > d)
                NagUser();

            // The persisted document, when present, replaces the default start and end markers
            // with the CDATA text under Url/Url1 and Url/Url2.
            XmlDocument doc = TranslatorBase.LoadPersistedData();
            // Without a persisted document the markers keep their current values and null is
            // returned.
            if (doc != null)
            {
                XmlNode node = doc.SelectSingleNode("//Translator/Url/Url1");
                if (node != null)
                {
                    // Only a CDATA first child is used; a plain text child leaves the marker
                    // unchanged.
                    XmlCDataSection xmlcds = node.FirstChild as XmlCDataSection;
                    if (xmlcds != null)
                        StrFromSource = xmlcds.InnerText;
                }
                node = doc.SelectSingleNode("//Translator/Url/Url2");
                if (node != null)
                {
                    XmlCDataSection xmlcds = node.FirstChild as XmlCDataSection;
                    if (xmlcds != null)
                        StrTargetSource = xmlcds.InnerText;
                }
            }

            return doc;
        }
        /// <summary>
        /// 
        /// </summary>
        public class GoogleResult
        {
            /// <summary>
            /// Gets or sets the sentences.
            /// </summary>
            /// <value>
            /// The sentences.
            /// </value>
            [DataMember]
            public List<Sentence> sentences { get; set; }
            /// <summary>
            /// Gets or sets the SRC.
            /// </summary>
            /// <value>
            /// The SRC.
            /// </value>
            public string src { get; set; }
            /// <summary>
            /// Gets or sets the times.
            /// </summary>
            /// <value>
            /// The times.
            /// </value>
            public int server_time { get; set; }
        }

        /// <summary>
        /// 
        /// </summary>
        public class Sentence
        {
            /// <summary>
            /// Gets or sets the translate.
            /// </summary>
            /// <value>
            /// The translate.
            /// </value>
            public string trans { get; set; }
            /// <summary>
            /// Gets or sets the original.
            /// </summary>
            /// <value>
            /// The original.
            /// </value>
            public string orig { get; set; }
            /// <summary>
            /// Gets or sets the translit.
            /// </summary>
            /// <value>
            /// The translit.
            /// </value>
            public string translit { get; set; }
            /// <summary>
            /// Gets or sets the SRC translit.
            /// </summary>
            /// <value>
            /// The SRC translit.
            /// </value>
            public string src_translit { get; set; }
        }

        /// <summary>
        /// Web request helper used for language detection.
        /// </summary>
        internal sealed partial class WebRequestClient
        {
            internal enum RequestMode
            {
                None,
                Get,
                Post,
                Download
            }

            private bool m_hasError;
            private RequestMode m_mode;
            private Encoding m_encoding;
            private bool m_useDefaultProxy;
            private string m_mediaType;
            private BinaryWriter m_writer;
            private MemoryStream m_buffer;
            private string m_error;
            private Uri m_uri;

            internal WebRequestClient(Uri uri, bool useDefaultProxy)
            {
                m_encoding = Encoding.UTF8;
                m_mediaType = "application/json";
                m_uri = uri;
                // Requests start in Download mode, sending UTF-8 with an application/json media
                // type.
                m_mode = RequestMode.Download;
                m_useDefaultProxy = useDefaultProxy;
            }
        }

        #region TranslatorBase members
        /// <summary>
        /// Translates the specified string text.
        /// </summary>
        /// <param name="strText">The string text.</param>
        /// <param name="from">The string from lang.</param>
        /// <param name="to">The string to lang.</param>
        /// <returns></returns>
        public override string Translate(string strText, string from = null, string to = null)
        {
            // Non-empty arguments are stored on the instance and stay in effect for later calls;
            // null or empty ones keep the current languages.
            if (!string.IsNullOrEmpty(from))
                FromLang = from;
            if (!string.IsNullOrEmpty(to))
                ToLang = to;

            // Equal languages return the input as it came, without any request, even when it is
            // null.
            if (FromLang == ToLang) { return strText; }

            if (!string.IsNullOrEmpty(SpecialFormat))
            {
                // Existing CRLFs are dropped first, then every period becomes a CRLF, so "A. B."
                // is sent as "A\r\n B\r\n" with one sentence per line.
                strText = strText.Replace("\r\n", string.Empty);
                strText = strText.Replace(".", "\r\n");

                // This local shadows the Url property; only the query text is URL encoded, while
                // the language codes are inserted as given.
                string Url =
                string.Format(
                    "http://translate.google.com/translate_a/single?client=t&sl={0}&tl={1}&hl=ru&dt=bd&dt=ex&dt=ld&dt=md&dt=qc&dt=rw&dt=rm&dt=ss&dt=t&dt=at&ie=UTF-8&oe=UTF-8&prev=conf&psl={0}&ptl={1}&otf=1&it=sel.7548&ssel=6&tsel=0&q={2}",
                    FromLang, ToLang, TranslatorBase.UrlUtils.UrlEncode(strText));
                string rawResponse = null;
                StringBuilder sb;
                string strResult = string.Empty;
                try
                {
                    {
                        GoogleResult httpresult;
                        using (var c = new WebClient())
                        {
                            c.Headers.Add(HttpRequestHeader.UserAgent, "Mozilla");

                            c.Headers.Add(HttpRequestHeader.AcceptCharset, "UTF-8");
                            c.Encoding = Encoding.UTF8;

                            // DownloadString throws on network or HTTP errors, and the catch below
                            // turns that into a null result.
                            rawResponse = c.DownloadString(Url);

                            // Parse returns null for a body that is not JSON; the sentences access
                            // below then throws, and the catch makes Translate return null.
                            httpresult = Parse(rawResponse);

                            sb = new StringBuilder(rawResponse.Length);
                            // Each sentence's translation is followed by a CRLF, so the output
                            // keeps one line per sentence sent.
                            httpresult.sentences.ForEach(t => sb.Append(t.trans + "\r\n"));
                            strResult = sb.ToString();
                            sb.Clear();
                        }
                    }
                }
                catch (Exception) { return null; }
                // The replacements run in order, each on the result of the one before, so
                // reordering them changes the output.
                output = strResult;
                output = output.Replace("| |", "||");
                output = output.Replace("| ||", "||");
                output = output.Replace("| /", "\r\n");
                output = output.Replace("sprache? |", "'");
                output = output.Replace("No. 45. |", "\r\n");
                output = output.Replace("| _", "\r\n");
                // Turns the HTML entity for an apostrophe back into the character.
                output = output.Replace("&#39;", "'");



                return output;
            }
            else
            {
                // SpecialFormat is empty in this branch, so the flag keeps whatever mode an
                // earlier call left it in.
                _bUseGoogleApi = !string.IsNullOrEmpty(SpecialFormat) || _bUseGoogleApi;

                // API mode marks line breaks as <BR>, page mode as the URL-encoded CRLF; only bare
                // '\n' characters are left unchanged.
                m_strRequestText = _bUseGoogleApi
                    ? strText.Replace("\r\n", "<BR>")
                    : strText.Replace("\r\n", "%0D%0A");

                // If Google has equal this string in a portion get in an index exceptions
                string trim = m_strRequestText.Trim();
                // Whitespace-only or one-character text is returned as it is, without a request,
                // and is also stored in output.
                if (trim.Length == 0 || m_strRequestText.Length < 2)
                {
                    return output = strText;
                }
                output = string.Empty;

                bool parsed = false;

                // Do translation.
                int tries = 0;
                do
                {
                    var result = false;
                    try
                    {
                        // An exception from the request counts the same as a false result.
                        result = GetRawContent();
                    }
                    catch (Exception)
                    {
                        result = false;
                    }

                    // A try succeeds only when the status is OK and GetRawContent reported
                    // success; then parseContent must still produce text.
                    parsed = m_httpStatusCode == HttpStatusCode.OK && result;
                    if (parsed)
                    {
                        parseContent();
                        parsed = output.Length > 0;
                        if (!parsed)
                        {
                            // previewTranslation returns false, so parsed stays false here and the
                            // try is counted as failed.
                            parsed = previewTranslation(strText);
                            // A response that gave empty output counts as a try. The fourth try
                            // ends the call, with the original text when the preview succeeded
                            // and an empty string otherwise.
                            if (tries++ >= 3)
                            {
                                return
                                    output = parsed
                                        ? strText
                                        : string.Empty;
                            }
                        }
                    }
                    // A failed request counts as a try too; the fourth one ends the call with an
                    // empty string.
                    else if (tries++ >= 3)
                    {
                        return output = string.Empty;
                    }
                    // When the mobile page mode fails, it switches for good to the API mode and
                    // clears both markers. The loop repeats only while in API mode, so a failed
                    // mobile attempt is retried through the API, and API failures repeat up to the
                    // fourth try.
                    if (!parsed && !_bUseGoogleApi)
                    {
                        StrTargetSource = null;
                        StrFromSource = null;
                        _bUseGoogleApi = true;
                    }
                } while ((!parsed && _bUseGoogleApi));

                // Prepend Carriage Returns and Newlines.
                int i = 0; 
                // Leading '\n' characters of the request text are copied to the front of the
                // result; for "\n\nHi" the loop stops at 'H' after prepending two newlines.
                while (i < m_strRequestText.Length && m_strRequestText[i++] == '\n')
                {
                    output = '\n' + output;
                }

                return output;
            }

        }
        /// <summary>
        /// Returns false for any input, so an empty parse result never counts as a success.
        /// </summary>
        private bool previewTranslation(string strOrigin)
        {
            return false;
        }
        /// <summary>
        /// 
        /// </summary>
        protected override string Url
            =>
                _bUseGoogleApi
                    ? "http://translate.google.com/translate_a/t?client=t&sl={0}&tl={1}"
                    : "http://translate.google.com/m?sl={0}&tl={1}&hl=en&ie=UTF-8&prev=_m";

        /// <summary>
        /// Match evaluator for GetAvailableLanguagesAsXML: when both groups matched, the whole
        /// match, including the '&gt;' and the anchor markup between them, becomes lower, CRLF,
        /// upper; for example "&gt;English&lt;/a&gt;\n&lt;a class=\"new\"&gt;en" becomes
        /// "English\r\nen". Any other match is returned unchanged.
        /// </summary>
        private static string JoinLowerAndUpper(Match m) {
            string strValue = m.Value;
            try
            {
                if (m.Groups["lower"].Success && m.Groups["upper"].Success)
                    strValue = string.Format("{0}\r\n{1}", m.Groups["lower"].Value, m.Groups["upper"].Value);
            }
            catch { }
            return strValue;
        }

        /// <summary>
        /// Gets the available languages as XML.
        /// </summary>
        /// <returns></returns>
        public static XmlDocument GetAvailableLanguagesAsXML()
        {
            // Loads the mobile page with source "auto" and target "en" to read the language list
            // from it.
            const string translateGoogApiUrl2 = "http://translate.google.com/m?sl={0}&tl={1}&hl=en&ie=UTF-8&prev=_m";
            string strPage = string.Empty;
            string newLanguageList = null;
            XmlDocument Xdoc = null;
            try
            {

                using (WebClient webClient = new WebClient())
                {
                    strPage = webClient.DownloadString(string.Format(translateGoogApiUrl2, "auto", "en"));
                    // Uses literal delimiters equal to the field defaults, not the possibly
                    // persisted StrFromSource and StrTargetSource values.
                    newLanguageList = StringParser.ExtractDelimitedString("<a class=\"new sls\">", "<option value=\"pt\">", strPage);
                    if (!string.IsNullOrEmpty(newLanguageList))
                    {
                        newLanguageList = Regex.Replace(newLanguageList, "\\>(?<lower>[\\w|+|/]+)\\</a\\>[\\r|\\n|\\s]*\\<a class\\=\"new\"\\>(?<upper>[\\w]+)", JoinLowerAndUpper);
                        // Underscores are removed from the whole list after joining.
                        newLanguageList = newLanguageList.Replace("_", string.Empty);

                        // The list becomes the body of Services2003; if it is not well-formed XML,
                        // LoadXml throws and the fallback document is built instead.
                        string strXML = string.Format("<Translator><Services2003>{0}</Services2003></Translator>", newLanguageList);
                        Xdoc = new XmlDocument();

                        Xdoc.LoadXml(strXML);

                        // Writes the current markers as CDATA under Url/Url1 and Url/Url2, the
                        // same layout that LoadPersistedData reads back.
                        XmlElement servicesEle = Xdoc.CreateElement("Url");
                        if (servicesEle != null)
                        {
                            Xdoc.DocumentElement.AppendChild(servicesEle);
                            XmlElement url1Ele = Xdoc.CreateElement("Url1");
                            servicesEle.AppendChild(url1Ele);
                            if (url1Ele != null)
                            {
                                XmlCDataSection cds1 = Xdoc.CreateCDataSection(StrFromSource);
                                url1Ele.AppendChild(cds1);
                            }

                            XmlElement url2Ele = Xdoc.CreateElement("Url2");
                            servicesEle.AppendChild(url2Ele);
                            if (url2Ele != null)
                            {
                                XmlCDataSection cds2 = Xdoc.CreateCDataSection(StrTargetSource);
                                url2Ele.AppendChild(cds2);
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any failure, including a network error, discards the partly built document.
                Xdoc = null;
            }
            finally
            {
                // Fallback document with the fixed body "*|*", used when the download, extraction
                // or XML load did not produce a document.
                if (Xdoc == null)
                {
                    Xdoc = new XmlDocument();
                    Xdoc.LoadXml("<Translator><Services2003>*|*</Services2003></Translator>");
                }
                // CheckDate is added to every returned document, including the fallback, as the
                // Base64 of the UTF-8 short date string of _ckDate, so it depends on the current
                // culture.
                XmlElement servicesEle = Xdoc.CreateElement("CheckDate");
                Xdoc.DocumentElement.AppendChild(servicesEle);

                byte[] buf = Encoding.UTF8.GetBytes(_ckDate.ToShortDateString());
                string str = Convert.ToBase64String(buf,Base64FormattingOptions.None);
                servicesEle.InnerText = str;
            }
            return Xdoc;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected override string GetPostData()
        {
            string SendData = null;
            // API mode URL encodes the text and sends it as text; page mode sends it as q without
            // further encoding, since its line breaks are already written as %0D%0A.
            if (_bUseGoogleApi)
            {
                SendData = string.Format("sl={0}&tl={1}&text={2}",
                                         FromLang, ToLang, TranslatorBase.UrlUtils.UrlEncode(m_strRequestText));
            }
            else
            {
                SendData = string.Format("sl={0}&tl={1}&prev=%2Fm&ie=UTF-8&js=n&q={2}",
                                         FromLang, ToLang, m_strRequestText);
            }
            return SendData;
        }

        /// <summary>
        /// parses the content.
        /// </summary>
        protected override void parseContent()
        {
            // Cleared first so a failed parse leaves an empty result, which Translate treats as a
            // failed try.
            output = string.Empty;

            if (_bUseGoogleApi)
            {
                GoogleResult result = Parse(Content);
                // Translations of all sentences are joined without separators; a response that is
                // no JSON gives no output.
                if (result != null)
                    result.sentences.ForEach(t => output += t.trans);

                // When the body contains this fragment, the joined sentences are replaced by the
                // text between the two delimiters.
                if (Content.Contains("{\"src\":\"&gt;\"}"))
                {
                    output = StringParser.ExtractDelimitedString("\"translated-text\":", ",\"raw\":", Content);
                }

                if (output.Length > 0)
                {
                    output = StringParser.PreserveFormat(output, SpecialFormat);
                }
                return;
            }

            

            // Extract translation only.
            Regex regex = new Regex("(?<lower>.+?)[\\r\\n]*\\</a\\>[\\r\\n]*(\\<a class=\"new\"\\>)+(?<upper>.+?)(?=\\n)",
                                    RegexOptions.Multiline | RegexOptions.Compiled);
            // Each match takes the text before a closing anchor, skips one or more following
            // new-class anchors, and captures the rest of that line as upper; only the upper parts
            // are kept, joined with no separator.
            MatchCollection matches = regex.Matches(Content);
            new StringParser(Content);
            // Capacity is twice the request length, as a first guess at the translated size.
            var builder = new StringBuilder(m_strRequestText.Length * 2);
            foreach (Match match in matches)
            {
                if (match.Success && match.Groups["upper"].Success)
                {
                    builder.Append(match.Groups["upper"].Value);
                }
            }
            output = builder.ToString();
            builder.Clear();

            if (output.Length > 0)
            {
                // Both branches call PreserveFormat; an empty SpecialFormat is passed on as null.
                if (string.IsNullOrEmpty(SpecialFormat))
                {
                    output = StringParser.PreserveFormat(output, null);
                }
                else
                {
                    output = StringParser.PreserveFormat(output, SpecialFormat);
                }
            }
        }

        /// <summary>
        /// Guesses the language.
        /// </summary>
        /// <param name="phrase">The phrase.</param>
        /// <param name="languageString">The language string.</param>
        /// <returns></returns>
        public static string GuessLanguage(String phrase, out String languageString, out Boolean isReliable,
                                           out Double confidence, out String error)
        {
            // Every out value is set before the first return, so callers see null, false, 0 and
            // this error text unless a language is found; the exception thrown below leaves them
            // unused.
            languageString = null;
            isReliable = false;
            confidence = 0;
            error = "not implemented";
            // Null or empty input returns null without any request.
            if (string.IsNullOrEmpty(phrase)) { return null; }

            // Translate extract using "Reverted as URL" header.
            var urlheader = "http://translate.google.com/translate_a/t?client=t&text=";

            // Character budget left for the encoded text once the fixed header is counted.
            var len = 2070 - urlheader.Length;
            string encodedstr = null;
            string decodedStr;
            var ratio = 1.0f;
            int decodedLen;
            // Takes a page of ratio*len characters, encodes it and scales ratio by 500 divided by
            // the encoded length until the encoded text is at most 500 characters; an encoded
            // length of 1000 halves the next page.
            do
            {
                encodedstr = StringParser.GetPagedText(phrase, (int) (ratio*len), 0, out decodedLen);
                decodedStr = StringParser.PreserveFormat(encodedstr, null);
                encodedstr = TranslatorBase.UrlUtils.UrlEncode(decodedStr, Encoding.UTF8);
                ratio *= 500.0f/encodedstr.Length;
            } while (encodedstr.Length > 500);

            // A URI longer than 2070 is reported by throwing.
            var uri = urlheader + encodedstr;
            // Checks the full request string against the 2070-character limit before any request
            // is made.
            if (uri.Length > 2070)
            {
                throw new InvalidOperationException("Uri is too long: " + uri + ".\r\n\r\n" + phrase);
            }

            var wr = new WebRequestClient(new Uri(uri), true);
            wr.SetAcceptCharset("windows-1251,utf-8;q=0.7,*;q=0.7");

            string response = wr.DownloadData();

            // An empty or whitespace response returns null, with languageString still null.
            if (string.IsNullOrWhiteSpace(response))
            {
                return null;
            }

            // Parse Result.
            var result = Parse(response);

            if (result != null)
            {
                languageString = result.src;
                // "iw" and "he" are both codes for Hebrew; callers always receive "he".
                if (languageString == "iw")
                {
                    languageString = "he";
                }

                // When the JSON parses, the detected language goes out through languageString and
                // is returned.
                return languageString;
            }
            else
            {
                // For a non-JSON body, returns the first case-insensitive TRANSLATION="..." value,
                // or an empty string when there is none; languageString stays null on this path.
                return Regex.Match(response, "TRANSLATION=\"([^\"]*)\"", RegexOptions.IgnoreCase).Groups[1].Value;
            }
        }

        /// <summary>
        /// Parses the JSON response of the translation service.
        /// </summary>
        /// <param name="Responce"></param>
        /// <returns></returns>
        private static GoogleResult Parse(string Responce)
        {
            // JSON keys map onto the property names of GoogleResult and Sentence; any failure to
            // read or convert the body, including a null argument, returns null.
            GoogleResult result = new GoogleResult();
            try
            {
                using (var t = new MemoryStream(Encoding.UTF8.GetBytes(Responce)))
                {
                    DataContractJsonSerializer js = new DataContractJsonSerializer(result.GetType());
                    result = js.ReadObject(t) as GoogleResult;
                }
            }
            catch (Exception)
            {
                return null;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Occasionally shows the customer assistant.
        /// </summary>
        private static void NagUser()
        {
            // The try covers only creating the scheduler and starting the task;
            // FromCurrentSynchronizationContext throws when the calling thread has no
            // synchronization context, and that is swallowed here.
            try
            {
                TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext();
                Task.Factory.StartNew(() =>
                {
                    // The task runs through the captured context's scheduler, so the two-second
                    // sleep occupies that thread before the check.
                    Thread.Sleep(2000);
                    var stuff = new[]
                            {
                                "return \"Hola\" as String;", "return Konichiwa as String;",
                                "q.pop().call();",
                                "return Hallo as String;"
                            };
                    if (s_customerassistant == null)
                    {
                        var r = new Random(DateTime.Now.Millisecond);
                        // About one call in ten creates the assistant with one of the four strings
                        // and shows it owned by the first open form.
                        if (r.Next() % 10 == 0)
                        {
                            s_customerassistant = new CustomerAssistant(stuff[r.Next() % stuff.Length]);
                            s_customerassistant.Show(Application.OpenForms[0]);
                        }
                    }
                }, CancellationToken.None, TaskCreationOptions.AttachedToParent, scheduler);
            }
            catch
            {
            }
        }
    }
}
