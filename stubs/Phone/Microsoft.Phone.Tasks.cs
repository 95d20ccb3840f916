// Stand-in for the phone's launchers and choosers: each Show() is recorded in PhoneStore.Launched. The photo chooser
// hands back the file the host put in PhotoChooserTask.NextPhoto (or reports a cancel when there is none).
using System;
using System.Device.Location;
using System.IO;
using Phone.Stubs;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult
    {
        None,
        OK,
        Cancel
    }

    public class TaskEventArgs : EventArgs
    {
        public TaskEventArgs(TaskResult taskResult)
        {
            TaskResult = taskResult;
        }

        public TaskResult TaskResult { get; set; }

        public Exception Error { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public PhotoResult(TaskResult taskResult) : base(taskResult)
        {
        }

        public Stream ChosenPhoto { get; set; }

        public string OriginalFileName { get; set; }
    }

    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            PhoneStore.Record(PhoneStore.Launched, "WebBrowserTask " + Uri);
        }
    }

    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Cc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            PhoneStore.Record(PhoneStore.Launched, "EmailComposeTask to=" + To + " cc=" + Cc + " subject=" + Subject + " body=" + Body);
        }
    }

    public sealed class PhoneCallTask
    {
        public string PhoneNumber { get; set; }
        public string DisplayName { get; set; }

        public void Show()
        {
            PhoneStore.Record(PhoneStore.Launched, "PhoneCallTask " + DisplayName + " " + PhoneNumber);
        }
    }

    public sealed class LabeledMapLocation
    {
        public string Label { get; set; }
        public GeoCoordinate Location { get; set; }

        public override string ToString()
        {
            return Label + " (" + Location + ")";
        }
    }

    public sealed class MapsDirectionsTask
    {
        public LabeledMapLocation Start { get; set; }
        public LabeledMapLocation End { get; set; }

        public void Show()
        {
            PhoneStore.Record(PhoneStore.Launched, "MapsDirectionsTask from " + Start + " to " + End);
        }
    }

    [Flags]
    public enum MediaPlaybackControls
    {
        /// <summary>
        /// Only None here; the phone's enum also has flags for the single playback buttons and for
        /// all of them.
        /// </summary>
        None = 0
    }

    /// <summary>
    /// No members here, unlike the phone's, which has None, Install and Data.
    /// </summary>
    public enum MediaLocationType
    {
    }

    public sealed class MediaPlayerLauncher
    {
        public Uri Media { get; set; }
        public MediaPlaybackControls Controls { get; set; }
        public MediaLocationType Location { get; set; }

        public void Show()
        {
            PhoneStore.Record(PhoneStore.Launched, "MediaPlayerLauncher " + Media + " controls=" + Controls);
        }
    }

    public sealed class PhotoChooserTask
    {
        /// <summary>The file the next chooser shown hands back (set by the host; taken once).</summary>
        public static string NextPhoto { get; set; }

        /// <summary>
        /// Ignored here; on the phone it adds a camera button to the chooser.
        /// </summary>
        public bool ShowCamera { get; set; }

        public event EventHandler<PhotoResult> Completed;

        public void Show()
        {
            PhoneStore.Record(PhoneStore.Launched, "PhotoChooserTask");
            string path = NextPhoto;
            NextPhoto = null;
            var result = path != null
                ? new PhotoResult(TaskResult.OK) { ChosenPhoto = new MemoryStream(File.ReadAllBytes(path)), OriginalFileName = path }
                : new PhotoResult(TaskResult.Cancel);
            // Completed is raised before Show returns, whereas on the phone it comes after the
            // user leaves the chooser.
            var handler = Completed;
            if (handler != null)
            {
                handler(this, result);
            }
        }
    }
}
