using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    /// <summary>
    /// A person (or, from the profile table, any profile) as the user, profile and Graph queries
    /// return it. User rows key it as "uid", profile rows and Graph results as "id"; both fill
    /// UserId. Online presence and status change on objects already shown, so they raise
    /// PropertyChanged. Lists of users are cached through Read and Write.
    /// </summary>
    [JsonObject]
    public class User : IBinarySerializable, INotifyPropertyChanged
    {
        private string lastActive;
        private string onlinePresence;
        private StatusMessage status;

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty(PropertyName = "about_me")]
        public string About { get; set; }

        [JsonProperty(PropertyName = "activities")]
        public string Activities { get; set; }

        /// <summary>
        /// A single space when any basic info field has data, otherwise null, in the way of
        /// ContactInfo.ContactVisibility.
        /// </summary>
        public string BasicInfoVisibility
        {
            get
            {
                return !string.IsNullOrEmpty(BirthdayDate) || !string.IsNullOrEmpty(Sex) || !string.IsNullOrEmpty(RelationshipStatus) || !string.IsNullOrEmpty(Religion) || !string.IsNullOrEmpty(Political) ? " " : null;
            }
        }

        /// <summary>
        /// The largest picture there is: large, then big, then square.
        /// </summary>
        public string BestPicture
        {
            get
            {
                if (!string.IsNullOrEmpty(PictureLarge))
                {
                    return PictureLarge;
                }
                return !string.IsNullOrEmpty(PictureBig) ? PictureBig : PictureSquare;
            }
        }

        /// <summary>
        /// "MM/DD/YYYY", or "MM/DD" when the year is hidden.
        /// </summary>
        [JsonProperty(PropertyName = "birthday_date")]
        public string BirthdayDate { get; set; }

        /// <summary>
        /// Lower-case name of the month of the birthday, matched against the month groups of the
        /// birthday list.
        /// </summary>
        public string BirthdayMonthKey
        {
            get { return NextBirthdayFromMonthStartDateTimeSort.ToString("MMMM").ToLower(); }
        }

        [JsonProperty(PropertyName = "books")]
        public string Books { get; set; }

        [JsonProperty(PropertyName = "can_post")]
        public bool CanPost { get; set; }

        [JsonProperty(PropertyName = "pic_cover")]
        public Cover CoverPicture { get; set; }

        [JsonProperty(PropertyName = "current_address")]
        public Address CurrentAddress { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "first_name")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "interests")]
        public string Interests { get; set; }

        public bool IsIdle
        {
            get { return OnlinePresence == "idle"; }
        }

        public bool IsOffline
        {
            get { return !IsOnline && !IsIdle; }
        }

        public bool IsOnline
        {
            get { return OnlinePresence == "active"; }
        }

        [JsonProperty(PropertyName = "last_active")]
        public string LastActive
        {
            get { return lastActive; }
            set
            {
                if (lastActive != value)
                {
                    lastActive = value;
                    OnPropertyChanged("LastActive");
                }
            }
        }

        [JsonProperty(PropertyName = "last_name")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "locale")]
        public string Locale { get; set; }

        [JsonProperty(PropertyName = "middle_name")]
        public string MiddleName { get; set; }

        [JsonProperty(PropertyName = "movies")]
        public string Movies { get; set; }

        [JsonProperty(PropertyName = "music")]
        public string Music { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Lower-case first letter of the name, the grouping key of the alphabetic lists.
        /// </summary>
        public string NameKey
        {
            get { return !string.IsNullOrEmpty(Name) ? char.ToLower(Name.First()).ToString(CultureInfo.InvariantCulture) : string.Empty; }
        }

        /// <summary>
        /// The next birthday from today on (today included), or MinValue without a birthday.
        /// </summary>
        public DateTime NextBirthdayDateTimeSort
        {
            get { return GetNextBirthday(DateTime.Today); }
        }

        /// <summary>
        /// The next birthday from the first day of this month on, so birthdays earlier this month
        /// still count as this year's; MinValue without a birthday.
        /// </summary>
        public DateTime NextBirthdayFromMonthStartDateTimeSort
        {
            get { return GetNextBirthday(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1)); }
        }

        /// <summary>
        /// "active", "idle", "offline" or "error".
        /// </summary>
        [JsonProperty(PropertyName = "online_presence")]
        public string OnlinePresence
        {
            get { return onlinePresence; }
            set
            {
                if (onlinePresence != value)
                {
                    onlinePresence = value;
                    OnPropertyChanged("OnlinePresence");
                    OnPropertyChanged("IsOnline");
                    OnPropertyChanged("IsIdle");
                    OnPropertyChanged("IsOffline");
                }
            }
        }

        [JsonProperty(PropertyName = "phones")]
        public List<Phone> Phones { get; set; }

        [JsonProperty(PropertyName = "pic_big")]
        public string PictureBig { get; set; }

        [JsonProperty(PropertyName = "pic_large")]
        public string PictureLarge { get; set; }

        [JsonProperty(PropertyName = "pic_square")]
        public string PictureSquare { get; set; }

        [JsonProperty(PropertyName = "political")]
        public string Political { get; set; }

        /// <summary>
        /// The key of profile rows and Graph results; it is the same value as UserId.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string ProfileId
        {
            get
            {
                return UserId;
            }
            set
            {
                UserId = value;
            }
        }

        [JsonProperty(PropertyName = "quotes")]
        public string Quotes { get; set; }

        [JsonProperty(PropertyName = "relationship_status")]
        public string RelationshipStatus { get; set; }

        [JsonProperty(PropertyName = "religion")]
        public string Religion { get; set; }

        [JsonProperty(PropertyName = "sex")]
        public string Sex { get; set; }

        public string SignificantOtherName { get; set; }

        public string SignificantOtherPicture { get; set; }

        [JsonProperty(PropertyName = "status")]
        public StatusMessage Status
        {
            get { return status; }
            set
            {
                if (status != value)
                {
                    status = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        [JsonProperty(PropertyName = "tv")]
        public string Tv { get; set; }

        /// <summary>
        /// "user" or "page" on profile rows.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Profile update time, in seconds since 1970.
        /// </summary>
        [JsonProperty(PropertyName = "profile_update_time")]
        public string UpdatedTime { get; set; }

        [JsonProperty(PropertyName = "uid")]
        public string UserId { get; set; }

        /// <summary>
        /// The square picture as a Uri, or null when there is none.
        /// </summary>
        public Uri UserThumbnailUri
        {
            get { return !string.IsNullOrEmpty(PictureSquare) ? new Uri(PictureSquare, UriKind.RelativeOrAbsolute) : null; }
        }

        public void Read(BinaryReader reader)
        {
            UserId = reader.ReadString();
            Name = reader.ReadString();
            Type = reader.ReadString();
            FirstName = reader.ReadString();
            MiddleName = reader.ReadString();
            LastName = reader.ReadString();
            Email = reader.ReadString();
            BirthdayDate = reader.ReadString();
            PictureSquare = reader.ReadString();
            PictureBig = reader.ReadString();
            PictureLarge = reader.ReadString();
            CoverPicture = reader.ReadGeneric<Cover>();
            UpdatedTime = reader.ReadString();
            OnlinePresence = reader.ReadString();
            LastActive = reader.ReadString();
            Phones = reader.ReadList<Phone>();
            CurrentAddress = reader.ReadGeneric<Address>();
            Locale = reader.ReadString();
            Status = reader.ReadGeneric<StatusMessage>();
            CanPost = reader.ReadBoolean();
            About = reader.ReadString();
            Quotes = reader.ReadString();
            Interests = reader.ReadString();
            Activities = reader.ReadString();
            Books = reader.ReadString();
            Music = reader.ReadString();
            Movies = reader.ReadString();
            Tv = reader.ReadString();
            Sex = reader.ReadString();
            RelationshipStatus = reader.ReadString();
            Religion = reader.ReadString();
            Political = reader.ReadString();
            SignificantOtherName = reader.ReadString();
            SignificantOtherPicture = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(UserId);
            writer.WriteSafeString(Name);
            writer.WriteSafeString(Type);
            writer.WriteSafeString(FirstName);
            writer.WriteSafeString(MiddleName);
            writer.WriteSafeString(LastName);
            writer.WriteSafeString(Email);
            writer.WriteSafeString(BirthdayDate);
            writer.WriteSafeString(PictureSquare);
            writer.WriteSafeString(PictureBig);
            writer.WriteSafeString(PictureLarge);
            writer.Write(CoverPicture);
            writer.WriteSafeString(UpdatedTime);
            writer.WriteSafeString(OnlinePresence);
            writer.WriteSafeString(LastActive);
            writer.WriteList(Phones);
            writer.Write(CurrentAddress);
            writer.WriteSafeString(Locale);
            writer.Write(Status);
            writer.Write(CanPost);
            writer.WriteSafeString(About);
            writer.WriteSafeString(Quotes);
            writer.WriteSafeString(Interests);
            writer.WriteSafeString(Activities);
            writer.WriteSafeString(Books);
            writer.WriteSafeString(Music);
            writer.WriteSafeString(Movies);
            writer.WriteSafeString(Tv);
            writer.WriteSafeString(Sex);
            writer.WriteSafeString(RelationshipStatus);
            writer.WriteSafeString(Religion);
            writer.WriteSafeString(Political);
            writer.WriteSafeString(SignificantOtherName);
            writer.WriteSafeString(SignificantOtherPicture);
        }

        /// <summary>
        /// The first birthday on or after the given day. A 29 February birthday falls on 28
        /// February in other years.
        /// </summary>
        private DateTime GetNextBirthday(DateTime from)
        {
            int month;
            int day;
            string[] parts = string.IsNullOrEmpty(BirthdayDate) ? new string[0] : BirthdayDate.Split('/');
            if (parts.Length < 2 || !int.TryParse(parts[0], out month) || !int.TryParse(parts[1], out day) || month < 1 || month > 12 || day < 1)
            {
                return DateTime.MinValue;
            }

            var birthday = new DateTime(from.Year, month, Math.Min(day, DateTime.DaysInMonth(from.Year, month)));
            if (birthday < from)
            {
                birthday = new DateTime(from.Year + 1, month, Math.Min(day, DateTime.DaysInMonth(from.Year + 1, month)));
            }
            return birthday;
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
