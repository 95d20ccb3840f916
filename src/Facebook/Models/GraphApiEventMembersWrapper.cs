/*
 * Holds one page of event members from the JSON data array, plus that page's paging cursors.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Facebook.Models
{
	[JsonObject]
	public class GraphApiEventMembersWrapper
	{
		[JsonProperty("data")]
		public List<GraphApiEventMember> Members { get; set; }

		[JsonProperty("paging")]
		public GraphApiEventPaging Paging { get; set; }
	}
}
