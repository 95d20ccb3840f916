/*
 * Loads the user's friends through FriendsService, keeps those that have a sortable next birthday,
 * and exposes them both as a flat list and grouped by month through UsersByMonth. Setting
 * Birthdays updates Status and raises change notifications for both Birthdays and
 * GroupedBirthdays. Load does nothing while a load is running, or when data exists and no refresh
 * is asked for. A refresh invalidates the friends cache first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Tasks;
using Facebook.Models;
using Facebook.Localization;
using Facebook.Data;
using Facebook.Api;
using System.Windows;
using Facebook.Services;
using System.Threading;
using Facebook.Common;

namespace Facebook.ViewModels
{
	public class BirthdayListVm : LoadableViewModel
	{
		#region Member Variables
		List<User> birthdays;
		Visibility panelVisibility;
		#endregion


		#region Properties
		bool isFullRefresh;
		public bool IsFullRefresh
		{
			get { return this.isFullRefresh; }
			set
			{
				this.isFullRefresh = value;
				RaisePropertyChanged(() => this.IsFullRefresh);
			}
		}

		public List<User> Birthdays
		{
			get { return this.birthdays; }
			set
			{
				// Assigning the same list instance raises no notifications, which is why Load
				// assigns a fresh list.
				if (value == this.birthdays)
					return;

				this.birthdays = value;

				if (this.birthdays != null)
				{
					// We set the Status based off of whether or not there are birthdays because
					// sometimes there are no birthdays, but no errors
					this.Status = (this.birthdays.Count > 0) ? string.Empty : StringLibrary.MessageNoFriends;
				}
				
				RaisePropertyChanged(() => Birthdays);
				// GroupedBirthdays has no backing field, so raising it here makes bindings re-read
				// it and rebuild the grouping.
				RaisePropertyChanged(() => GroupedBirthdays);
			}
		}

		public IEnumerable<UsersInGroup> GroupedBirthdays
		{
			get
			{
				if (this.birthdays == null)
					return null;

				return new UsersByMonth(this.birthdays);
			}
		}

		public Visibility PanelVisibility
		{
			get { return panelVisibility; }
			set
			{
				panelVisibility = value;
				RaisePropertyChanged(() => PanelVisibility);
			}
		}
		#endregion

		#region Methods

		public override void Load(bool isRefresh)
		{
			if (IsLoading)	// single-load safeguard
				return;

			// Without a refresh, an existing list is kept even if it is empty.
			if (!isRefresh && this.birthdays != null)
				return;

			// The empty list has zero entries, so the setter shows the no-friends message until
			// the callback replaces the list.
			this.Birthdays = new List<User>();
			this.IsLoading = true;
			this.IsFullRefresh = true;

			if (isRefresh)
				FriendsService.Current.InvalidateCache(false);

			FriendsService.Current.Load(() => {
				this.IsLoading = false;
				this.IsFullRefresh = false;

				if (FriendsService.Current.Friends.Any())
				{
					try
					{
						// Friends whose sort value is DateTime.MinValue are left out.
						this.Birthdays = FriendsService.Current.Friends.Where(f => f.NextBirthdayFromMonthStartDateTimeSort != DateTime.MinValue).ToList();
					}
					catch (Exception ex)
					{
						Log.Write(ex.ToString());
						this.DataLoadFailed = true;
					}
				}
				else
					this.Status = FriendsService.Current.FriendsStatus;
			});
		}

		public override void UnwireEventHandlers()
		{
		}
		#endregion
	}

	#region Class UsersByMonth
	public class UsersByMonth : List<UsersInGroup>
	{
		public UsersByMonth(IEnumerable<User> users)
		{
			var u = from usr in users
					orderby usr.NextBirthdayFromMonthStartDateTimeSort
					select usr;

			var groups = new Dictionary<string, UsersInGroup>();
			// Groups start at the current month, so in October the first group is October and the
			// last is September.
			for (var i = 0; i < 12; i++)
			{
                string monthName;

                if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "de")
                {
                    monthName = DateTime.Today.AddMonths(i).ToString("MMMM");
                }
                else
                {
                    monthName = DateTime.Today.AddMonths(i).ToString("MMMM").ToLower();
                }

				var group = new UsersInGroup(ConvertToSentenceCase(monthName));
				Add(group);

				// Each user's sentence-cased BirthdayMonthKey must equal one of these keys, or the
				// indexer below throws.
				groups[ConvertToSentenceCase(monthName)] = group;
			}

			// Users arrive already sorted, so each month group keeps that order.
			foreach (User a in u)
			{
				groups[ConvertToSentenceCase(a.BirthdayMonthKey)].Add(a);
			}
		}

		string ConvertToSentenceCase(string source)
		{
			// An empty string is returned unchanged rather than indexing source[0].
			if (source.Length > 0)
			{
				string firstLetter = source[0].ToString().ToUpper();
				firstLetter = firstLetter + source.Substring(1);
				return firstLetter;
			}
			else
			{
				return source;
			}
		}
	}
	#endregion
}
