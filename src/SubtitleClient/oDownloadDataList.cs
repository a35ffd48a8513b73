namespace SubtitleClient
{
    /// <summary>
    /// The result of DownloadSubtitles.
    /// </summary>
    public class oDownloadDataList
    {
        public oSubData[] data;
    }
}
