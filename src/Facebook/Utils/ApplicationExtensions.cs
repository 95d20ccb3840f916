using System.Windows;
using System.Windows.Interop;

namespace Facebook.Utils
{
	public static class ApplicationExtensions
	{
		/// <summary>
		/// Gets the pixel density of the current screen.
		/// </summary>
		/// <param name="content">Content object.</param>
		/// <returns>The current screens pixel density.</returns>
		public static int ScaleFactor(this Content content)
		{
			if (content == null)
			{
				return 0;
			}

			return Application.Current.Host.Content.ScaleFactor;
		}
	}
}
