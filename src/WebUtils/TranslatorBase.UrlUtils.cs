using System;
using System.Text;
using System.Web;

namespace WebUtils
{
	public abstract partial class TranslatorBase
	{
		/// <summary>
		/// Form encoding of the text sent to the translation service
		/// </summary>
		internal static class UrlUtils
		{
			public static string UrlEncode(string strText)
			{
				return UrlEncode(strText, Encoding.UTF8);
			}

			public static string UrlEncode(string strText, Encoding encoding)
			{
				return HttpUtility.UrlEncode(strText, encoding);
			}
		}
	}
}
