using System.Collections.Generic;
using Newtonsoft.Json;

namespace Facebook.Models
{
    /// <summary>
    /// The error data that comes with the "similar places exist" error of the place creation call.
    /// </summary>
    [JsonObject]
    public class SimilarPlacesErrorData
    {
        [JsonProperty(PropertyName = "similar_places")]
        public List<SimilarPlace> SimilarPlaces { get; set; }
    }
}
