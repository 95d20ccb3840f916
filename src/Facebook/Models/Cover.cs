/*
 * Holds a cover image record that Newtonsoft.Json fills from snake_case keys and that also
 * round-trips through a BinaryReader/BinaryWriter pair. Write emits five strings and Read consumes
 * them in the same order, so the two methods must change together. Equals and GetHashCode judge
 * identity by CoverId alone.
 */
using System;
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Cover : IBinarySerializable
    {
        [JsonProperty(PropertyName = "cover_id")]
        public string CoverId { get; set; }


        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }


        [JsonProperty(PropertyName = "offset_x")]
        public string OffSetX { get; set; }


        [JsonProperty(PropertyName = "offset_y")]
        public string OffSetY { get; set; }


        [JsonProperty(PropertyName = "source")]
        public string Source { get; set; }

		/// <summary>
		/// Returns null when Source is null or whitespace, or when TryCreate cannot parse it;
		/// relative strings are accepted as well as absolute ones.
		/// </summary>
		public Uri Uri {
			get {
				Uri uri = null;
				if (!String.IsNullOrWhiteSpace (Source)) {
					Uri.TryCreate (Source, UriKind.RelativeOrAbsolute, out uri);
				}
				return uri;
			}
		}

        public override bool Equals(object obj)
        {
            var model = obj as Cover;
            if (model == null)
            {
                return base.Equals(obj);
            }
            // Only CoverId is compared, so two covers with CoverId "a" but different Source values
            // are equal.
            return CoverId == model.CoverId;
        }

        public override int GetHashCode()
        {
            if (String.IsNullOrWhiteSpace(CoverId))
            {
                return 0;
            }
            return CoverId.GetHashCode();
        }

        public void Read(BinaryReader reader)
        {
            Id = reader.ReadString();
            CoverId = reader.ReadString();
            Source = reader.ReadString();
            OffSetX = reader.ReadString();
            OffSetY = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Id);
            writer.WriteSafeString(CoverId);
            writer.WriteSafeString(Source);
            writer.WriteSafeString(OffSetX);
            writer.WriteSafeString(OffSetY);
        }
    }
}
