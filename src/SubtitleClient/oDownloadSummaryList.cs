namespace SubtitleClient
{
    /// <summary>
    /// The result of SearchSubtitles.
    /// </summary>
    public class oDownloadSummaryList
    {
        public oSubInfo[] data;
        public double seconds;
    }
}
