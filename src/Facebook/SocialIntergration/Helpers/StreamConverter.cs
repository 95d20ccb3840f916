/*
 * Adapts a .NET Stream to a Windows Runtime IInputStream through AsInputStream, implementing
 * IStreamConverter.
 */
using System.IO;
using Facebook.Data.Helpers;
using Facebook.Models;
using Facebook.Utils;
using Windows.Storage.Streams;
namespace Facebook.SocialIntergration.Helpers
{
	public class StreamConverter : IStreamConverter
	{
		public IInputStream ConvertStreamToInputStream(Stream stream)
		{
			return stream.AsInputStream();
		}
	}
}
