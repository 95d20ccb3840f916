/*
 * Saves a list's scroll state: four edge values and the id of the first visible item. These are
 * written and read back in one fixed order.
 */
using System.IO;
using Facebook.Extensions;

namespace Facebook.Models
{
	public class ListStateData : IBinarySerializable
    {
        public double Top { get; set; }
        public double Left { get; set; }
        public double Bottom { get; set; }
        public double Right { get; set; }
        public string FirstVisibleItemId { get; set; }

        #region IBinarySerializable Members

        /// <summary>
        /// Four doubles, then a string; this order must mirror Write, or every field after a
        /// mismatch shifts.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            Top = reader.ReadDouble();
            Left = reader.ReadDouble();
            Bottom = reader.ReadDouble();
            Right = reader.ReadDouble();
            FirstVisibleItemId = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Top);
            writer.Write(Left);
            writer.Write(Bottom);
            writer.Write(Right);
            writer.WriteSafeString(FirstVisibleItemId);
        }

        #endregion
    }
}
