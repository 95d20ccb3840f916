/*
 * Event data for the photo chooser's Completed event. ChosenPhoto may be a JPEG re-encoding of a
 * chosen GIF.
 */
using System;
using System.IO;
using Microsoft.Phone.Tasks;
using TaskResult = Microsoft.Phone.Tasks.TaskResult;

namespace Facebook.Tasks
{
    public class CustomPhotoResult : EventArgs
    {
        public Stream ChosenPhoto { get; set; }
        public string OriginalFileName { get; set; }

        public TaskResult TaskResult { get; set; }
        public Exception Error { get; set; }
    }
}
