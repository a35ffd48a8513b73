/*
 * Pairs a two-letter language code with the three-letter code the subtitle service takes, and
 * builds the fixed table of these pairs from one comma-separated string of "two:three" entries.
 */
using System.Collections.Generic;

namespace SubtitleClient
{
    /// <summary>
    /// A language's two-letter code and the three-letter code the subtitle service takes.
    /// </summary>
    public class langMap
    {
        public string twoLetter;
        public string threeLetter;

        public langMap(string twoLetter, string threeLetter)
        {
            this.twoLetter = twoLetter;
            this.threeLetter = threeLetter;
        }

        public static List<langMap> populate()
        {
            List<langMap> list = new List<langMap>();
            // The list keeps this string's order. getOldSubtitle adds the threeLetter of each
            // wanted twoLetter, so asking for "en" also accepts a subtitle tagged "eng".
            foreach (string pair in ("en:eng,fr:fre,de:ger,es:spa,it:ita,pt:por,nl:dut,sv:swe,da:dan,no:nor,fi:fin,"
                + "pl:pol,cs:cze,sk:slo,hu:hun,ro:rum,bg:bul,el:ell,tr:tur,ru:rus,uk:ukr,sr:scc,hr:hrv,sl:slv,"
                + "he:heb,ar:ara,fa:per,hi:hin,zh:chi,ja:jpn,ko:kor,vi:vie,th:tha,id:ind").Split(','))
            {
                string[] codes = pair.Split(':');
                // Each pair holds exactly one colon, so codes[0] and codes[1] always exist.
                list.Add(new langMap(codes[0], codes[1]));
            }
            return list;
        }
    }
}
