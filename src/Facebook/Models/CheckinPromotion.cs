/*
 * Terms of a check-in promotion from JSON, with its end time exposed both as the raw epoch string
 * and as a converted DateTime.
 */
using System;
using System.Windows;
using Facebook.Helpers;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class CheckinPromotion
    {
        [JsonProperty(PropertyName = "creator_id")]
        public string CreatorId { get; set; }

        [JsonProperty(PropertyName = "display_data")]
        public CheckinPromotionDisplayData DisplayData { get; set; }

        /// <summary>
        /// DateTime.MinValue stands for no end time. An empty or null EpochEndTime reads as
        /// MinValue, and setting MinValue stores an empty string, so the two map onto each other
        /// both ways. Other values go through DateHelper's Pacific-time conversions.
        /// </summary>
        public DateTime EndTime 
        { 
            get
            {
                return string.IsNullOrEmpty(EpochEndTime) ? DateTime.MinValue : DateHelper.ConvertToPacificTime(EpochEndTime);
            }
            set 
            {
                EpochEndTime = value == DateTime.MinValue ? string.Empty : DateHelper.ConvertPacificTimeToUnixTime(value);
            }
        }

        [JsonProperty(PropertyName = "end_time")]
        public string EpochEndTime { get; set; }

        [JsonProperty(PropertyName = "promotion_id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "min_checkin")]
        public int MinCheckin { get; set; }

        [JsonProperty(PropertyName = "min_tagging")]
        public int MinTagging { get; set; }

        [JsonProperty(PropertyName = "num_claimed")]
        public int NumClaimed { get; set; }

        [JsonProperty(PropertyName = "num_offered")]
        public int NumOffered { get; set; }
    }
}
