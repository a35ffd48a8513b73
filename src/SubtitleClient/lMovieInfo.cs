namespace SubtitleClient
{
    /// <summary>
    /// One search request: a movie hash and size in one three-letter language.
    /// </summary>
    public class lMovieInfo
    {
        public string sublanguageid;
        public string moviehash;
        public string moviebytesize;
    }
}
