using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Api;
using Facebook.Data;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.Utils;
using Microsoft.Phone.Notification;
using Microsoft.Phone.Tasks;
using System.Windows;
using Facebook.Common;

namespace Facebook.ViewModels
{
	public class NotificationSettingsVm : LoadableViewModel
	{
		#region Member Variables
		AlertSetting existingSettings;

		PushNotificationStates oldPushNotificationState;

		//this member identifies the selected notification push options
		KeyValuePair<PushNotificationStates, string> selectedNotificationOption;
		#endregion


		#region Constructor

		public NotificationSettingsVm() : base()
		{
			this.existingSettings = AppAndUserSettings.UserSettings.AlertSettings;
			this.oldPushNotificationState = AppAndUserSettings.UserSettings.NotificationPushState;

			//get the new notification options.
			this.NotificationOptions = new Dictionary<PushNotificationStates, string> {
				{ PushNotificationStates.PushOptionNone, StringLibrary.LabelPushOptionNone }, 
				{ PushNotificationStates.PushOptionTileOnly, StringLibrary.LabelPushOptionTileOnly },
				{ PushNotificationStates.PushOptionAll, StringLibrary.LabelPushOptionAll },
			};
			this.SelectedNotificationOption = this.NotificationOptions.FirstOrDefault(option => option.Key == AppAndUserSettings.UserSettings.NotificationPushState);

			this.SetCurrentSettings(this.existingSettings);
		}
		#endregion


		#region Properties
		//this determines wheather the user has selected to recieve notifications at all
		public bool AreNotificationsEnabled
		{
			get
			{
				if (this.Settings == null)
					return false;

				return this.selectedNotificationOption.Key != PushNotificationStates.PushOptionNone &&
					(this.Settings.Wall || this.Settings.PhotoTag || this.Settings.Friend || this.Settings.FriendConfirmed || this.Settings.PhotoCommentTagged ||
					this.Settings.PhotoComment || this.Settings.FeedComment || this.Settings.PhotoReply || this.Settings.FeedCommentReply || this.Settings.Message);
			}
		}

		//determines wheather the user should be allowed to save their push notification options
		public bool CanSaveSettings
		{
			get
			{
				//we can allow the user to turn off notifications.
				if (this.SelectedNotificationOption.Key == PushNotificationStates.PushOptionNone)
					return true;

				//if the settings are null we cannot save settings.
				if (this.Settings == null)
					return false;

				return this.Settings.FeedComment || this.Settings.FeedCommentReply || this.Settings.Friend || 
					this.Settings.FriendConfirmed || this.Settings.Message || this.Settings.PhotoComment || 
					this.Settings.PhotoCommentTagged || this.Settings.PhotoReply || this.Settings.PhotoTag || this.Settings.Wall;
			}
		}


		public bool IsNotificationOptionsVisible { get; set; }

		public Dictionary<PushNotificationStates, string> NotificationOptions { get; private set; }

		public KeyValuePair<PushNotificationStates, string> SelectedNotificationOption
		{
			get { return this.selectedNotificationOption; }
			set
			{
				this.selectedNotificationOption = value;
				this.IsNotificationOptionsVisible = value.Key != PushNotificationStates.PushOptionNone;
				RaisePropertyChanged(() => SelectedNotificationOption);
				RaisePropertyChanged(() => IsNotificationOptionsVisible);
			}
		}

		public AlertSetting Settings { get; private set; }

		//this determines whether the user has changed anything in their settings, so we can disable the save button accordingly
		private bool NotificationSettingsChanged
		{
			get
			{
				if (this.Settings == null || this.existingSettings == null)
					return false;

				if (oldPushNotificationState != this.selectedNotificationOption.Key)
					return true;

				if (this.Settings.Wall != this.existingSettings.Wall)
					return true;

				if (this.Settings.PhotoTag != this.existingSettings.PhotoTag)
					return true;

				if (this.Settings.Friend != this.existingSettings.Friend)
					return true;

				if (this.Settings.FriendConfirmed != this.existingSettings.FriendConfirmed)
					return true;

				if (this.Settings.PhotoCommentTagged != this.existingSettings.PhotoCommentTagged)
					return true;

				if (this.Settings.PhotoComment != this.existingSettings.PhotoComment)
					return true;

				if (this.Settings.FeedComment != this.existingSettings.FeedComment)
					return true;

				if (this.Settings.PhotoReply != this.existingSettings.PhotoReply)
					return true;

				if (this.Settings.FeedCommentReply != this.existingSettings.FeedCommentReply)
					return true;

				if (this.Settings.Message != this.existingSettings.Message)
					return true;

				return false;
			}
		}
		#endregion


