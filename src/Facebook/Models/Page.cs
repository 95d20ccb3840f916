/*
 * Models a page with its general, count and venue details, loaded from JSON or from the binary
 * cache. PageId is only an alias of Id, so the two JSON keys feed one value. Counts are 64-bit,
 * nested venue details are separate serializable objects, and Read and Write use an order that
 * differs from the declaration order.
 */
using System.Collections.Generic;
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    /// <summary>
    /// A page, from FQL page rows (keyed page_id) or Graph results (keyed id); both keys fill Id.
    /// The place fields have the same columns as on Place, which copies them from here.
    /// </summary>
    [JsonObject]
    public class Page : IBinarySerializable
    {
        [JsonProperty(PropertyName = "about")]
        public string About { get; set; }

        [JsonProperty(PropertyName = "attire")]
        public string Attire { get; set; }

        /// <summary>
        /// The JSON key "type" fills Category.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Category { get; set; }

        [JsonProperty(PropertyName = "company_overview")]
        public string CompanyOverview { get; set; }

        [JsonProperty(PropertyName = "pic_cover")]
        public Cover CoverPicture { get; set; }

        [JsonProperty(PropertyName = "culinary_team")]
        public string CulinaryTeam { get; set; }

        [JsonProperty(PropertyName = "fan_count")]
        public long FanCount { get; set; }

        [JsonProperty(PropertyName = "food_styles")]
        public List<string> FoodStyles { get; set; }

        [JsonProperty(PropertyName = "general_manager")]
        public string GeneralManager { get; set; }

        [JsonProperty(PropertyName = "hours")]
        public Hours Hours { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "is_community_page")]
        public bool IsCommunityPage { get; set; }

        /// <summary>
        /// This has no JSON key, so deserialization leaves it false; it is still written to and
        /// read from the binary form.
        /// </summary>
        public bool IsLoggedInUserContentAdmin { get; set; }

        [JsonProperty(PropertyName = "location")]
        public Location Location { get; set; }

        [JsonProperty(PropertyName = "mission")]
        public string Mission { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Both get and set go to Id, so whichever of "id" and "page_id" is set last wins. Only Id
        /// is written to the binary form.
        /// </summary>
        [JsonProperty(PropertyName = "page_id")]
        public string PageId
        {
            get
            {
                return Id;
            }
            set
            {
                Id = value;
            }
        }

        [JsonProperty(PropertyName = "parking")]
        public Parking Parking { get; set; }

        [JsonProperty(PropertyName = "payment_options")]
        public PaymentOptions PaymentOptions { get; set; }

        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }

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

        [JsonProperty(PropertyName = "talking_about_count")]
        public long TalkingAboutCount { get; set; }

        /// <summary>
        /// The JSON key "were_here_count" fills Visitors.
        /// </summary>
        [JsonProperty(PropertyName = "were_here_count")]
        public long Visitors { get; set; }

        [JsonProperty(PropertyName = "website")]
        public string Website { get; set; }

        /// <summary>
        /// The binary layout starts with identity, counts and flags, then contact, location and
        /// cover, then the venue details. Read and Write must list the fields identically, with the
        /// three counts as Int64 and the two flags as bools.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            Id = reader.ReadString();
            Name = reader.ReadString();
            Category = reader.ReadString();
            FanCount = reader.ReadInt64();
            TalkingAboutCount = reader.ReadInt64();
            Visitors = reader.ReadInt64();
            IsCommunityPage = reader.ReadBoolean();
            IsLoggedInUserContentAdmin = reader.ReadBoolean();
            Phone = reader.ReadString();
            Website = reader.ReadString();
            Location = reader.ReadGeneric<Location>();
            CoverPicture = reader.ReadGeneric<Cover>();
            About = reader.ReadString();
            Attire = reader.ReadString();
            CompanyOverview = reader.ReadString();
            CulinaryTeam = reader.ReadString();
            // The non-generic ReadList matches the WriteList of the string list at the same
            // position in Write.
            FoodStyles = reader.ReadList();
            GeneralManager = reader.ReadString();
            Hours = reader.ReadGeneric<Hours>();
            Mission = reader.ReadString();
            Parking = reader.ReadGeneric<Parking>();
            PaymentOptions = reader.ReadGeneric<PaymentOptions>();
            PressContact = reader.ReadString();
            PriceRange = reader.ReadString();
            Products = reader.ReadString();
            PublicTransit = reader.ReadString();
            RestaurantServices = reader.ReadGeneric<RestaurantServices>();
            RestaurantSpecialties = reader.ReadGeneric<RestaurantSpecialties>();
        }

        /// <summary>
        /// Nested objects are written at the same positions where Read calls ReadGeneric for them.
        /// Adding a field means adding it at the same place in both methods, or data cached before
        /// the change is read back shifted.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Id);
            writer.WriteSafeString(Name);
            writer.WriteSafeString(Category);
            writer.Write(FanCount);
            writer.Write(TalkingAboutCount);
            writer.Write(Visitors);
            writer.Write(IsCommunityPage);
            writer.Write(IsLoggedInUserContentAdmin);
            writer.WriteSafeString(Phone);
            writer.WriteSafeString(Website);
            writer.Write(Location);
            writer.Write(CoverPicture);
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
            writer.WriteSafeString(PublicTransit);
            writer.Write(RestaurantServices);
            writer.Write(RestaurantSpecialties);
        }
    }
}
