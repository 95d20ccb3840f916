namespace Facebook.Api
{
    using System;

    /// <summary>
    /// Describes errors with the Facebook Graph API.
    /// </summary>
    public class FacebookGraphException : Exception
    {
        /// <summary>
        /// Tntialize a new instance of the FacebookGraphException class.
        /// </summary>
        /// <param name="errorResponse">An error response deserialized from JSON.</param>
        public FacebookGraphException(GraphErrorResponse errorResponse)
            : base(string.Format("{0}: {1}", errorResponse.Error.Type, errorResponse.Error.Message))
        {
        }
    }
}