		#region Methods
		public void CommitChanges(bool userInitiated)
		{
			//first determine whether the settings have been changed in the first place, if they have not then we don't update or do anything
			if (NotificationSettingsChanged)
			{
				AppAndUserSettings.UserSettings.NotificationPushState = this.SelectedNotificationOption.Key;

				//if the user has selected to turn off push notifications we turn off settings before saving.
				if (this.SelectedNotificationOption.Key == PushNotificationStates.PushOptionNone)
					this.UpdateSettings(false);

				this.SaveSettings(userInitiated);
			}
			else
				this.NotifyLoadComplete(false);
		}


		/// <summary>
		/// Loads the current settings set in facebook for a user
		/// </summary>
		public override void Load(bool isRefresh)
		{
			if (this.IsLoading)	// safeguard
				return;

			if (this.existingSettings == null)
			{
				Status = StringLibrary.MessageLoading;
				IsLoading = true;
				FacebookData.Current.Get<AlertSettings>("user.getAlertSettings", (alertSettings, error) =>
				{
					IsLoading = false;
					if (error == null)
					{
						try
						{
							this.existingSettings = alertSettings.RealTimeApi;
							SetCurrentSettings(this.existingSettings);
						}
						catch (Exception ex)
						{
							Log.Write(ex.ToString());
							DataLoadFailed = true;
						}
					}
					else
					{
						Log.Write(error.ToString());
						DataLoadFailed = true;
					}
				});
			}
		}

		public override void UnwireEventHandlers()
		{
		}

		public void TurnOnAllNotifications()
		{
			this.Settings = new AlertSetting();

			this.UpdateSettings(true);
			this.SaveSettings(false);
		}

		#region Push Notification Delegates
		static Action OnChannelError = () =>
		{
			ExecuteOnUIThread(() =>
			{
				MessageBox.Show(StringLibrary.MessagePushChannelFailed);
			});
		};

		static Action OnSubscribeError = () =>
		{
			ExecuteOnUIThread(() =>
			{
				MessageBox.Show(StringLibrary.MessagePushSubscribeFailed);
			});
		};

		static Action OnUnsubscribeError = () =>
		{
			ExecuteOnUIThread(() =>
			{
				MessageBox.Show(StringLibrary.MessagePushUnsubscribeFailed);
			});
		};
		#endregion


		//this functionality changes the status of whether push notifications are on or off
		private void CommitChangesToPushNotifications(bool userInitiated)
		{
			//if notifications are opted for, then the user either wants to turn it on or has changed their settings
			if (this.AreNotificationsEnabled)
			{
				//the user has chosen to turn on notifications, we should report any errors encountered
				if (userInitiated)
					PushNotificationService.Instance.OpenPushChannel(AppAndUserSettings.AppSettings.CurrentUserId, AppAndUserSettings.UserSettings, OnChannelError, OnSubscribeError);

					//a user is updating their settings after the fact, we should do so silently
				else
					PushNotificationService.Instance.OpenPushChannel(AppAndUserSettings.AppSettings.CurrentUserId, AppAndUserSettings.UserSettings, null, null);
			}
			else
			{
				//the user wants to turn off notifications, we should report any errors encountered
				if (userInitiated)
					PushNotificationService.Instance.ClosePushChannel(LoggedInUserId, AppAndUserSettings.UserSettings, OnUnsubscribeError);

					//a user is updating their settings after the fact, we should do so silently
				else
					PushNotificationService.Instance.ClosePushChannel(LoggedInUserId, AppAndUserSettings.UserSettings, null);
			}
		}

