using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Windows.ApplicationModel.Appointments;
using Windows.Phone.PersonalInformation;
using Windows.Phone.SocialInformation;
using Windows.Phone.SocialInformation.OnlineMedia;

namespace PhoneVoIPApp.Agents.Helpers
{
	internal static class Extensions
	{
		internal static void AddOrUpdateKey(this IDictionary<string, object> dictionary, string key, object value)
		{
			dictionary[key] = value;
		}

		internal static Appointment GetAppointment(this IList<Appointment> list, string itemId)
		{
			return (from appt in list
					where appt.RoamingId == itemId
					select appt).FirstOrDefault<Appointment>();
		}

		/// <summary>
		/// The list without the stored contact (matched by its store id).
		/// </summary>
		internal static List<StoredContact> RemoveContactFromList(this List<StoredContact> list, StoredContact contact)
		{
			return list.Where(c => c.Id != contact.Id).ToList();
		}

		internal static bool Contains(this IList<IOnlineMediaItem> items, string remoteId)
		{
			return items.Any(i => i.RemoteId == remoteId);
		}

		internal static void Remove(this IList<IOnlineMediaItem> items, string remoteId)
		{
			var item = items.FirstOrDefault(i => i.RemoteId == remoteId);
			if (item != null)
			{
				items.Remove(item);
			}
		}

		/// <summary>
		/// Adds a photo thumbnail that opens the given deep link.
		/// </summary>
		internal static void AddImage(this FeedItem item, Uri target, Uri imageUri)
		{
			item.Thumbnails.Add(new FeedMediaThumbnail { Target = target.ToString(), ImageUrl = imageUri.ToString() });
		}

		/// <summary>
		/// Sends the request and returns the whole response body in memory; with decompress, a gzip body is unpacked.
		/// </summary>
		internal static async Task<Stream> ExecuteAsStream(this HttpWebRequest request, bool decompress)
		{
			using (var response = (HttpWebResponse)await Task.Factory.FromAsync<WebResponse>(request.BeginGetResponse, request.EndGetResponse, null))
			using (var responseStream = response.GetResponseStream())
			{
				string encoding = response.Headers[HttpRequestHeader.ContentEncoding] ?? string.Empty;
				Stream source = decompress && encoding.Contains("gzip") ? new GZipStream(responseStream, CompressionMode.Decompress) : responseStream;
				var result = new MemoryStream();
				await source.CopyToAsync(result);
				result.Position = 0;
				return result;
			}
		}

		/// <summary>
		/// Tells the phone the operation is done; an operation already completed or withdrawn by the phone throws, which is ignored.
		/// </summary>
		internal static void SafeNotifyCompletion(this ISocialOperation operation, bool success)
		{
			if (operation == null)
			{
				return;
			}

			try
			{
				operation.NotifyCompletion(success);
			}
			catch (Exception ex)
			{
				global::Facebook.Services.Log.Write("FACEBOOK : NotifyCompletion failed - " + ex.Message);
			}
		}
	}
}
