/*
 * Text shown for a check-in promotion: title, description, fine print and redemption instructions,
 * read from the display_data object in the JSON.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class CheckinPromotionDisplayData
    {
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "fine_print")]
        public string FinePrint { get; set; }

        [JsonProperty(PropertyName = "redemption_instructions")]
        public string RedemptionInstructions { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
    }
}
