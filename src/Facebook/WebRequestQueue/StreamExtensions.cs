/*
 * Copies one stream into another through a chain of asynchronous 1024-byte reads, then rewinds the
 * destination and passes it to the callback.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Facebook.WebRequestQueue
{
    public static class StreamExtensions
    {
        public static void CopyToAsync(this Stream sourceStream, Stream destinationStream, Action<Stream> callback)
        {
            var buffer = new byte[1024];

            // Assigned null first so the lambda can refer to itself and start the next read from
            // inside its own callback.
            AsyncCallback innerCallback = null;
            innerCallback = readResult =>
            {
                int bytesRead = sourceStream.EndRead(readResult);
                if (bytesRead > 0)
                {
                    destinationStream.Write(buffer, 0, bytesRead);
                    sourceStream.BeginRead(buffer, 0, buffer.Length, innerCallback, null);
                }
                else
                {
                    // EndRead returned zero, so the source is exhausted; the destination must
                    // support seeking.
                    destinationStream.Seek(0, SeekOrigin.Begin);
                    callback(destinationStream);
                }
            };

            sourceStream.BeginRead(buffer, 0, buffer.Length, innerCallback, null);
        }
    }
}
