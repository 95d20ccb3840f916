using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;

namespace Facebook.Helpers
{
	/// <summary>
	/// Provides a number of helper conversion methods
	/// </summary>
	public static class Converters
	{
		/// <summary>
		/// Gets the estimated amount of memory the app has allocated.
		/// </summary>
		/// <returns>
		/// The value of the "ApplicationCurrentMemoryUsage" extended device property.
		/// </returns>
		/// <remarks> C# example.
		/// try {
		/// int appUsage = GetApplicationCurrentMemoryUsage();
		/// }
		/// catch (Exception e) {
		/// }</remarks>
		public static int GetApplicationCurrentMemoryUsage()
		{
			return (int)(Int64)DeviceExtendedProperties.GetValue("ApplicationCurrentMemoryUsage") / 1048576;
		}

		public static int GetApplicationPeakMemoryUsage()
		{
			return (int)(Int64)DeviceExtendedProperties.GetValue("ApplicationPeakMemoryUsage") / 1048576;
		}

		public static double GetCounterRotationAngle(PageOrientation oldOrientation, PageOrientation newOrientation)
		{

			switch (oldOrientation)
			{
				case PageOrientation.PortraitUp:

					switch (newOrientation)
					{
						case PageOrientation.LandscapeLeft:
							return -90;
						case PageOrientation.LandscapeRight:
							return 90;
					}

					break;

				case PageOrientation.LandscapeLeft:

					switch (newOrientation)
					{
						case PageOrientation.PortraitUp:
							return 90;
						case PageOrientation.LandscapeRight:
							return 180;
					}

					break;

				case PageOrientation.LandscapeRight:
					switch (newOrientation)
					{
						case PageOrientation.PortraitUp:
							return -90;
						case PageOrientation.LandscapeLeft:
							return -180;
					}
					break;

				default:
					return 0;
			}

			return 0;
		}

		/// <summary>
		/// Gets the estimated amount of memory (in megabytes) that the device has available for the app to use.
		/// </summary>
		/// <returns>
		/// The value of the "DeviceTotalMemory" extended device property.
		/// </returns>
		/// <remarks> C# example.
		/// try {
		/// int totalMemory = GetDeviceTotalMemory();
		/// }
		/// catch (Exception e) {
		/// }</remarks>
		public static int GetDeviceTotalMemory()
		{
			return (int)((Int64)DeviceExtendedProperties.GetValue("DeviceTotalMemory") / 1048576);
		}

		public static Uri GetGraphImageUri(string objectId, string format)
		{
			if(String.IsNullOrEmpty(objectId)) return null;
			var imageType = format.ToLower();
			var accessToken = String.Empty;
			return !String.IsNullOrEmpty(accessToken)
						? new Uri(String.Format("{0}{1}/picture?type={2}&access_token={3}",
												"https://graph.facebook.com/", objectId, imageType, accessToken))
						: new Uri(String.Format("{0}{1}/picture?type={2}", "https://graph.facebook.com/", objectId,
												imageType));
		}

		public static bool IsTap(Point p)
		{
			if(Math.Abs(p.X) < 1 && Math.Abs(p.Y) < 1)
			{
				return true;
			}
			return false;
		}
	}
}
