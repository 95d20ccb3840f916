#region

using System;
using System.Windows;
using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Controls;
using Facebook.Common.UI.Services;
using Facebook.Services;
using Facebook.Utils;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using Windows.ApplicationModel.Activation;

#endregion

namespace Facebook
{
    /// <summary>
    /// The application: builds the root frame with the URI mapper and the lifetime services, and starts the
    /// services when the phone launches or activates it.
    /// </summary>
    public class App : Application
    {
        private const long LowMemoryDeviceLimit = 256L * 1024 * 1024;

        public App()
        {
            InitializeComponent();

            ApplicationLifetimeObjects.Add(new PhoneApplicationService());

            // The header service is the API call tracker AuthenticationService takes when it is first used.
            var headerService = new HeaderService();
            ServiceLocator.HeaderService = headerService;
            ApplicationLifetimeObjects.Add(headerService);

            RootFrame = new CustomApplicationFrame
            {
                Template = Resources["RootFrameTemplate"] as System.Windows.Controls.ControlTemplate,
                UriMapper = new FacebookUriMapper()
            };
            RootFrame.NavigationFailed += OnNavigationFailed;
            ServiceLocator.RootFrame = RootFrame;
            RootVisual = RootFrame;
            headerService.SetRootFrame(RootFrame);

            PhoneApplicationService.Current.Launching += (s, e) => StartServices();
            PhoneApplicationService.Current.Activated += (s, e) => StartServices();
            PhoneApplicationService.Current.Deactivated += (s, e) => AuthenticationService.Instance.Save();
            PhoneApplicationService.Current.Closing += (s, e) => AuthenticationService.Instance.Save();
            PhoneApplicationService.Current.ContractActivated += OnContractActivated;
        }

        public static CustomApplicationFrame RootFrame { get; private set; }

        private void InitializeComponent()
        {
            LoadComponent(this, new Uri("/Facebook;component/App.xaml", UriKind.Relative));
        }

        private static void StartServices()
        {
            AppAndUserSettings.Load();
            SystemHelper.Is256MbDevice = (long)DeviceExtendedProperties.GetValue("DeviceTotalMemory") <= LowMemoryDeviceLimit;

            var navService = FbNavService.Current;
            AuthenticationService.Instance.StartService();
            LocationService.Current.StartService();
        }

        /// <summary>
        /// A share-target or appointment activation is handed to the URI mapper, which routes the start page to the
        /// new post or the event or profile it names.
        /// </summary>
        private static void OnContractActivated(object sender, IActivatedEventArgs e)
        {
            var mapper = (FacebookUriMapper)RootFrame.UriMapper;
            mapper.ShareTargetActivatedEventArgs = e as ShareTargetActivatedEventArgs;
            mapper.AppointmentsProviderShowAppointmentDetailsActivatedEventArgs = e as AppointmentsProviderShowAppointmentDetailsActivatedEventArgs;
        }

        private static void OnNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            Log.Write("Navigation failed: " + e.Uri + " " + e.Exception);
        }
    }
}
