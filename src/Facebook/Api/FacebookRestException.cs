/*
 * Wraps a REST error response in an exception: its message becomes the exception message, and its
 * code, request arguments and error data become settable properties.
 */
namespace Facebook.Api
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    #endregion

    public class FacebookRestException : Exception
    {
        /// <summary>
        /// Login error codes are kept as strings, the same type as ErrorCode.
        /// </summary>
        public const string LoginExceptionMachineApprovalNeeded = "406";

        public const string LoginExceptionAccountNotConfirmed = "407";

        public const string LoginExceptionLocationVerificationNeeded = "405";

        public FacebookRestException(RestErrorResponse errorResponse)
            : base(errorResponse.ErrorMessage)
        {
            this.ErrorCode = errorResponse.ErrorCode;
            // This assigns the list reference, so the exception and the response share one list.
            this.RequestArgs = errorResponse.RequestArgs;
            this.ErrorData = errorResponse.ErrorData;
        }

        public string ErrorCode { get; set; }

        public List<RestErrorRequestArg> RequestArgs { get; set; }

        public string ErrorData { get; set; }
    }
}
