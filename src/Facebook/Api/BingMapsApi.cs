namespace Facebook.Api
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;

    using Facebook.Models;

    #endregion

    /// <summary>
    /// Provides functionality for accessing the Bing Maps imagery REST API.
    /// </summary>
    public class BingMapsApi
    {
        private const string RestBaseUri = "http://dev.virtualearth.net/REST/v1/Imagery/Map/Road/";

        private const string LocationPath = "{0},{1}/16";

        #region Constants and Fields

        /// <summary>
        /// An instance of the ApiBase class.
        /// </summary>
        private readonly ApiBase apiBase;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the BingMapsApi class. 
        /// </summary>
        public BingMapsApi()
        {
            this.apiBase = new ApiBase(RestBaseUri, "1", "1");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Execute HTTP GET request for the map API method.
        /// </summary>
        /// <typeparam name="T">
        /// Expecting type of api method response
        /// </typeparam>
        /// <param name="relativePath">
        /// method name excluding service URL
        /// </param>
        /// <param name="args">
        /// collection of arguments
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        public int Get<T>(string relativePath, List<KeyValuePair<string, string>> args, Action<T, int, Exception> callback) where T : class
        {
            args = args ?? new List<KeyValuePair<string, string>>();

            args.Add(new KeyValuePair<string, string>("mapMetadata", "1"));
            args.Add(new KeyValuePair<string, string>("o", "json"));
            args.Add(new KeyValuePair<string, string>("key", "YOUR_BING_MAPS_KEY"));

            return this.apiBase.Get<T>(relativePath, args, callback);
        }

        /// <summary>
        /// Get the pushpin Positions in image.
        /// </summary>
        /// <param name="callback">callback function</param>
        [SuppressMessage(
            "Microsoft.Naming",
            "CA1720:IdentifiersShouldNotContainTypeNames",
            MessageId = "long",
            Justification = "this meaning is longitute"
            ),
        SuppressMessage(
            "Microsoft.Naming",
            "CA1720:IdentifiersShouldNotContainTypeNames",
            MessageId = "int",
            Justification = "this meaning is integer"
         )]
        public void GetPushPinPositions(List<Place> placeList, System.Device.Location.GeoCoordinate coord, int height, int width, Action<GetPushPinPositionsResponse, Exception> callback)
        {
            var args = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("mapSize", width.ToString() + "," + height.ToString()) };

            foreach (var place in placeList.Take(25))
            {
                args.Add(new KeyValuePair<string, string>("pp", place.Coordinates.Latitude.ToString(CultureInfo.InvariantCulture) + "," + place.Coordinates.Longitude.ToString(CultureInfo.InvariantCulture) + ";;"));
            }

            var path = string.Format(CultureInfo.InvariantCulture, LocationPath, coord.Latitude, coord.Longitude);
            this.Get<GetPushPinPositionsResponse>(
                path,
                args,
                (getPushPinResponse, i, ex) =>
                {
                    if (ex != null)
                    {
                        callback(null, ex);
                        return;
                    }

                    callback(getPushPinResponse, null);
                });
        }
        #endregion
    }
}
