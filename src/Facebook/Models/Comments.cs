/*
 * Holds a page of comments with its count and post/remove permissions. Two pages are compared by
 * comment Ids when both have loaded lists, or by Count alone otherwise. The binary Read and Write
 * share one field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Extensions;
using Newtonsoft.Json;
using System.IO;

namespace Facebook.Models
{
    [JsonObject]
	public class Comments : IBinarySerializable
	{
        #region Public Properties

	    [JsonProperty(PropertyName="can_post")]
        public bool CanPost { get; set; }

        [JsonProperty(PropertyName = "can_remove")]
        public bool CanRemove { get; set; }

	    [JsonProperty(PropertyName = "count")]
        public int Count { get; set; }

        [JsonProperty(PropertyName = "data")]
        public List<Comment> Data { get; set; }

        public bool IsCommentListInitialized { get; set; }

        #endregion
        
        #region Public Methods and Operators

        /// <summary>
        /// Order and duplicates are ignored here: old Ids {a,b} match new Ids {b,a}, while new Ids
        /// {a,c} fail because c is absent from the old list.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var newComments = obj as Comments;
            if (newComments == null)
                return false;

			// Ids are compared only when both sides have loaded lists; otherwise a matching Count
			// is enough, e.g. two unloaded pages with Count 3 are equal whatever their Data holds.
			if (newComments.IsCommentListInitialized && IsCommentListInitialized)
            {
				var newObjComList = newComments.Data;

				// Collects the new comments whose Id does not appear among the current Data Ids.
				var objCollection = newObjComList.Select(newObj => new { newObj, oldComments = Data.Select(oldObj => oldObj.Id) }).Where(a => !a.oldComments.Contains(a.newObj.Id)).Select(a => a.newObj);

				// Unequal if the new page adds any Id or drops any current Id.
				if (objCollection.Count() > 0 || Data.Any(oldObj => !newObjComList.Select(newObj => newObj.Id).Contains(oldObj.Id)))
                {
                    return false;
                }
			}
            else if (newComments.Count != Count)
            {
                return false;
            }
            
            return true;
        }

        public override int GetHashCode()
        {
            return 0;
        }
        #endregion

        #region IBinarySerializable Members

	    public void Read(BinaryReader reader)
	    {
            // Field order here must mirror Write exactly, or every later field is misread.
            Data = reader.ReadList<Comment>();
            Count = reader.ReadInt32();
            CanPost = reader.ReadBoolean();
            CanRemove = reader.ReadBoolean();
            IsCommentListInitialized = reader.ReadBoolean();
	    }

	    public void Write(BinaryWriter writer)
	    {
            writer.WriteList(Data);
            writer.Write(Count);
            writer.Write(CanPost);
            writer.Write(CanRemove);
            writer.Write(IsCommentListInitialized);
	    }

	    #endregion
}
}
