using Newtonsoft.Json;

namespace Facebook.Models
{
    /// <summary>
    /// A place the server names as already existing when a new place is added. The callers only
    /// hand the list on, so no field of it is read.
    /// </summary>
    [JsonObject]
    public class SimilarPlace
    {
    }
}
