/*
 * Wraps the platform MapsDirectionsTask so it can be launched through CustomLauncherBase. Start
 * and End read and write the wrapped task directly, and ShowInternal opens it.
 */
using Microsoft.Phone.Tasks;

namespace Facebook.Tasks
{
    public class CustomBingMapsDirectionsLauncherTask : CustomLauncherBase
    {
        private readonly MapsDirectionsTask launcher = new MapsDirectionsTask();

        public LabeledMapLocation End
        {
            get { return launcher.End; }
            set { launcher.End = value; }
        }

        public LabeledMapLocation Start
        {
            get { return launcher.Start; }
            set { launcher.Start = value; }
        }

        protected override void ShowInternal()
        {
            launcher.Show();
        }
    }
}
