/*
 * Wraps the app's local settings store in two static methods that read and write values by key.
 * Both catch any exception and write it to the log. A failed read comes back as false with
 * outValue left at its default, and a failed save is only logged.
 */
using Facebook.Services;
using System;
using System.Collections.Generic;
using Windows.Storage;

namespace Facebook.Utils
{
    public class ApplicationDataHelper
    {
        /// <summary>
        /// Returns true only when the key exists and its stored object casts to T. A missing key
        /// returns false with outValue as default(T).
        /// </summary>
        public static bool ReadValue<T>(string location, out T outValue)
        {
            bool valueRead = false;
            outValue = default(T);

            try
            {
                // read the value and set the return value
                object value;
                if (ApplicationData.Current.LocalSettings.Values.TryGetValue(location, out value))
                {
                    // A stored object of another type makes this cast throw. valueRead is set only
                    // after the cast, so the catch logs the error and the method returns false
                    // with outValue still default.
                    outValue = (T)value;
                    valueRead = true;
                }
            }
            catch (Exception e)
            {
                Log.Write("Application data helper failed to read aplication data setting: " + location + " with exception: " + e.ToString());
            }

            return valueRead;
        }

        /// <summary>
        /// Replaces the entry when the key already exists and adds it otherwise. Any exception is
        /// logged and dropped, so the caller cannot tell whether the value was saved.
        /// </summary>
        public static void SaveValue<T>(string location, T saveObject)
        {
            try
            {
                // check if the value already exists
                if (ApplicationData.Current.LocalSettings.Values.ContainsKey(location))
                {
                    ApplicationData.Current.LocalSettings.Values[location] = saveObject;
                }
                else
                {
                    ApplicationData.Current.LocalSettings.Values.Add(new KeyValuePair<string, object>(location, saveObject));
                }
            }
            catch (Exception e)
            {
                Log.Write("Application data helper failed to save aplication data setting: " + location + " with exception: " + e.ToString());
            }
        }
    }
}
