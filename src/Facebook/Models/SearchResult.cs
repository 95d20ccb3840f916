using Newtonsoft.Json;

namespace Facebook.Models
{
    /// <summary>
    /// One row of the search call's result list. The callers only hold and pass the list on, so
    /// no field of it is read.
    /// </summary>
    [JsonObject]
    public class SearchResult
    {
    }
}
