using System;
using Windows.ApplicationModel.Resources;
using Windows.ApplicationModel.Resources.Core;

namespace Facebook.Utils
{
    public class ReswHelper
    {
        private const string LibraryLocation = "Facebook.Modern.Localization/StringLibrary/";

        /// <summary>
        /// Gets the string resource from resw for a specified resource name.
        /// </summary>
        /// <param name="resourceName">String resource name.</param> 
        /// <returns>Localized string from resw file.</returns>
        public static string GetResource(string resourceName)
        {
            string resource = string.Empty;

            try
            {
                // Attempt to get the resource
                ResourceCandidate candidate = ResourceManager.Current.MainResourceMap.GetValue(LibraryLocation + resourceName, ResourceContext.GetForCurrentView());

                if (candidate != null)
                {
                    resource = candidate.ValueAsString;
                }
            }
            catch (Exception e)
            {
                Services.Log.Write("Failed to get resource: " + resourceName + " with exception: " + e.ToString());
            }

            return resource;
        }

        /// <summary>
        /// Returns a value indicating if the string library contains the specified resource. 
        /// </summary>
        /// <param name="resourceName">The string resource to look for.</param> 
        /// <returns>True if the library contains the string.</returns>
        public static bool Contains(string resourceName)
        {
            bool resourceValue = false;

            ResourceCandidate candidate = null;

            try
            {
                candidate = ResourceManager.Current.MainResourceMap.GetValue(LibraryLocation + resourceName, ResourceContext.GetForCurrentView());
            }
            catch (Exception)
            {
                candidate = null;
            }

            if (candidate != null)
            {
                resourceValue = true;
            }

            return resourceValue;
        }
    }
}
