/*
 * Holds a place or page with its restaurant details, as read from JSON, and derives display values
 * from the raw fields. The derived values are a check-in label, a fan-count label, a coordinate
 * pair, lazily decoded cover and picture bitmaps, and static map image URIs. Read and Write keep a
 * fixed field order in the binary cache. A missing Distance is encoded as -1 so that the stream
 * always holds a double in that slot.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Facebook.Extensions;
using Facebook.Utils;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Place : IBinarySerializable
    {
        public string About { get; set; }

        [JsonProperty(PropertyName = "attire")]
        public string Attire { get; set; }

        public string CheckInCountLabel
        {
            get
            {
                // Counts of zero or below show nothing; positive counts are formatted by the
                // CheckinCountLabel extension.
                if (CheckinCount <= 0)
                    return string.Empty;

                return CheckinCount.CheckinCountLabel();
            }
        }

        [JsonProperty(PropertyName = "checkin_count")]
        public int CheckinCount { get; set; }

        [JsonProperty(PropertyName = "company_overview")]
        public string CompanyOverview { get; set; }

        public GeoCoordinate Coordinates
        {
            // A new GeoCoordinate is built on every read. Its constructor throws
            // ArgumentOutOfRangeException for a latitude outside -90..90 or a longitude outside
            // -180..180.
            get { return new GeoCoordinate(Latitude, Longitude); }
        }

        public BitmapImage CoverBitmap
        {
            get
            {
                BitmapImage bm = null;
                // Null or whitespace URLs give no image. Any other value must be an absolute URI,
                // or the Uri constructor throws UriFormatException.
                if (!string.IsNullOrWhiteSpace(CoverUrl))
                {
                    bm = new BitmapImage();
                    // DelayCreation defers decoding until the image is used, and
                    // BackgroundCreation decodes it off the UI thread; each read returns a new
                    // BitmapImage.
                    bm.CreateOptions = BitmapCreateOptions.DelayCreation | BitmapCreateOptions.BackgroundCreation;
                    bm.UriSource = new Uri(CoverUrl, UriKind.Absolute);
                }
                return bm;
            }
        }

        public string CoverUrl { get; set; }

        [JsonProperty(PropertyName = "culinary_team")]
        public string CulinaryTeam { get; set; }

        public bool CurrentUserIsFan { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "display_subtext")]
        public string DisplaySubtext { get; set; }

        [JsonProperty(PropertyName = "distance_meters")]
        public double? Distance { get; set; }

        public long FanCount { get; set; }

        public string FanCountDisplay
        {
            // FanCount is cast to int, so a count above int.MaxValue wraps in the default
            // unchecked context.
            get { return CountExtensions.YouLikeCountLabel((int)FanCount, CurrentUserIsFan); }
        }

        [JsonProperty(PropertyName = "food_styles")]
        public List<string> FoodStyles { get; set; }

        [JsonProperty(PropertyName = "general_manager")]
        public string GeneralManager { get; set; }

        /// <summary>
        /// Get/set the restaurant hours.
        /// </summary>
        [JsonProperty(PropertyName = "hours")]
        public Hours Hours { get; set; }

        [JsonProperty(PropertyName = "page_id")]
        public string Id { get; set; }

        public bool IsCommunityPage { get; set; }

        [JsonProperty(PropertyName = "latitude")]
        public double Latitude { get; set; }

        public Location Location { get; set; }

        public string LocationDisplay
        {
            get { return Location.GetDisplayLocation(); }
        }

        [JsonProperty(PropertyName = "longitude")]
        public double Longitude { get; set; }

        [JsonProperty(PropertyName = "mission")]
        public string Mission { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "parking")]
        public Parking Parking { get; set; }

        [JsonProperty(PropertyName = "payment_options")]
        public PaymentOptions PaymentOptions { get; set; }

        /// <summary>
        /// Get/set the phone number.
        /// </summary>
        public string Phone { get; set; }

        public BitmapImage PictureBitmap
        {
            get
            {
                BitmapImage bm = null;
                // Only null is tested here, so an empty or relative string goes on to the Uri
                // constructor and throws there.
                if (PictureUrl != null)
                {
                    bm = new BitmapImage();
                    bm.CreateOptions = BitmapCreateOptions.DelayCreation | BitmapCreateOptions.BackgroundCreation;
                    bm.UriSource = new Uri(PictureUrl, UriKind.Absolute);
                }
                return bm;
            }
        }

        [JsonProperty(PropertyName = "pic_square")]
        public string PictureUrl { get; set; }

        [JsonProperty(PropertyName = "press_contact")]
        public string PressContact { get; set; }

        [JsonProperty(PropertyName = "price_range")]
        public string PriceRange { get; set; }

        [JsonProperty(PropertyName = "products")]
        public string Products { get; set; }

        [JsonProperty(PropertyName = "public_transit")]
        public string PublicTransit { get; set; }

        [JsonProperty(PropertyName = "restaurant_services")]
        public RestaurantServices RestaurantServices { get; set; }

        [JsonProperty(PropertyName = "restaurant_specialties")]
        public RestaurantSpecialties RestaurantSpecialties { get; set; }

        public Uri SquareMap
        {
            // Requests a fixed 175 by 175 map image centred on the coordinates.
            get { return Coordinates.GetMapImage(175, 175); }
        }

        public long Visitors { get; set; }

        public string WebsiteUrl { get; set; }

        public Uri WideMap
        {
            get
            {
                if (Coordinates != null)
                {
                    // Both sizes are scaled by the host's scale factor as a percentage; for
                    // example, a factor of 150 gives 250*150/100 = 375 and 456*150/100 = 684.
                    return Coordinates.GetMapImage(250 * Application.Current.Host.Content.ScaleFactor() / 100, 456 * Application.Current.Host.Content.ScaleFactor() / 100);
                }
                return null;
            }
        }

        /// <summary>
        /// The order mirrors Write field by field, and any change must be made in both methods.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            CheckinCount = reader.ReadInt32();
            Description = reader.ReadString();
            Id = reader.ReadString();
            Latitude = reader.ReadDouble();
            Longitude = reader.ReadDouble();
            Name = reader.ReadString();
            FanCount = reader.ReadInt64();
            Phone = reader.ReadString();
            Location = reader.ReadGeneric<Location>();
            CurrentUserIsFan = reader.ReadBoolean();
            IsCommunityPage = reader.ReadBoolean();
            Distance = reader.ReadDouble();
            // The -1 sentinel written for a missing distance maps back to null, so a real distance
            // of exactly -1 also comes back as null.
            if (Distance == -1 && Distance != null)
                Distance = null;
            Visitors = reader.ReadInt64();
            CoverUrl = reader.ReadString();
            WebsiteUrl = reader.ReadString();
            About = reader.ReadString();
            Attire = reader.ReadString();
            CompanyOverview = reader.ReadString();
            CulinaryTeam = reader.ReadString();
            // This is the string-list overload, matching the WriteList(FoodStyles) call in Write.
            FoodStyles = reader.ReadList();
            GeneralManager = reader.ReadString();
            Hours = reader.ReadGeneric<Hours>();
            Mission = reader.ReadString();
            Parking = reader.ReadGeneric<Parking>();
            PaymentOptions = reader.ReadGeneric<PaymentOptions>();
            PressContact = reader.ReadString();
            PriceRange = reader.ReadString();
            Products = reader.ReadString();
            RestaurantServices = reader.ReadGeneric<RestaurantServices>();
            RestaurantSpecialties = reader.ReadGeneric<RestaurantSpecialties>();
            PublicTransit = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CheckinCount);
            writer.WriteSafeString(Description);
            writer.WriteSafeString(Id);
            writer.Write(Latitude);
            writer.Write(Longitude);
            writer.WriteSafeString(Name);
            writer.Write(FanCount);
            writer.WriteSafeString(Phone);
            writer.Write(Location);
            writer.Write(CurrentUserIsFan);
            writer.Write(IsCommunityPage);
            // A nullable double has no null form in the binary stream, so -1.0 stands for "no
            // distance" and Read turns it back into null.
            if (Distance != null)
                writer.Write(Distance.Value);
            else
                writer.Write(-1.0);
            writer.Write(Visitors);
            writer.WriteSafeString(CoverUrl);
            writer.WriteSafeString(WebsiteUrl);
            writer.WriteSafeString(About);
            writer.WriteSafeString(Attire);
            writer.WriteSafeString(CompanyOverview);
            writer.WriteSafeString(CulinaryTeam);
            writer.WriteList(FoodStyles);
            writer.WriteSafeString(GeneralManager);
            writer.Write(Hours);
            writer.WriteSafeString(Mission);
            writer.Write(Parking);
            writer.Write(PaymentOptions);
            writer.WriteSafeString(PressContact);
            writer.WriteSafeString(PriceRange);
            writer.WriteSafeString(Products);
            writer.Write(RestaurantServices);
            writer.Write(RestaurantSpecialties);
            writer.WriteSafeString(PublicTransit);
        }
    }
}
