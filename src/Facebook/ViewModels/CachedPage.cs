/*
 * Holds a page with its fan flag, fan friends and photos as one cache entry, and turns it to and
 * from a binary stream.
 */
using System.Collections.Generic;
using System.IO;
using Facebook.Extensions;
using Facebook.Models;

namespace Facebook.ViewModels
{
	public class CachedPage : IBinarySerializable
	{
		public bool CurrentUserIsFan { get; set; }

		public List<User> FanFriends { get; set; }

		public Page Page { get; set; }

		public List<Photo> Photos { get; set; }

		/// <summary>
		/// Fields must be read back in the same order Write puts them: page, fan flag, friends,
		/// photos.
		/// </summary>
		public void Read(BinaryReader reader)
		{
			Page = reader.ReadGeneric<Page>();
			CurrentUserIsFan = reader.ReadBoolean();
			FanFriends = reader.ReadList<User>();
			Photos = reader.ReadList<Photo>();
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write(Page);
			writer.Write(CurrentUserIsFan);
			writer.WriteList(FanFriends);
			writer.WriteList(Photos);
		}
	}
}
