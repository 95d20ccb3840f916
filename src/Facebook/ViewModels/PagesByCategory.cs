/*
 * Groups pages by category into rows of three for display. Categories are upper-cased with the
 * current UI culture, so names that differ only in case merge, and groups keep the order in which
 * each category first appears. For example, seven pages in one category give rows of three, three
 * and one, and a null list gives no groups.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Facebook.Models;

#endregion

namespace Facebook.ViewModels
{
	/// <summary>
	///     Maintains a list of pages, grouped by category
	/// </summary>
	public class PagesByCategory : List<PageGroup>
	{
		public PagesByCategory(List<Page> pages)
		{
			if (pages == null)
			{
				Clear();
				return;
			}

			var pagesByCategory = new Dictionary<string, PageGroup>();
			var distinctCategories = pages.Select(i => i.Category.ToUpper(CultureInfo.CurrentUICulture)).Distinct().ToList();

			foreach (var category in distinctCategories)
			{
				var group = new PageGroup(category);
				Add(group);
				pagesByCategory[category] = group;
			}

			foreach (var category in distinctCategories)
			{
				var currCategory = category;
				var pagesInCategory = pages.Where(p => p.Category.ToUpper(CultureInfo.CurrentUICulture) == currCategory).ToList();

				for (var i = 0; i < pagesInCategory.Count; i += 3)
				{
					var row = new List<Page>();

					for (var j = i; j < Math.Min(i + 3, pagesInCategory.Count); j++)
					{
						row.Add(pagesInCategory[j]);
					}

					pagesByCategory[category].Add(row);
				}
			}
		}
	}
}
