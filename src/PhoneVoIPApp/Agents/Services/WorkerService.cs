/*
 * Syncs calendars, birthdays and phone contacts in the background, with one run at a time. Run
 * takes a shared lock, calls AutoSync, and logs any exception instead of rethrowing it. AutoSync
 * reports status and progress between steps, then records completion and saves settings.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Facebook.Models;
using Facebook.Services;
using PhoneVoIPApp.Agents.Sync;
using Windows.Foundation;
using Windows.UI.Notifications;
using Facebook.ViewModels;
using Facebook.Localization;
using Microsoft.Phone.Tasks;

namespace PhoneVoIPApp.Agents.Services
{
  public class WorkerService
  {
	  /// <summary>
	  /// Static, so every instance shares it; a count of 1 makes a second Run wait until the first
	  /// releases.
	  /// </summary>
	  private static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1,1);
    public async Task Run(CancellationToken token)
    {
	    try
	    {
		    // Waits without the token, which only reaches the sync steps.
		    await semaphoreSlim.WaitAsync();
		    await AutoSync(token);
	    }
	    catch (Exception ex)
	    {
		    Log.Write("FACEBOOK : [WORKER] Worker failed to complete when syncing");
		    // Exceptions from the sync steps stop here and are not passed to the caller.
		    Log.Write("FACEBOOK : [WORKER] Worker failed to complete with the execption " + ex.Message + " - type - " + ex.GetType());
	    }
	    finally
	    {
		    semaphoreSlim.Release();
	    }
	    Log.Write("FACEBOOK : [WORKER] Worker finished");
    }

    private async Task AutoSync(CancellationToken token)
    {
		// When integration is off, nothing is synced, updated or saved.
		if (PeopleHubSettingsVm.IntergrationEnabled)
	    {
			    await
						    PeopleHubSettingsVm.UpdateStatus(StringLibrary
							    .SyncCalendars);
					    await Sync.Calendars.Sync(token);
					    await
						    PeopleHubSettingsVm.UpdateProgress(5);
					    await
						    PeopleHubSettingsVm.UpdateStatus(StringLibrary
							    .SyncFriends);
					    await Sync.Birthdays.Sync(token);
					    await
						    PeopleHubSettingsVm.UpdateStatus(StringLibrary
							    .SyncFriends);
					    await
						    PeopleHubSettingsVm.UpdateProgress(15);

					    // Progress stays at 15 while contacts sync.
					    await Sync.PhoneContacts.Sync(token);

					    await
						    PeopleHubSettingsVm.UpdateStatus(StringLibrary
							    .SyncComplete);
					    await
						    PeopleHubSettingsVm.UpdateProgress(100);
					    // Reached only if every step finished; a failure skips these flags and the
					    // save.
					    AppAndUserSettings.UserSettings.FirstIntegrateSyncCompleted = true;
					    AppAndUserSettings.UserSettings.LastSyncDateTime = DateTime.Now;
					    PeopleHubSettingsVm.Current.UpdateUI();
			   Facebook.Services.AppAndUserSettings.Save();
	    }
    }
  }

  
}
