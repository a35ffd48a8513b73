using System;
using System.Data;
using System.IO;
using System.Net;
using System.Text;

using System.Windows.Forms;
using System.Xml;

using System.Threading;

using System.Reflection;

using WebUtils;

using System.Diagnostics;

namespace WebUtils
{
	public abstract partial class TranslatorBase
	{
		#region Properties

		/// <summary>
		/// The location to store the key data
		/// </summary>
		public static readonly string _fileLangLoc = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lang.xml");

		private static string[] OriginalTableNames;

		private string m_strUserAgent;

		private string m_strExceptions;

		protected internal static IWin32Window _hWnd;

		private static bool _bProceed=false;

		protected internal static DateTime _ckDate;

		protected string m_strContent;

		protected HttpStatusCode m_httpStatusCode;

		private int						m_nTimeToSleep;

		private int						m_nTimeOut;

		private DateTime				m_lastTime;

		private	string					_FromLang;

		private	string					_ToLang;

		private string					_SpecialFormat;

		#endregion

		#region Proceed

		public static void ShrinkDataSet(DataSet dataset)
		{
			// Original table names are kept in a static array sized for the data set in hand.
			OriginalTableNames = new string[dataset.Tables.Count];

			char index = 'A';
			for(int iTable = 0; iTable < dataset.Tables.Count; iTable++)
			{
				DataTable table = dataset.Tables[iTable];
				OriginalTableNames[iTable] = table.TableName;
				// Tables become FA, FB, and so on, and columns Fa, Fb, and so on; the original
				// column name is kept in Caption so RestoreDataSet can put it back.
				table.TableName = string.Format("F{0}", index++);

				char cIndex = 'a';
				
				foreach(DataColumn column in table.Columns)
				{
					column.Caption = column.ColumnName;
					column.ColumnName = string.Format("F{0}", cIndex++);
				}
			}

		}
		
		public static void RestoreDataSet(DataSet dataset)
		{
			for(int iTable = 0; iTable < dataset.Tables.Count; iTable++)
			{
				DataTable table = dataset.Tables[iTable];
				// This reads the names saved by the last ShrinkDataSet call, matched by table
				// index.
				table.TableName = OriginalTableNames[iTable];
				foreach(DataColumn column in table.Columns)
				{
					column.ColumnName = column.Caption;
				}
			}
		}

		#region Create provider
		/// <summary>
		/// CreationFactory
		/// </summary>
		/// <param name="providerName">Writing provider in selected</param>
		public static TranslatorBase CreateProvider(IWin32Window wnd, TranslatorProvider pr, string langFrom, string langTo)
		{
			// The window is stored statically and used as the owner of the reminder message box in
			// Reset.
			_hWnd = wnd;
			switch(pr)
			{
				case TranslatorProvider.Google:
					return new GoogleTranslator(langFrom, langTo);
				case TranslatorProvider.BableFish:
					return null;
			}
			return null;
		}

		#endregion

		/// <summary>
		/// Load the persisted data  - the content returned is only a valid XML fragment
		/// </summary>
		public static XmlDocument LoadPersistedData()
		{
			XmlReaderSettings setting = null;
			XmlReader reader = null;
			XmlDocument docK = null;
			try
			{
				setting = new XmlReaderSettings();
				// The file is read as a fragment and comments and whitespace are skipped.
				setting.ConformanceLevel = ConformanceLevel.Fragment;
				setting.IgnoreWhitespace= true;
				setting.IgnoreComments= true;
				reader = XmlReader.Create(_fileLangLoc, setting);
				
				try
				{
					docK = new XmlDocument();
					docK.Load(reader);

					try
					{
						// A missing, malformed or undated CheckDate element is ignored and _ckDate
						// keeps its value.
						byte[] b = Convert.FromBase64String(docK.DocumentElement["CheckDate"].InnerText);
						string s = Encoding.UTF8.GetString(b);
						_ckDate = DateTime.Parse(s);
					}
					catch
					{
					}
				}
				finally
				{
					if(reader != null)
						reader.Close();
				}
			}
			catch
			{
				docK = null;
			}

			return docK;
		}

		/// <summary>
		/// Opens the project page in the browser
		/// </summary>
		public static void StarDonationtBrowser()
		{
			LaunchBrowser("http://project.example/");
		}

