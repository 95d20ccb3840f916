/*
 * Decides whether a WebException means the network could not be reached, judged by its Status.
 * Outcomes where a server answered count as not a connectivity failure.
 */
namespace Facebook.Data.Extensions
{
    using System.Net;

    public static class WebExceptionExtensions
    {
        public static bool IsNetworkConnectivityError(this WebException exception)
        {
            if (exception == null)
            {
                return false;
            }

            switch (exception.Status)
            {
                case WebExceptionStatus.Success:
                case WebExceptionStatus.ProtocolError:
                case WebExceptionStatus.ServerProtocolViolation:
                    return false;

                case WebExceptionStatus.UnknownError:
                    // UnknownError counts as a connectivity failure when there is no response, or
                    // when the response is empty and carries no headers.
                    if (exception.Response == null)
                    {
                        return true;
                    }

                    return exception.Response.ContentLength == 0 && (exception.Response.Headers == null || exception.Response.Headers.Count == 0);

                // Every other status is treated as a connectivity failure.
                default:
                    return true;
            }
        }
    }
}
