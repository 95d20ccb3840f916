/*
 * Maps the login reply, which carries the session key, user id, session secret and access token.
 */
#region Arena Imports
using Newtonsoft.Json;
#endregion

namespace Facebook.Api
{
    /// <summary>
    /// Represents the response of a facebook login rest call
    /// </summary>
    public class LoginResponse
    {
        [JsonProperty(PropertyName = "session_key")]
        public string SessionKey { get; set; }

        [JsonProperty(PropertyName = "uid")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "secret")]
        public string SessionSecret { get; set; }

        /// <summary>
        /// RestApi.Login copies this token into the shared request state, so later calls are sent
        /// with it.
        /// </summary>
        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }
    }
}