		/// <summary>
		/// Postpones the next reminder and opens the project page in the browser
		/// </summary>
		internal static void LaunchBrowser(string url)
		{
			// The reminder date moves one year past the later of today and the current date.
			if(_ckDate > DateTime.Today)
			{
				_ckDate = _ckDate.AddYears(1);
			}
			else
			{
				_ckDate = DateTime.Today.AddYears(1);
			}
			Process.Start("http://project.example/");
			// Setting _bProceed stops Reset from showing the reminder again for this process.
			_bProceed = true;
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Translate
		/// </summary>
		/// <param name="strText">Parameter</param>
		public abstract string Translate(string strText, string from = null, string to = null);

		#endregion

		/// <summary>
		/// Ready to read the page
		/// </summary>
		public string Content
		{
			get { return m_strContent;}
		}

		public string FromLang
		{
			get { return _FromLang;}
			set { _FromLang = value;}
		}

		public string ToLang
		{
			get { return _ToLang;}
			set { _ToLang = value;}
		}

		public string SpecialFormat
		{
			get { return _SpecialFormat;}
			set { _SpecialFormat = value;}
		}

		/// <summary>
		/// HTTPPOST
		/// </summary>
		protected abstract string Url
		{
			get;
		}

		/// <summary>
		/// HTTPPOST
		/// </summary>
		protected abstract string GetPostData();

		/// <summary>
		/// Initialize cookie, resolve URL, and other information
		/// </summary>
		public void Reset()
		{
			m_strUserAgent	= "Mozilla/5.0 (Windows; U; Windows NT 5.2; en-US; rv:1.8.1.1) Gecko/20061204 Firefox/2.0.0.1";
			m_strExceptions	= string.Empty;
			m_strContent	= string.Empty;
			m_httpStatusCode= HttpStatusCode.OK;
			m_nTimeToSleep	= 0;
			m_nTimeOut		= 0;
			m_lastTime		= DateTime.MinValue;

			// The reminder runs at most once per process because _bProceed is set at the end
			// whatever happens.
			if(!_bProceed)
			{
				try
				{
					XmlDocument xDoc = GoogleTranslator.LoadPersistedData();
					if(xDoc != null )
					{
						string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
						DateTime dtC = Directory.GetCreationTime(sPath );
						dtC = dtC.AddDays(7);
						// The prompt appears only when the reminder date has passed and the
						// settings file was last accessed after the day that is seven days past
						// the assembly folder's creation date.
						if(GoogleTranslator._ckDate < DateTime.Today)
						{
							if(dtC.Date < File.GetLastAccessTime(GoogleTranslator._fileLangLoc).Date)
							{
								if(MessageBox.Show(_hWnd, 
									"It looks like the Google Translation component you are using is out of date." +Environment.NewLine
									+"It is kindly advised to update it to the most recent version."+Environment.NewLine
									+Environment.NewLine
									+"Would you like to do so?"+Environment.NewLine
									+"Or if you have already got a new version, be sure to kill all the body that uses this component,"+Environment.NewLine
									+"you will be prompted to closed down the program later."+Environment.NewLine
									+"Thanks~ ", 
									"Google Translation component", 
									MessageBoxButtons.YesNo)== System.Windows.Forms.DialogResult.Yes)
									{
										LaunchBrowser("http://project.example/");
									}

								// DoEvents lets the window repaint after the message box closes.
								Application.DoEvents();
							}
						}
					}
				}
				catch
				{

				}
			}
			_bProceed =true;
		}

		/// <summary>
		/// Gets raw content of the response i.e. the plain text ignoreing any tags.
		/// </summary>
		protected bool GetRawContent()
		{
			// If there is a max amount of time between requests, wait for it.
			if (m_nTimeToSleep > 0)
			{
				int iCount = 0;
				do
				{
					if (0 == iCount
						&& DateTime.MinValue != m_lastTime)
					{
						// This is last request time minus now, so it is zero or negative and the
						// loop sleeps about m_nTimeToSleep plus the time since the last request,
						// in 100 ms steps.
						TimeSpan span =
							m_lastTime - DateTime.Now;
						iCount = (int)span.TotalMilliseconds;
					}

					/// Check to see if we need to continue waiting.
					if (iCount < m_nTimeToSleep)
					{
						Thread.Sleep(100);
						iCount += 100;
					}
					/// Loop until we wait the alloted about of time
				}
				while (iCount < m_nTimeToSleep);
			}

			/// Create the HTTP request object.
			HttpWebRequest ser =
				createHttpWebRequest();

			/// Clear out any earlier response data.
			m_strExceptions =
				string.Empty;
			m_strContent =
				string.Empty;

			/// Send the request to the Web site
			HttpWebResponse response = null;
			try
			{
				// The time is taken before sending so the next wait is measured from this request.
				m_lastTime = DateTime.Now;
				response = (HttpWebResponse)ser.GetResponse();
			}
			catch (Exception ex)
			{
				WebException webEx = 
					ex as WebException;
				if (null != webEx)
				{
					m_strExceptions =
						webEx.Message;
				}
				// Any failure returns false; only a WebException message is kept in
				// m_strExceptions.
				return false;
			}
			finally
			{
				if (null != response)
				{
					m_httpStatusCode =
						response.StatusCode;
				}
			}

			/// Read the response from the site.
			Stream stream;
			StreamReader sr;
			try
			{
				stream = response.GetResponseStream();
				sr = new StreamReader(stream);
				m_strContent =
					sr.ReadToEnd();
			}
			catch (Exception e)
			{
				m_strExceptions = e.Message;
			}
			finally
			{
				// Closing the response closes its stream and frees the connection.
				response.Close();
			}
				
			/// Indicate pass or failure.
			return (m_strContent.Length > 0);
		}

		/// <summary>
		/// Creates the HttpWebRequest for the Url and RequestedHeaders properties.
		/// </summary>
		/// <returns>HttpWebRequest object or null.</returns>
		private HttpWebRequest createHttpWebRequest()
		{
		
			// The URL's {0} and {1} take the source and target language.
			string requestURL = string.Format(Url, FromLang, ToLang);
			if(! requestURL.StartsWith("http://")) {
				requestURL = "http://" + requestURL;
			}

			/// Create the HTTP request object
			HttpWebRequest ser =
				(HttpWebRequest )WebRequest.Create(
				requestURL);

			/// Allow automatic redirects to new locations.
			ser.AllowAutoRedirect = true;
			
			/// Set the user agent to the one specified
			ser.UserAgent = m_strUserAgent;

			/// Tell the remote system where we are comming from.
			ser.Referer = "http://cn.bing.com/translator/";

			// A timeout of zero leaves the default timeout of HttpWebRequest.
			if (0 != m_nTimeOut)
			{
				ser.Timeout = m_nTimeOut;
			}

			string postData =
				GetPostData();

			// The POST body is written while building the request, so a null from GetPostData
			// means a GET request.
			if (null != postData)
			{
				UTF8Encoding encoding = 
					new UTF8Encoding();
				byte[] data =
					encoding.GetBytes(postData);

				ser.Method = "POST";
				ser.ContentType = "application/x-www-form-urlencoded";
				// ContentLength must equal the byte count of the UTF-8 body, not the character
				// count.
				ser.ContentLength = data.Length;
				
				Stream stream =
					ser.GetRequestStream();

				stream.Write(data, 0, data.Length);
				stream.Close();
			}
			
			/// return the new object
			return ser;
		}

		/// <summary>
		/// Converts the page content to a string.
		/// </summary>
		protected abstract void parseContent();

		internal sealed partial class Catalog
		{
			private static Catalog					_instance;

			private static readonly Lazy<Catalog>	_lazyInstance;

			private static readonly Catalog			_default;

			private static readonly string[]		_entries;

			private static bool						_initialized;

			static Catalog()
			{
				_lazyInstance = new Lazy<Catalog>(CreateInstance);
				_default = new Catalog();
				_entries = new string[]
				{
					i.cf(388078064), i.cf(388078078), i.cf(388077956), i.cf(388077970),
					i.cf(388077976), i.cf(388077990), i.cf(388077996), i.cf(388078010),
					i.cf(388077888), i.cf(388077902), i.cf(388077908), i.cf(388077922),
					i.cf(388077928), i.cf(388077942), i.cf(388077948), i.cf(388077834),
					i.cf(388077840), i.cf(388077854), i.cf(388077860), i.cf(388077874),
					i.cf(388077880), i.cf(388078278), i.cf(388078284), i.cf(388078298),
					i.cf(388078304), i.cf(388078318), i.cf(388078324), i.cf(388078210),
					i.cf(388078216), i.cf(388078230), i.cf(388078236), i.cf(388078250)
				};
				_initialized = true;
			}

			private static Catalog CreateInstance()
			{
				return new Catalog();
			}

			internal sealed class CharBuffer
			{
				private int				_capacity;

				private byte[]			_bytes;

				private char[]			_chars;

				private Encoding		_encoding;

				private int				_position;

				private int				_length;

				internal CharBuffer(int capacity, Encoding encoding)
				{
					_capacity = capacity;
					_encoding = encoding;
					_chars = new char[capacity];
				}
			}
		}
	}
}
