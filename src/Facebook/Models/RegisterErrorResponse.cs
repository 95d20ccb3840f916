/*
 * Binds an error reply's error_code and error_msg, plus the BooleanResult value, which has no JSON
 * name set.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    public class RegisterErrorResponse : IBooleanResponseOption
    {
        [JsonProperty(PropertyName = "error_code")]
        public int ErrorCode { get; set; }

        [JsonProperty(PropertyName = "error_msg")]
        public string ErrorMessage { get; set; }

        public bool BooleanResult { get; set; }
    }
}
