namespace SubtitleClient
{
    /// <summary>
    /// One downloaded subtitle: data is its content gzipped and base64-encoded.
    /// </summary>
    public class oSubData
    {
        public string idsubtitlefile;
        public string data;
    }
}
