namespace Facebook.Common.Services
{
    using Facebook.Services;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using Windows.Phone.PersonalInformation;
    using Windows.Phone.SocialInformation;
    using Windows.Phone.SocialInformation.OnlineMedia;
    using Windows.ApplicationModel.Appointments;

    /// <summary>
    /// Represents a class used to modify the native integration of facebook to the OS
    /// </summary>
    public static class SocialIntegrationHelper
    {
        /// <summary>
        /// This method is used to remove all social provider information from the OS
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2007:DoNotDirectlyAwaitATask")]
        public static async void ClearOSSocialIntegration()
        {
            try
            {
                // Clean the One Scocial logic -------------------------------------------------------  
                var deprovision = SocialManager.DeprovisionAsync().AsTask();

                var onlineMediaManager = await OnlineMediaManager.RequestMediaManagerAsync();
                var deprovisionManager = onlineMediaManager.DeprovisionAsync().AsTask();

                await Task.WhenAll(deprovision, deprovisionManager);


                // Clean the Calendar Appointments logic ----------------------------------------------
                var appStore = await AppointmentManager.RequestStoreAsync(AppointmentStoreAccessType.AppCalendarsReadWrite);

                var appCalendordars = await appStore.FindAppointmentCalendarsAsync(FindAppointmentCalendarsOptions.IncludeHidden);

                foreach (var appCalendar in appCalendordars)
                {
                    await appCalendar.DeleteAsync();
                }

                //Clear all social contact bindings from before (Events etc)
                var bindings = await ContactBindings.GetAppContactBindingManagerAsync();
                await bindings.DeleteAllContactBindingsAsync();

                //Get or cearte a new conact store
                var contactStore = await ContactStore.CreateOrOpenAsync();

                // Delete the whole contact store
                await contactStore.DeleteAsync();
            }
            catch (Exception ex)
            {
                Log.Write("FACEBOOK failed to clean OS of the facebook social intergration features: " + ex.Message);
            }
        }

        /// <summary>
        /// This asynchronous method is dedicated to modifying the intergration provided on the platorm
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2007:DoNotDirectlyAwaitATask")]
        public static async void SetOSSocialIntergration()
        {
            try
            {
                //Create the the social contact store on the device
                await ContactStore.CreateOrOpenAsync();

                //Provision us for social feeds
                await SocialManager.ProvisionAsync();

                //Create the the Picture (online media) on the device
                OnlineMediaManager onlineMediaManager = await OnlineMediaManager.RequestMediaManagerAsync();
                await onlineMediaManager.ProvisionAsync();
            }
            catch (Exception ex)
            {
                Log.Write("FACEBOOK : [INI] Native integration failed to start with exception - " + ex.Message);
            }
        }
    }
}
