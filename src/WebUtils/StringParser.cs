namespace WebUtils
{
	#region Using Directives

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Net;
	using System.Text;

	#endregion

	#region StringParser

	/// <summary>
	/// Summary description for StringParser.
	/// </summary>
	public class StringParser
	{
		#region Properties

		private static readonly char[]	_DelimitorsInExpression;

		private static char[]           _Enter = null;

		private int						_parsePos;

		private string		_strContent		=string.Empty;

		private string		_strContentLower=string.Empty;

		#endregion

		#region Proceed

		private StringParser()
		{}

		/// <summary>
		/// Constructor
		/// </summary>
		public StringParser(string strContent)
		{
			SetContent(strContent);
		}

		/// <summary>
		/// Initializes the delimitors
		/// </summary>
		static StringParser()
		{
			// The verbatim string holds the source file's line break, so _Enter is CR LF or LF
			// depending on how the file was saved; the '\n' added below keeps LF a delimiter
			// either way.
			_Enter	= @"
".ToCharArray();

			// Five extra slots follow the line-break characters: space, tab, single quote, double
			// quote and '\n'.
			_DelimitorsInExpression = new char[_Enter.Length + 5];
			Array.Copy(_Enter, _DelimitorsInExpression, _Enter.Length);
			 
			_DelimitorsInExpression[ _Enter.Length] = ' ';
			_DelimitorsInExpression[ _Enter.Length +1] = '\t';
			_DelimitorsInExpression[ _Enter.Length +2] = '\'';
			_DelimitorsInExpression[ _Enter.Length +3] = '"';
			_DelimitorsInExpression[ _Enter.Length +4] = '\n';

		}

		/// <summary>
		/// Check if it is in delimitors
		/// </summary>
		/// <param name="ch">Character to be checked</param>
		/// <returns>True/false, whether it is or not </returns>
		private static bool IsDelimitorInExpression(char ch)
		{
			  int i= 0;
			  for( ; i< _DelimitorsInExpression.Length ;i ++)
			  {
				  if(_DelimitorsInExpression[i] == ch)
					 break;
			  }
			  // The loop breaks early on a match, so i stays below the length only when ch was
			  // found.
			  return i < _DelimitorsInExpression.Length;

		}

		/// <summary>
		/// Gets the text content.
		/// </summary>
		private string GetContent()
		{
			return _strContent;
		}

		/// <summary>
		/// Specifies the text content and tag to analyse.
		/// </summary>
		/// <param name="strContent" >The string must be analysed.</param>		
		private void SetContent(string strContent )
		{
			
			_strContent		= strContent; 
			// The lower-case copy must have the same length as _strContent so positions found in
			// it can index the original; ToLower uses the current culture.
			_strContentLower= _strContent.ToLower();
			
			
			// New content always restarts parsing at position zero.
			Reset();
		}

		/// <summary>
		/// Gets current parse position.
		/// </summary>
		/// <returns></returns>
		private int parsePos()
		{
			return _parsePos;
		}

		#endregion

		#region static methods

		/// <summary>
		/// Chopping the text into pieces
		/// </summary>
		/// <param name="txt">The surce text</param>
		/// <param name="size">Default size for one piece</param>
		/// <param name="start">Start pos to chopp</param>
		/// <param name="stop">This supposes to be a REF param . returns the index to the next position that is cut off </param>
		/// <returns>Returns the chuck text</returns>
		public static string  GetPagedText(string txt, int size, int start, out int stop, string delim = null)
		{
			int start0; //initial param checking
			int cSize;
            
			stop		= -1;
			string ret	=null;
			// A start at or past the end yields null with stop left at -1, which callers can use
			// to end their paging loop.
			if(start >= txt.Length) 
			{
				return null;
			}

			try
			{
                start0 = start;
				// cSize is the piece length, never longer than the text left after start.
				cSize = Math.Min(txt.Length - start, size);
				// When fewer than size characters remain, the rest is returned whole and stop is
				// the text length.
				if(txt.Length - start < size)
				{
					stop = txt.Length;
					return ret = txt.Substring(start, txt.Length- start);
				}
				if(!string.IsNullOrEmpty(delim))
				{
					start += cSize;
					// LastIndexOf searches backward from start + cSize over cSize characters, so
					// the delimiter is looked for within the current piece; for example start 0,
					// size 100 searches indexes 100 down to 1.
					stop = txt.LastIndexOf(delim, start, cSize);
				}
				else
				{
					// The search runs backward from the last character of the piece, so the cut
					// falls after the last line break that fits.
					stop = txt.LastIndexOfAny(_Enter, start + cSize -1, cSize);
					// A line break found exactly at start leaves no earlier break to cut on, so
					// the piece is cut hard as when no break is found.
					if(start == stop)
					{
						stop = -1;
					}
				}
				
				// With no delimiter found, the piece is a hard cut size characters after the
				// piece's start; the checked addition turns an int overflow into a cut at the text
				// end.
				if(stop < 0)
				{
					try
					{
						stop = Math.Min(txt.Length, checked(start0 + size));
					}
					catch
					{
						stop = txt.Length;
					}
					ret = txt.Substring(start0, stop - start0);
				}
				else
				{
					if(!string.IsNullOrEmpty(delim))
					{
						// The delimiter is kept at the end of the piece; start0 is used because
						// start was moved forward above.
						stop = stop + delim.Length;
						ret = txt.Substring(start0, stop - start0);
					}
					else
					{
						// stop moves one past the line break so the break ends this piece and the
						// next piece begins after it.
						stop = stop+1;
						ret = txt.Substring(start, stop - start);
					}
					
				}

			}
			catch(Exception e)
			{
				stop = txt.Length;
				return null;
			}
			return ret;
		}

		/// <summary>
		/// Change expression
		/// </summary>
		/// <param name="strIn">Input string</param>
		/// <param name="pattern">Pattern to be change</param>
		/// <param name="replacement">Replacement</param>
		/// <param name="comparisonType">String comparison type</param>
		/// <returns></returns>
		public static bool ChangeExpression(ref string strTranslation, string pattern, string replacement, StringComparison comparisonType)
		{
			// An empty pattern is never skipped here, unlike in ReplaceIgnoreCase.
			int patternLength = pattern.Length;
			int index = -1;
			int findStart = 0;
			bool m=false;

			StringBuilder sb = new StringBuilder(strTranslation.Length);///We don't expect new string will be much longer than the old one.
			try
			{
				do
				{
					// The search resumes after the previous match, so replaced text is never
					// searched again.
					index = strTranslation.IndexOf(pattern, Math.Max(index + 1,findStart), comparisonType);
					if(index < 0)
						sb.Append(strTranslation , findStart, strTranslation.Length - findStart);
					else
					{
						sb.Append(strTranslation , findStart, index - findStart);
						// findStart skips the whole match whether it is replaced or kept.
						findStart = index + patternLength;
						//Judge if the children is match the whole word, or part of word
						bool inWordAhead = (index == 0 
							|| (index >= 1 && IsDelimitorInExpression(strTranslation[index - 1]))
							);

						bool inWordBehide = (strTranslation.Length == findStart 
							|| IsDelimitorInExpression(strTranslation[findStart]));

						if( inWordAhead &&  inWordBehide)
						{
							//We remain string case
							string sReplacement = replacement;
							if(comparisonType == StringComparison.OrdinalIgnoreCase)
							{
								
								// For case-insensitive matches the replacement takes on all-upper
								// or all-lower case when the matched text has it; mixed case keeps
								// the replacement as given, whatever earlier matches had.
								string sChild = strTranslation.Substring(index, patternLength);
								if(sChild == sChild.ToUpper())
									sReplacement = replacement.ToUpper();
								if(sChild.Equals(sChild.ToLower()))
                                    sReplacement = replacement.ToLower();
							}
							
							sb.Append(sReplacement);
							m =true;
						}
						else
						{
							// A partial-word match keeps the matched text as it stands.
							sb.Append(strTranslation, index, patternLength);
						}
					}
				}
				while(index >= 0);

				strTranslation = sb.ToString();
			}
			finally
			{
				// The builder is emptied in finally, after its text has been copied to
				// strTranslation.
				sb.Length = 0;
			}

			// True when at least one whole-word replacement was made.
			return m;
		}

		/// <summary>
		/// Check if one string is in an expression or not , i.e. Even the "book" appears in an execution string, it is not
		/// matched in the expression "bookmark"
		/// </summary>
		/// <param name="strTranslation">Main string</param>
		/// <param name="comparisonType">String comparison type</param>
		/// <returns></returns>
		public static bool InExpression(string strTranslation, string pattern, StringComparison comparisonType)
		{
			int patternLength = pattern.Length;
			int index = -1;
			int findStart = 0;
			bool m=false;

			do
			{
				// Same whole-word rule as ChangeExpression; the loop stops at the first whole-word
				// match without building any string.
				index = strTranslation.IndexOf(pattern, Math.Max(index + 1,findStart), comparisonType);
				if(index >= 0)
				{
					findStart = index + patternLength;
					//Judge if the children is match the whole word, or part of word
					bool inWordAhead = (index == 0 || (index >= 1 && IsDelimitorInExpression(strTranslation[index - 1])));

					bool inWordBehide = (strTranslation.Length == findStart || IsDelimitorInExpression(strTranslation[findStart]));

					if(inWordAhead)
					{
						if(inWordBehide)
						{
							m =true;
						}
					}
				}
			}
			while(index >= 0 && !m);

			return m;
		}
		
		/// <summary>
		/// Extract words and sentences
		/// </summary>
		/// <param name="sData"></param>
		/// <param name="baseUrl"></param>
		/// <param name="wordItems"></param>
		/// <param name="sentenceItems"></param>
		private static void ExtractWordsAndSentences(string sData, string baseUrl,
			ref ArrayList wordItems, ref ArrayList sentenceItems)
		{
			// Script and style blocks are removed before the link and cell scan so text inside
			// them is not read as tags.
			sData = RemoveScript(sData);
			sData = RemoveStyles(sData);

			StringParser sp = new StringParser(sData);
			sp.ClearIgnoreCase("&nbsp;", " ");

			string tagWords = string.Empty;
			if(baseUrl != null)
				tagWords = baseUrl.Trim();
			
			// The base URL gets a trailing slash so a relative path can be placed under it.
			if(tagWords.Length > 0 && !tagWords.EndsWith("/"))
				tagWords += "/";
			
			string strTran  = string.Empty;
			
			sp.Reset();
			while(sp.SkipToEndOflTag("<a "))
			{
				if(sp.extractTo(" ", ref strTran))
				{
					strTran = strTran.Trim();
	
					if(strTran.Length > 0 && strTran.IndexOf(">") == -1) 
					{
						if(!strTran.StartsWith("http://") && !strTran.StartsWith("javascript"))
						{
							try
							{
								// The link is resolved against the base URL, so a relative path
								// lands under its folder and an absolute link stays as it is.
								UriBuilder u = new UriBuilder(tagWords);
								strTran = new Uri(u.Uri, strTran).ToString();
							}
							catch(Exception e)
							{
								strTran = "http://" + strTran;
							}
						}
						// Contains keeps each list free of duplicates while keeping first-seen
						// order.
						if(!wordItems.Contains(strTran)) 
						{
							wordItems.Add(strTran);
						}
					}
					
				}
				
			}

			// Reset rewinds to the start so the cell scan covers the whole document again.
			sp.Reset();
			while(sp.SkipToEndOflTag("<td>"))
			{
				if(sp.extractTo(" ", ref strTran))
				{
					strTran = strTran.Trim();
	
					if(strTran.Length > 0) 
					{
						if(!strTran.StartsWith("http://") && !strTran.StartsWith("javascript"))
						{
							try
							{
								// The link is resolved against the base URL, so a relative path
								// lands under its folder and an absolute link stays as it is.
								UriBuilder u = new UriBuilder(tagWords);
								strTran = new Uri(u.Uri, strTran).ToString();
							}
							catch(Exception e)
							{
								strTran = "http://" + strTran;
							}
						}
						if(!sentenceItems.Contains(strTran)) 
						{
							sentenceItems.Add(strTran);
						}
					}
					
				}
				
			}
			
		}
		
		private static string RemoveScript(string sData)
		{
			string text = string.Empty;
			string before = string.Empty;

			StringParser sp =
				new StringParser(sData);

			while (sp.extractTo(
				"<script",
				ref before))
			{
				// Text before each script tag is kept; everything from the tag through its closing
				// tag is dropped.
				text += before;

				/// Search for the end of the script tag.
				if (false == sp.skipToEndOf("</script>"))
				{
					// A script tag without a matching close returns the input unchanged, so no
					// partial removal is returned.
					return sData;
				}
			}

			/// No more script tags were found on the sData.
			/// Save the remainder of the html.
			sp.parseEndOfStr(ref before);
			text += before;

			return text;
		}

		/// <summary>
		/// Returns the text between the end of the opening tag and the closing tag
		/// </summary>
		private static string ExtractBetweenTags(string sData)
		{
			string sLower = sData.ToLower();
			int start = sLower.IndexOf(i.cf(388079428));
			if(start != -1)
			{
				// Each step moves one character past the hit so the next search starts after it;
				// the final LastIndexOf makes the inner text end at the last closing match.
				start++;
				start = sLower.IndexOf(i.cf(388079443), start);
				if(start != -1)
				{
					start++;
					int end = sLower.LastIndexOf(i.cf(388079451));
					if(end != -1)
					{
						return sData.Substring(start, end - start);
					}
				}
			}
			return sData;
		}

		/// <summary>
		/// Returns the text between the first and the last delimiter
		/// </summary>
		private static string ExtractBetweenDelimiters(string sData)
		{
			// Both searches use a single space, so the result lies between the first and last
			// space in the text.
			int first = sData.IndexOf(" ");
			if(first != -1)
			{
				int last = sData.LastIndexOf(" ");
				if(last > first)
					return sData.Substring(first + 1, last - first - 1);
			}
			return sData;
		}

		/// <summary>
		/// Decodes escaped characters and entities, and clears the tags of the text
		/// </summary>
		/// <param name="strText">Text to be cleaned</param>
		/// <param name="strFormat">When empty, tags are removed and the result is trimmed</param>
		internal static string PreserveFormat(string strText, string strFormat)
		{
			Hashtable entities = new Hashtable();
			entities.Add(i.cf(388079456), i.cf(388073768));
			entities.Add(i.cf(388079475), i.cf(388079487));
			entities.Add(i.cf(388079367), string.Empty);
			entities.Add(i.cf(388079377), string.Empty);
			entities.Add(i.cf(388079388), string.Empty);
			entities.Add(i.cf(388079405), string.Empty);
			entities.Add(i.cf(388079422), string.Empty);
			entities.Add(i.cf(388077775), string.Empty);
			entities.Add(i.cf(388077784), string.Empty);
			entities.Add(i.cf(388077803), " ");
			entities.Add(i.cf(388077814), string.Empty);

			/// Turn the escaped hexadecimal character codes into characters.
			int index = strText.IndexOf(i.cf(388077696));
			// Each escape found is taken as a six-character sequence: two marker characters and
			// four hex digits read as a UTF-16 code unit. Digits that do not parse, or an escape
			// cut short by the end of the text, are dropped along with the marker.
			if(index >= 0)
			{
				StringBuilder sb = new StringBuilder(strText.Length);
				int last = 0;
				while(index >= 0)
				{
					// Text between escapes is copied unchanged; last moves six characters past
					// each escape.
					sb.Append(strText.Substring(last, index - last));
					ushort code;
					if(index + 6 <= strText.Length && ushort.TryParse(strText.Substring(index + 2, 4), NumberStyles.AllowHexSpecifier, null, out code))
						sb.Append((char)code);
					last = Math.Min(index + 6, strText.Length);
					index = strText.IndexOf(i.cf(388077696), last);
				}
				if(strText.Length - last > 0)
					sb.Append(strText.Substring(last, strText.Length - last));

				strText = sb.ToString();
				sb.Clear();
			}

			// HTML entities are decoded after the escape pass, so decoded text is not read again
			// as escapes.
			strText = WebUtility.HtmlDecode(strText);
			StringParser sp = new StringParser(strText);
			// The table is checked against strText, which is the content the parser was created
			// with.
			foreach(string key in entities.Keys)
			{
				string value = entities[key] as string;
				if(strText.IndexOf(key) != -1)
					sp.Clear(key, value);
			}
			sp.Clear(i.cf(388077711), i.cf(388077717));
			sp.Clear(i.cf(388077724), "&nbsp;");
			entities.Clear();

			List<KeyValuePair<string, string>> tags = new List<KeyValuePair<string, string>>(4);
			tags.Add(new KeyValuePair<string, string>(i.cf(388076960), i.cf(388074256)));
			tags.Add(new KeyValuePair<string, string>(i.cf(388076613), i.cf(388074256)));
			tags.Add(new KeyValuePair<string, string>(i.cf(388077736), i.cf(388074256)));
			tags.Add(new KeyValuePair<string, string>(i.cf(388076929), i.cf(388074256)));
			tags.Add(new KeyValuePair<string, string>(i.cf(388076943), i.cf(388074256)));

			// With no format, listed tags are replaced case-insensitively and every remaining tag
			// is stripped; with a format, the same pairs are replaced only where case matches and
			// other tags stay.
			if(string.IsNullOrEmpty(strFormat))
			{
				foreach(KeyValuePair<string, string> tag in tags)
					sp.ClearIgnoreCase(tag.Key, tag.Value);

				strText = sp.GetContent();

				/// Remove the remaining tags.
				string text = string.Empty;
				int pos = 0;
				int tagStart = 0;
				// An opening character with no closing character after it stops stripping; the
				// rest of the text, from just past the opening character, is kept.
				while((tagStart = strText.IndexOf(i.cf(388077750), pos)) != -1)
				{
					text += strText.Substring(pos, tagStart - pos);
					pos = tagStart + 1;
					int tagEnd = strText.IndexOf(i.cf(388079443), pos);
					if(tagEnd == -1)
						break;
					pos = tagEnd + 1;
				}
				if(pos <= strText.Length)
				{
					text += strText.Substring(pos, strText.Length - pos);
					strText = text;
				}
			}
			else
			{
				StringBuilder sb = new StringBuilder(sp.GetContent());
				foreach(KeyValuePair<string, string> tag in tags)
					sb.Replace(tag.Key, tag.Value);

				strText = sb.ToString();
			}

			// The parser is reloaded so the final replacements run on the stripped or formatted
			// text.
			sp.SetContent(strText);
			sp.Clear(i.cf(388073761), i.cf(388073768));
			sp.Clear(i.cf(388079475), i.cf(388079487));
			sp.Clear(i.cf(388077758), i.cf(388077750));
			sp.Clear(i.cf(388077643), i.cf(388079443));
			sp.Clear(i.cf(388077803), " ");
			sp.Clear(i.cf(388077648), "&nbsp;");

			// The final replacements are read back; trimming applies only to the no-format result.
			strText = sp.GetContent();
			if(string.IsNullOrEmpty(strFormat))
				strText = strText.Trim();

			return strText;
		}

		private static string RemoveStyles(string sData)
		{
			string text = string.Empty;
			string before = string.Empty;

			StringParser sp =
				new StringParser(sData);

			while (sp.extractToIgnoreCase(
				"<STYLE",
				ref before))
			{
				// Text before each style tag is kept; the block up to and including the closing
				// tag is dropped.
				text += before;
				/// Search for the end of the style tag.
				if (false == sp.SkipToEndOflTag("</STYLE>"))
				{
					// An unclosed style block returns the original input unchanged.
					sp.SetContent(text);
					return sData;
				}
			}

			/// No more style tags were found on the sData.
			/// Save the remainder of the html.
			sp.parseEndOfStr(ref before);
			text += before;

			return text;
		}

		/// <summary>
		/// Extracts the text from the parse position to the string and moves behind it.
		/// </summary>
		/// <param name="strString">String to be searched</param>
		/// <param name="strExtract">Extracted text</param>
		public bool extractTo(string strString, ref string strExtract)
		{
			// On success the parse position moves past the found string; on failure it stays put
			// and strExtract is left unchanged.
			int iPos = _strContent.IndexOf(strString, parsePos());
			if(iPos != -1)
			{
				strExtract = _strContent.Substring(_parsePos, iPos - _parsePos);
				_parsePos = iPos + strString.Length;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Extracts the text to the string - ignoring case - and moves behind it.
		/// </summary>
		private bool extractToIgnoreCase(string strString, ref string strExtract)
		{
			strString = strString.ToLower();
			// The search runs in the lower-case copy, but the text returned comes from the
			// original content at the same positions.
			int iPos = _strContentLower.IndexOf(strString, parsePos());
			if(iPos != -1)
			{
				strExtract = _strContent.Substring(_parsePos, iPos - _parsePos);
				_parsePos = iPos + strString.Length;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Extracts the text to the string and moves to its start.
		/// </summary>
		private bool extractBefore(string strString, ref string strExtract)
		{
			int iPos = _strContent.IndexOf(strString, parsePos());
			if(iPos != -1)
			{
				strExtract = _strContent.Substring(_parsePos, iPos - _parsePos);
				// Unlike extractTo, the position stops at the start of the match, so the found
				// string is read again next.
				_parsePos = iPos;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Extracts the text to the string - ignoring case - and moves to its start.
		/// </summary>
		private bool extractBeforeIgnoreCase(string strString, ref string strExtract)
		{
			strString = strString.ToLower();
			int iPos = _strContentLower.IndexOf(strString, parsePos());
			if(iPos != -1)
			{
				strExtract = _strContent.Substring(_parsePos, iPos - _parsePos);
				_parsePos = iPos;
				return true;
			}
			return false;
		}

		/// <summary>
		/// extract the first occurence if the delimited string into strExtract if it exists
		/// </summary>
		/// <param name="startTag">the start string delimiter</param>.
		/// <param name="endTag">the end string delimiter</param>
		/// <param name="data">data containing the string to extract</param>
		/// <returns></returns>
		public static string ExtractDelimitedString(string startTag, string endTag, string data)
		{
			if(startTag==null)
				throw new ArgumentNullException("startTag");
			if(endTag==null)
				throw new ArgumentNullException("endTag");
			if(data==null)
				throw new ArgumentNullException("data");
            

			// The result is the trimmed text after the first startTag up to the next endTag; a
			// missing tag throws with the whole data in the message.
			int start=startTag.Length;
			int startIndex=data.IndexOf(startTag);
			if(startIndex<0)
				throw new Exception("StartTag '"+ startTag+"' not found in data : "+data);
			startIndex += start;
            
			int endIndex=data.IndexOf(endTag, startIndex);
			if(endIndex<0)
				throw new Exception("EndTag '"+ endTag +"' not found in data : "+data);
            
			return data.Substring(startIndex,endIndex-startIndex).Trim();
		}

		/// <summary>
		/// Extracts to the end of document.
		/// </summary>
		/// <param name="strExtract">string of document to the end</param>
		private void parseEndOfStr(ref string strExtract)
		{
			strExtract = string.Empty;
			if (_parsePos < _strContent.Length)
			{
				int iLength =
					_strContent.Length - _parsePos;
				strExtract = _strContent.Substring(
					_parsePos,
					iLength);
			}
		}

		/// <summary>
		/// Remove string to be case insensitive
		/// </summary>
		/// <param name="strIn">input string</param>
		/// <param name="strChanged">string to be changed</param>
		/// <param name="strChange">changed to </param>
		/// <returns> replaced string</returns>

		private static string ReplaceIgnoreCase(
			string strIn,
			string strChanged,
			string strChange,StringComparison comparisonType)
		{
			if(strIn==null)
				return null;

			// A null input returns null and an empty search string returns the input unchanged,
			// which also keeps the loop from matching forever at one index.
			if(string.IsNullOrEmpty(strChanged))
				return strIn;
            
			int changedLength = strChanged.Length;
			int index = -1;
			int findStart = 0;
			StringBuilder sb = new StringBuilder();
            try
			{
				do
				{
					index = strIn.IndexOf(strChanged, Math.Max(index + 1, findStart),  comparisonType);

					if(index < 0)
						sb.Append(strIn , findStart, strIn.Length - findStart);
					else
					{
						// Every match is replaced, with no whole-word test; the replacement is
						// never searched again.
						if(index > findStart)
							sb.Append(strIn , findStart, index - findStart);
							
						sb.Append(strChange);
					}
					// After the last failed search this sets findStart to -1 + changedLength, but
					// the loop has already ended so it is not used.
					findStart = index + changedLength;
				}
				while(index >= 0);

				return sb.ToString();
			}
			finally
			{
				sb.Length = 0;
			}
		}
		/// <summary>
		/// Clearing unnecessary tags
		/// </summary>
		private  int ClearIgnoreCase(string strChanged, string strChange)
		{
			 // The lower-case copy follows the new content, so a later case-insensitive search
			 // finds positions that fit it; the parse position is left unchanged.
			 _strContent = ReplaceIgnoreCase(_strContent, strChanged, strChange, StringComparison.OrdinalIgnoreCase);
			 _strContentLower = _strContent.ToLower();

			 return 0;
		}

		private  int Clear(string strChanged, string strChange)
		{
			_strContent = ReplaceIgnoreCase(_strContent, strChanged, strChange, StringComparison.Ordinal);

			return 0;
		}

		/// <summary>
		/// Initialize
		/// </summary>
		/// <returns></returns>
		private void Reset()
		{
			_parsePos		= 0;
		}

		/// <summary>
		/// Test whether is tag
		/// </summary>
		/// <param name="strTag">Tag</param>
		/// <returns></returns>
		internal bool IsMatchedTag(string strTag)
		{
			return FindTag(strTag, false, false);
		}

		/// <summary>
		/// Find a certain tag - ignoring case
		/// </summary>
		/// <param name="strTag">tag to be search</param>
		/// <returns></returns>
		private bool FindTagIgnoreCase(string strTag)
		{
			return FindTag(strTag, true, false);
		}

		/// <summary>
		/// Skip the parse to the end of certain string
		/// </summary>
		/// <param name="strString">String to be skipped </param>
		/// <returns></returns>
		public bool skipToEndOf(string strString)
		{
			return FindTag(strString,false,true);
		}

		private bool SkipToEndOflTag(string strTag)
		{
			return FindTag(strTag, true, true);
		}

		private bool FindTag(string strTag, bool bIgnoreCase, bool bEndOfTag)
		{
			// A parse position at or past the end always fails without searching.
			if(_parsePos < _strContent.Length)
			{
				int iTmpPos	= -1;
				if(bIgnoreCase)
				{
					strTag = strTag.ToLower();
					iTmpPos = _strContentLower.IndexOf(strTag, _parsePos);
				}
				else
					iTmpPos = _strContent.IndexOf(strTag, _parsePos);

				if(-1 == iTmpPos)
					return false;
				else
				{
                    _parsePos = iTmpPos;
					// bEndOfTag moves past the found tag; otherwise the position stays at its
					// start.
					if(bEndOfTag)
						_parsePos += strTag.Length;
					
					return true;
				}
			}
			else
				return false;
		}
		#endregion
	}

	#endregion
}
