namespace SubtitleClient
{
    /// <summary>
    /// A search request object of the service.
    /// </summary>
    public class SearchObject
    {
    }
}
