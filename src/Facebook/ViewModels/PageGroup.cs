#region

using System.Collections.Generic;
using Facebook.Models;

#endregion

namespace Facebook.ViewModels
{
	/// <summary>
	///     Maintains a list of lists of pages, representing the rows of pages in each category.
	/// </summary>
	public class PageGroup : List<List<Page>>
	{
		public PageGroup(string category)
		{
			Key = category;
		}

		public bool HasItems
		{
			get { return Count > 0; }
		}

		public string Key { get; set; }
	}
}
