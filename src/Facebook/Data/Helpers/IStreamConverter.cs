using System.IO;
using Windows.Storage.Streams;

namespace Facebook.Data.Helpers
{
    /// <summary>
    /// Turns a response stream into the WinRT input stream that HttpHelper.GetStream hands back.
    /// </summary>
    public interface IStreamConverter
    {
        IInputStream ConvertStreamToInputStream(Stream stream);
    }
}
