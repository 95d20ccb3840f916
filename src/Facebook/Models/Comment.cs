using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Utils;
using Newtonsoft.Json;

namespace Facebook.Models
{
	[JsonObject]
	public class Comment : IBinarySerializable
	{
		/// <summary>
		///     Returns whether the current user can like this comment
		/// </summary>
		[JsonProperty(PropertyName = "can_like")]
		public bool CanLike { get; set; }

		/// <summary>
		///     Post id of the comment.
		/// </summary>
		[JsonProperty("post_fbid")]
		public string CommentId { get; set; }

		public DateTime CreatedDateTime
		{
			get
			{
				if(!String.IsNullOrEmpty(CreatedTime))
					return DateHelper.ConvertToDate(CreatedTime);
				return DateTime.MinValue;
			}
			set
			{
				CreatedTime = value == DateTime.MinValue ? String.Empty : DateHelper.ConvertToUnixTime(value);
			}
		}

		/// <summary>
		///     Time at which the post was made.
		/// </summary>
		[JsonProperty(PropertyName = "created_time")]
		public string CreatedTime { get; set; }

		public FeedType FeedType { get; set; }


		/// <summary>
		///     The user id the of wall on which the post was made.
		/// </summary>
		public string FeedUserId { get; set; }

		/// <summary>
		///     facebook user id of the comment submitter
		/// </summary>
		[JsonProperty(PropertyName = "fromid")]
		public string Fql_FromId
		{
			get
			{
				return From.Id;
			}
			set
			{
				From = new Item{Id = value};
			}
		}

		/// <summary>
		///     Text of the comment
		/// </summary>
		[JsonProperty(PropertyName = "text")]
		public string Fql_Text
		{
			get
			{
				return Message;
			}
			set
			{
				Message = value;
			}
		}

		/// <summary>
		///     timestamp for when the comment was made
		/// </summary>
		[JsonProperty(PropertyName = "time")]
		public string Fql_Time
		{
			get
			{
				return CreatedTime;
			}
			set
			{
				CreatedTime = DateHelper.ConvertToDate(value).ToString("O");
			}
		}

		/// <summary>
		/// The facebook user, who wrote the comment.
		/// </summary>
		[JsonProperty(PropertyName = "from")]
		public Item From { get; set; }

		/// <summary>
		/// The Facebook ID of the comment.
		/// </summary>
		[JsonProperty(PropertyName = "id")]
		public string Id { get; set; }

		/// <summary>
		///     The number of comment likes, or zero if the comment has no likes.
		/// </summary>
		[JsonProperty("likes")]
		public int LikeCount { get; set; }

		/// <summary>
		///     List of comment likes.
		/// </summary>
		public List<Like> Likes { get; set; }

		public string Link { get; set; }

		/// <summary>
		///     The comment text. Links to profiles or other Facebook objects may be embedded within the message, with the following syntax: @[id].
		/// </summary>
		[JsonProperty(PropertyName = "message")]
		public string Message { get; set; }

		/// <summary>
		///     If this comment is a reply to previous comment, this field contains the id of that comment.
		/// </summary>
		[JsonProperty(PropertyName = "object_id")]
		public string ObjectId { get; set; }

		/// <summary>
		///     id of the user who created the post which has this comment as reply.
		/// </summary>
		public string PostOwnerId { get; set; }

		public string RelativeCreatedTime
		{
			get { return CreatedTime.RelativeDateTime(); }
		}

		/// <summary>
		///     The tags in the message of this comment.
		/// </summary>
		[JsonProperty("text_tags")]
		public List<Tag> Tags { get; set; }

		/// <summary>
		///     Returns whether the current user likes this comment
		/// </summary>
		[JsonProperty(PropertyName = "user_likes")]
		public bool UserLikes { get; set; }

		public Uri UserThumbnailUri { get; set; }

		#region IBinarySerializable Members

		public void Read(BinaryReader reader)
		{
			CreatedTime = reader.ReadString();
			From = reader.ReadGeneric<Item>();
			Id = reader.ReadString();
			Message = reader.ReadString();
			ObjectId = reader.ReadString();
			UserThumbnailUri = reader.ReadUri();
			CommentId = reader.ReadString();
			Likes = reader.ReadList<Like>();
			LikeCount = reader.ReadInt32();
			PostOwnerId = reader.ReadString();
			Tags = reader.ReadList<Tag>();
			Link = reader.ReadString();
		}

		public void Write(BinaryWriter writer)
		{
			writer.WriteSafeString(CreatedTime);
			writer.Write(From);
			writer.WriteSafeString(Id);
			writer.WriteSafeString(Message);
			writer.WriteSafeString(ObjectId);
			writer.Write(UserThumbnailUri);
			writer.WriteSafeString(CommentId);
			writer.WriteList(Likes);
			writer.Write(LikeCount);
			writer.WriteSafeString(PostOwnerId);
			writer.WriteList(Tags);
			writer.WriteSafeString(Link);
		}

		#endregion
	}
}
