/*
 * Holds app-wide references in static properties so any code can reach the root frame, the header
 * service and a performance timer.
 */
using Facebook.Common.Instrumentation;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Controls;
using Facebook.ViewModels;


namespace Facebook.Common.UI
{
    /// <summary>
    /// Holds information on where in code different handles reside.
    /// </summary>
    public static class ServiceLocator
    {
        private static Common.Instrumentation.IPerformanceTimer performanceTimer { get; set; }

        public static Facebook.Common.UI.Controls.CustomApplicationFrame RootFrame { get; set; }
        public static HeaderService HeaderService { get; set; }

        public static Common.Instrumentation.IPerformanceTimer PerformanceTimer
        {
            get
            {
                // Fetched from ViewModelLocator.FriendsViewModel on first read and cached, then
                // fetched again only while the cached value is null.
                if (performanceTimer == null)
                {
                    performanceTimer = ViewModelLocator.FriendsViewModel.PerformanceTimer;
                }
                return performanceTimer;
            }
        }
    }
}
