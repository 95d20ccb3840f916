using System;
using System.Reflection;
using System.Threading.Tasks;
using Windows.ApplicationModel.Appointments;
using Windows.Foundation;
using Windows.Phone.PersonalInformation;
using Windows.Phone.SocialInformation;
using Windows.Phone.SocialInformation.OnlineMedia;
using Facebook.Services;

namespace Facebook.SocialIntergration.Helpers
{
    /// <summary>
    /// Tools for supporting the integration of Facebook into the operating system.
    /// </summary>
    public static class SocialIntegrationHelper
    {
        /// <summary>
        /// Clears all content from the operating system that was provided by the Facebook SDK.
        /// </summary>
        public static async Task ClearOSSocialIntegration()
        {
            try
            {
                //call the method using reflection, as it does not exist in WP8.1 - Note- this reduces the number of WP 8.1 api calls that the app does, however it 
                //might mean that the clean integration step does not work if it is ever changed or removed.
                Type socialManagerType = typeof(SocialManager);
                MethodInfo deleteAllAppUserDataMethod = socialManagerType.GetMethod("DeleteAllAppUserDataAsync");
                if (deleteAllAppUserDataMethod != null)
                {
                    Log.Write("using fast logout");
                    object result = deleteAllAppUserDataMethod.Invoke(null, null);

                    IAsyncAction deleteAllAppUserDataAction = result as IAsyncAction;
                    if (deleteAllAppUserDataAction != null)
                    {
                        await deleteAllAppUserDataAction.AsTask();
                    }
                }
                else
                {
                    Log.Write("using slow logout");
                    //grab the online media manager for the app.
                    //controls our personalization hub "My Friends Links" and "My Friends Shared" in photos
                    //controls our media RSS feed for "My Friends Shared" in music + video .
#pragma warning disable CS0618 // Type or member is obsolete
                    OnlineMediaManager onlineMediaManager = await OnlineMediaManager.RequestMediaManagerAsync();
#pragma warning restore CS0618 // Type or member is obsolete
                    await onlineMediaManager.DeprovisionAsync();

                    //controls events pages on live tiles and events system appointments
                    AppointmentStore appointmentStore = await AppointmentManager.RequestStoreAsync(AppointmentStoreAccessType.AppCalendarsReadWrite);
                    var appointmentCalendars =
                        await appointmentStore.FindAppointmentCalendarsAsync(FindAppointmentCalendarsOptions.IncludeHidden);
                    foreach (AppointmentCalendar appointmentCalendar in appointmentCalendars)
                    {
                        await appointmentCalendar.DeleteAsync();
                    }

                    //controls number of online contacts icon 
                    ContactBindingManager contactBindingManager = await ContactBindings.GetAppContactBindingManagerAsync();
                    await contactBindingManager.DeleteAllContactBindingsAsync();

                    //controls contact card fragments
                    ContactStore phoneContactStore = await ContactStore.CreateOrOpenAsync();
                    await phoneContactStore.DeleteAsync();

                    await SocialManager.DeprovisionAsync();
                }
            }
            catch (Exception e)
            {
                Log.Write("FACEBOOK failed to clean OS of the facebook social intergration features: " + e);
            }
        }

        /// <summary>
        /// Sets up the standard integration features of the operating system, in a way that does not redirect the user away from our app.
        /// </summary>
        public static async Task SetOSSocialIntergration()
        {
            try
            {
                //setup number of online contacts icon 
                await ContactStore.CreateOrOpenAsync();

                //setup the app level appt calendar for events + the app level contact store for the social contacts has been set up
                await SocialManager.ProvisionAsync();

                //setup personalization hub "My Friends Links" and "My Friends Shared" in photos, "My Friends Shared" in music + video
#pragma warning disable CS0618 // Type or member is obsolete
                OnlineMediaManager onlineMediaManager = await OnlineMediaManager.RequestMediaManagerAsync();
#pragma warning restore CS0618 // Type or member is obsolete
                await onlineMediaManager.ProvisionAsync();
            }
            catch (Exception e)
            {
                Log.Write("FACEBOOK : [INI] Native integration failed to start with exception - " + e);
            }
        }

    }
}
