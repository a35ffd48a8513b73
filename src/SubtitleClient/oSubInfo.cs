/*
 * Holds one subtitle record as a flat set of string values, each exposed through a public property
 * that reads and writes its own private backing field with no checks or conversion. A caller
 * creates an instance, assigns whichever properties it has data for and reads them back later.
 * Instances share no state, and the properties can be set and read in any order.
 */
using System.Xml.Serialization;

namespace SubtitleClient
{
    /// <summary>
    /// The class has only the implicit public parameterless constructor, so a new instance starts
    /// with every property null. Code that reads a property must handle null for any value that was
    /// never assigned.
    /// </summary>
    public class oSubInfo
    {
        /// <summary>
        /// Every backing field is a string. Any value a caller treats as a number, date or flag
        /// stays text here, so that caller must parse it and decide what to do when the text does
        /// not parse.
        /// </summary>
        private string _IDMovie;
        private string _IDMovieImdb;
        private string _IDSubMovieFile;
        private string _IDSubtitle;
        private string _IDSubtitleFile;
        private string _ISO639;
        private string _LanguageName;
        private string _MovieByteSize;
        private string _MovieHash;
        private string _MovieImdbRating;
        private string _MovieName;
        private string _MovieNameEng;
        private string _MovieReleaseName;
        private string _MovieTimeMS;
        private string _MovieYear;
        private string _SubActualCD;
        private string _SubAddDate;
        private string _SubAuthorComment;
        private string _SubBad;
        private string _SubDownloadLink;
        private string _SubDownloadsCnt;
        private string _SubFileName;
        private string _SubFormat;
        private string _SubHash;
        private string _SubLanguageID;
        private string _SubRating;
        private string _SubSize;
        private string _SubSumCD;
        private string _UserID;
        private string _UserNickName;
        private string _ZipDownloadLink;

        /// <summary>
        /// Each property is a plain pass-through: the setter stores the given reference unchanged,
        /// including null or an empty string, and the getter returns it. Assigning or overwriting
        /// one property has no effect on any other.
        /// </summary>
        public string IDMovie { get { return _IDMovie; } set { _IDMovie = value; } }
        public string IDMovieImdb { get { return _IDMovieImdb; } set { _IDMovieImdb = value; } }
        public string IDSubMovieFile { get { return _IDSubMovieFile; } set { _IDSubMovieFile = value; } }
        public string IDSubtitle { get { return _IDSubtitle; } set { _IDSubtitle = value; } }
        public string IDSubtitleFile { get { return _IDSubtitleFile; } set { _IDSubtitleFile = value; } }
        public string ISO639 { get { return _ISO639; } set { _ISO639 = value; } }
        public string LanguageName { get { return _LanguageName; } set { _LanguageName = value; } }
        public string MovieByteSize { get { return _MovieByteSize; } set { _MovieByteSize = value; } }
        public string MovieHash { get { return _MovieHash; } set { _MovieHash = value; } }
        public string MovieImdbRating { get { return _MovieImdbRating; } set { _MovieImdbRating = value; } }
        public string MovieName { get { return _MovieName; } set { _MovieName = value; } }
        public string MovieNameEng { get { return _MovieNameEng; } set { _MovieNameEng = value; } }
        public string MovieReleaseName { get { return _MovieReleaseName; } set { _MovieReleaseName = value; } }
        public string MovieTimeMS { get { return _MovieTimeMS; } set { _MovieTimeMS = value; } }
        public string MovieYear { get { return _MovieYear; } set { _MovieYear = value; } }
        public string SubActualCD { get { return _SubActualCD; } set { _SubActualCD = value; } }
        public string SubAddDate { get { return _SubAddDate; } set { _SubAddDate = value; } }
        public string SubAuthorComment { get { return _SubAuthorComment; } set { _SubAuthorComment = value; } }
        public string SubBad { get { return _SubBad; } set { _SubBad = value; } }
        public string SubDownloadLink { get { return _SubDownloadLink; } set { _SubDownloadLink = value; } }
        public string SubDownloadsCnt { get { return _SubDownloadsCnt; } set { _SubDownloadsCnt = value; } }
        public string SubFileName { get { return _SubFileName; } set { _SubFileName = value; } }
        public string SubFormat { get { return _SubFormat; } set { _SubFormat = value; } }
        public string SubHash { get { return _SubHash; } set { _SubHash = value; } }
        public string SubLanguageID { get { return _SubLanguageID; } set { _SubLanguageID = value; } }
        public string SubRating { get { return _SubRating; } set { _SubRating = value; } }
        public string SubSize { get { return _SubSize; } set { _SubSize = value; } }
        public string SubSumCD { get { return _SubSumCD; } set { _SubSumCD = value; } }
        public string UserID { get { return _UserID; } set { _UserID = value; } }
        public string UserNickName { get { return _UserNickName; } set { _UserNickName = value; } }
        public string ZipDownloadLink { get { return _ZipDownloadLink; } set { _ZipDownloadLink = value; } }
    }

}