		/// <summary>
		/// Composes a JSON string the Facebook API can save user settings with
		/// </summary>
		private string ComposeSettingsString()
		{
			return "{\"push\":{"
				+ "\"wall\":" + (Settings.Wall ? "1" : "0")
				+ ", \"photo_tag\":" + (Settings.PhotoTag ? "1" : "0")
				+ ", \"friend\":" + (Settings.Friend ? "1" : "0")
				+ ", \"friend_confirmed\":" + (Settings.FriendConfirmed ? "1" : "0")
				+ ", \"photo_comment_tagged\":" + (Settings.PhotoCommentTagged ? "1" : "0")
				+ ", \"photo_comment\":" + (Settings.PhotoComment ? "1" : "0")
				+ ", \"feed_comment\":" + (Settings.FeedComment ? "1" : "0")
				+ ", \"photo_reply\":" + (Settings.PhotoReply ? "1" : "0")
				+ ", \"feed_comment_reply\":" + (Settings.FeedCommentReply ? "1" : "0")
				+ ", \"msg\":" + (Settings.Message ? "1" : "0")
				+ "}}";
		}


		//this method saves the user settings on the remote facebook server
		private void SaveSettings(bool userInitiated)
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>
			{
				{ "settings", ComposeSettingsString() },
			};

			FacebookData.Current.Post<BooleanResponse>("user.updateAlertSettings", parameters,
				//just like the set current settings method, if we encounter an error our UI will be unupdated, but it will not be out of sync with what has been comitted
				//to the Facebook platform, so we will be left in a consistent state.
				(result, exception, errorHandled) =>
				{
					//"success"
					if (exception == null && result != null && result.Result)
					{
						//now we create or destroy push notification opening depending on the users choice.
						CommitChangesToPushNotifications(userInitiated);

						//we've updated the settings with the remote server
						SetExistingSettings(this.Settings);
						NotifyLoadComplete(true);
					}
					else
					{
						ExecuteOnUIThread(() =>
						{
							//restore last valid state
							AppAndUserSettings.UserSettings.NotificationPushState = this.oldPushNotificationState;
							MessageBox.Show(StringLibrary.ErrorMessageNotificationsNotPersisted);
						});

						Log.Write(exception == null ? "Unable to set notifications preferences." : exception.ToString());
					}
				});
		}


		//this method responds to receiving a response to the call to retrieve the user alert settings, whether that's data or an exception
		private void SetCurrentSettings(AlertSetting settings)
		{
			//in case the remote server returns no error but also gives us no settings, we will still show the UI, we simply don't have any settings to display
			if (settings != null)
			{
				this.Settings = new AlertSetting();
				this.Settings.Wall = settings.Wall;
				this.Settings.PhotoTag = settings.PhotoTag;
				this.Settings.Friend = settings.Friend;
				this.Settings.FriendConfirmed = settings.FriendConfirmed;
				this.Settings.PhotoCommentTagged = settings.PhotoCommentTagged;
				this.Settings.PhotoComment = settings.PhotoComment;
				this.Settings.FeedComment = settings.FeedComment;
				this.Settings.PhotoReply = settings.PhotoReply;
				this.Settings.FeedCommentReply = settings.FeedCommentReply;
				this.Settings.Message = settings.Message;
			}

			RaisePropertyChanged(() => Settings);
		}


		private void SetExistingSettings(AlertSetting setting)
		{
			this.existingSettings = new AlertSetting
			{
				Wall = setting.Wall,
				PhotoTag = setting.PhotoTag,
				Friend = setting.Friend,
				FriendConfirmed = setting.FriendConfirmed,
				PhotoCommentTagged = setting.PhotoCommentTagged,
				PhotoComment = setting.PhotoComment,
				FeedComment = setting.FeedComment,
				PhotoReply = setting.PhotoReply,
				FeedCommentReply = setting.FeedCommentReply,
				Message = setting.Message
			};

			this.oldPushNotificationState = AppAndUserSettings.UserSettings.NotificationPushState;
			AppAndUserSettings.UserSettings.AlertSettings = this.existingSettings;
		}


		/// <summary>
		/// Turns on or off all push notifications
		/// </summary>
		private void UpdateSettings(bool enabled)
		{
			if (this.Settings != null)
			{
				this.Settings.Wall = enabled;
				this.Settings.PhotoTag = enabled;
				this.Settings.Friend = enabled;
				this.Settings.FriendConfirmed = enabled;
				this.Settings.PhotoCommentTagged = enabled;
				this.Settings.PhotoComment = enabled;
				this.Settings.FeedComment = enabled;
				this.Settings.PhotoReply = enabled;
				this.Settings.FeedCommentReply = enabled;
				this.Settings.Message = enabled;
				this.RaisePropertyChanged(() => Settings);
			}
		}
		#endregion
	}
}
