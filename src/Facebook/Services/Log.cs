/*
 * Keeps an in-memory list of the last 100 timestamped log lines, forwards most messages to an
 * OnlineMediaManager logging method found by reflection, and builds text reports from those lines.
 * Fatal exceptions are saved to a file as a report that ends with the buffered lines, and the file
 * helpers swallow every exception so they never throw. Push notification failures are tracked in
 * application settings as an error flag plus a list of stack-trace hash codes, which
 * GenerateNotificationSubject folds into a subject of at most 40 characters. One lock object
 * guards the line buffer and the one-time media manager setup.
 */
namespace Facebook.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Extensions;
    using Windows.Phone.SocialInformation.OnlineMedia;
    using Windows.UI.Notifications;
    using CoreConstants = Common.Constants;

    public static class Log
    {
        /// <summary>
        /// Oldest entry first; Write trims it to 100 entries by removing index 0 after each add.
        /// </summary>
        private static readonly List<string> LogBuilder = new List<string>();
        /// <summary>
        /// Guards LogBuilder and the one-time initialization; C# locks are reentrant, so
        /// LogFatalException can call GetLogMessages while already holding it.
        /// </summary>
        private static readonly object Lock = new Object();

        private static OnlineMediaManager mediaManager;
        /// <summary>
        /// Stays null if the manager request or the reflection lookup fails, which turns off UIF
        /// forwarding in Write.
        /// </summary>
        private static MethodInfo logMethod;

        private static bool initialized = false;

        /// <summary>
        /// Log to UIF and Memory logger
        /// </summary>
        /// <param name="logMessage">The string to log.</param>
        public static void Write(string logMessage)
        {
            lock (Lock)
            {
                string text = DateTime.UtcNow.ToString("s") + ": " + logMessage;
                LogBuilder.Add(text);
                if (LogBuilder.Count > 100)
                {
                    LogBuilder.RemoveAt(0);
                }

                // initialize the mediamanager
                if (!initialized)
                {
                    // Set before the attempt so a failed initialization is not retried on later
                    // calls; the empty catch leaves mediaManager or logMethod null.
                    initialized = true;
                    try
                    {
                        // Blocks the calling thread until the asynchronous request completes.
                        mediaManager = OnlineMediaManager.RequestMediaManagerAsync().AsTask().Result;

                        Type t = mediaManager.GetType();
                        // Found by name at run time; Invoke later passes an int 0 and the message
                        // as its two arguments.
                        logMethod = t.GetMethod("LogMessage");
                    }
                    catch { }
                }
            }

            // make call outside of lock to avoid potential deadlock issue
            if (logMethod != null)
            {
                // Messages filtered out here are still kept in LogBuilder; only the forwarding is
                // skipped.
                if (ShouldLogInUIF(logMessage))
                {
                    object[] logMessageParams = new object[] { 0, logMessage };
                    logMethod.Invoke(mediaManager, logMessageParams);
                }
            }
        }

        public static void Write(string logMessage, params object[] args)
        {
            // string.Format throws FormatException when a placeholder refers to a missing
            // argument; unlike the file helpers, this is not caught.
            string formattedString = string.Format(logMessage, args);
            Write(formattedString);
        }

        public static void LogFatalException(string currentPage, Exception exp, string userId)
        {
            lock (Lock)
            {
                // Report building runs under the lock as well, so no line is added to the buffer
                // between building the report and saving it.
                SaveFile("/FatalErrorLog.txt", GenerateErrorReport(currentPage, exp, userId));
            }
        }

        public static string GenerateErrorReport(string currentPage, Exception exp, string userId)
        {
            var msg = new StringBuilder();
            msg.Append(CoreConstants.App.Version);
            msg.Append(": ");
            msg.AppendLine(exp.Message);
            msg.AppendLine();
            msg.Append("Type: ");
            msg.AppendLine(exp.GetType().ToString());
            msg.AppendLine();
            msg.Append("User ID: ");
            msg.AppendLine(userId);
            msg.AppendLine();
            msg.Append("Current URI: ");
            msg.AppendLine(currentPage);
            msg.AppendLine();
            msg.Append("Date & Time: ");
            // Uses local time, while buffered lines carry UTC timestamps in the sortable "s"
            // format.
            msg.AppendLine(DateTime.Now.ToString());
            msg.AppendLine();
            msg.AppendLine("Exception:");
            // Walks the chain from the outer exception inward, writing each message and, when
            // present, its stack trace.
            for (var inner = exp; inner != null; inner = inner.InnerException)
            {
                msg.AppendLine();
                msg.Append("    ");
                msg.AppendLine(inner.Message);
                if (!string.IsNullOrEmpty(inner.StackTrace))
                {
                    msg.Append("    hashcode: ");
                    // The hex hash code of the stack trace string gives a short tag for matching
                    // reports with identical call stacks.
                    msg.AppendLine(inner.StackTrace.GetHashCode().ToString("x"));
                    msg.AppendLine("    callstack:");
                    msg.AppendLine(inner.StackTrace);
                }
            }

            msg.Append(GetLogMessages());

            msg.AppendLine(".................");

            return msg.ToString();
        }

        public static string GetLogMessages()
        {
            lock (Lock)
            {
                var msg = new StringBuilder();
                msg.AppendLine();
                msg.AppendLine();
                msg.AppendLine("Last 100 log messages (most recent first):");

                msg.AppendLine();
                // Copies the buffer before reversing so LogBuilder itself keeps oldest-first
                // order.
                List<string> reversedLogLines = LogBuilder.ToList();
                reversedLogLines.Reverse();
                foreach (var message in reversedLogLines)
                {
                    msg.AppendLine(message);
                }
                msg.AppendLine();

                return msg.ToString();
            }
        }

        public static string GetFatalExceptions()
        {
            // Returns an empty string when the file is missing or unreadable, because LoadFile
            // swallows the error.
            return LoadFile("/FatalErrorLog.txt");
        }

        public static void ClearFatalExceptions()
        {
            DeleteFile("/FatalErrorLog.txt");
        }

        public static void SaveFile(string filePath, string fileContent)
        {
            try
            {
                filePath.SaveFile(fileContent);
            }
            catch
            {
                // purposely doing nothing here, must not throw exception
            }
        }

        public static string LoadFile(string filePath)
        {
            try
            {
                return filePath.LoadFile();
            }
            catch
            {
                // Any failure reads as empty content, so callers cannot tell an absent file from
                // an empty one.
                return string.Empty;
            }
        }

        public static void DeleteFile(string path)
        {
            try
            {
                path.DeleteFile();
            }
            catch
            {
                // purposely doing nothing here, must not throw exception
            }
        }

        /// <summary>
        /// Log a message immediately.
        /// </summary>
        public static void LogImmediateMessage(string message)
        {
            Write(message);
        }



        /// <summary>
        /// Purges Isolated Storage in given folder (Deletes file if Date is outside of 48h accuracy)
        /// </summary>
        public static void PurgeOldFiles(string folderNameToPurge)
        {
            // Builds the name yyyyMMdd.txt for the UTC date two days ago; in that fixed-width
            // format string order matches date order, so the predicate marks files from earlier
            // days and keeps that day and later ones.
            string fileNameToKeep = string.Format("{0}.txt", DateTime.UtcNow.AddDays(-2).ToString("yyyyMMdd"));
            Func<string, bool> shouldDeleteFile = fileName => fileName.CompareTo(fileNameToKeep) < 0;
            IsoStorageFileExtensions.PurgeDirectory(folderNameToPurge, shouldDeleteFile);
        }

        /// <summary>
        /// Return latest notification log messages.
        /// </summary>
        public static string GetNotificationMessages()
        {
            // Returns an empty string when nothing is loaded; the 50 also appears in the header
            // text.
            var logMessages = IsoStorageFileExtensions.LoadLatestFileContents("PushLogs\\", 50);
            if (logMessages == null || logMessages.Count == 0)
            {
                return string.Empty;
            }

            lock (Lock)
            {
                var msg = new StringBuilder();
                msg.AppendLine();
                msg.AppendLine();
                msg.AppendLine(
                    "Last " + 50.ToString() + " log messages (most recent first):");

                msg.AppendLine();
                var lines = logMessages;

                // Reversed so the newest entries print first, matching the header.
                lines = lines.Reverse().ToList();
                foreach (var message in lines)
                {
                    msg.AppendLine(message);
                }

                msg.AppendLine();

                return msg.ToString();
            }
        }

        /// <summary>
        /// Log push notification exception.
        /// </summary>
        public static void LogPushNotificationException(Exception exception, bool signalError = true)
        {
            var hashCode = string.Empty;
            // Starts with the exception's ToString output followed by its Message.
            var builder = new StringBuilder(exception + " " + exception.Message);
            if (!string.IsNullOrEmpty(exception.StackTrace))
            {
                // hashCode stays empty when there is no stack trace, and that empty code is still
                // passed to SignalPushNotificationError.
                hashCode = exception.StackTrace.GetHashCode().ToString("x");
                builder.Append("    hashcode: ");
                builder.AppendLine(hashCode);
                // The full call stack is added only when signalError is true; the hash is added
                // either way.
                if (signalError)
                {
                    builder.AppendLine("    callstack:");
                    builder.AppendLine(exception.StackTrace);
                }
            }

            if (signalError)
            {
                SignalPushNotificationError(hashCode);
            }

            if (exception.InnerException != null)
            {
                // Only the first inner exception's message is added, not its stack trace or any
                // deeper inner exceptions.
                builder.AppendLine(exception.InnerException.Message);
            }

            // Log to UIF and memory.
            LogImmediateMessage(builder.ToString());
        }

        public static void SignalPushNotificationError(string hashCode)
        {
            // Raises the flag first; HasPushNotificationError reads it and
            // ClearPushNotificationError resets it.
            IsoStorageFileExtensions.SetApplicationSettingsValue("PushNotificationError", true);
            string stackCodes;
            if (IsoStorageFileExtensions.TryGetApplicationSettingsValue("PushNotificationStackCodes", out stackCodes))
            {
                // Codes are appended only while the stored list is under 40 characters, so it can
                // overshoot once: a 36-character list plus a space and an 8-digit code reaches 45,
                // and later codes are dropped.
                if (stackCodes.Length < 40)
                {
                    stackCodes = stackCodes + " " + hashCode;
                }

                IsoStorageFileExtensions.SetApplicationSettingsValue("PushNotificationStackCodes", stackCodes);
            }
            else
            {
                // The first code is stored without a leading space.
                IsoStorageFileExtensions.SetApplicationSettingsValue("PushNotificationStackCodes", hashCode);
            }
        }

        public static bool HasPushNotificationError()
        {
            bool value;
            if (IsoStorageFileExtensions.TryGetApplicationSettingsValue("PushNotificationError", out value))
            {
                // An absent setting counts as no error.
                return value;
            }

            return false;
        }

        public static void ClearPushNotificationError()
        {
            IsoStorageFileExtensions.SetApplicationSettingsValue("PushNotificationError", false);
            // Resets the codes to an empty string rather than removing the setting.
            IsoStorageFileExtensions.SetApplicationSettingsValue("PushNotificationStackCodes", string.Empty);
        }

        public static string GenerateNotificationSubject()
        {
            var subject = CoreConstants.App.VersionFormatted + " NR.";
            string stackCodes;
            if (IsoStorageFileExtensions.TryGetApplicationSettingsValue("PushNotificationStackCodes", out stackCodes))
            {
                subject = subject + " " + stackCodes;
            }

            // Caps the subject at 40 characters; stack codes past that point are cut off.
            if (subject.Length <= 40)
            {
                return subject;
            }

            return subject.Substring(0, 40);
        }

        private static bool ShouldLogInUIF(string log)
        {
            // Plain Contains, so these markers match case-sensitively anywhere in the message.
            return !log.Contains("CACHE HIT:") &&
                   !log.Contains("CACHE MISS:") &&
                   !log.Contains("Isolated storage file") &&
                   !log.Contains("PAST:");
        }
    }
}
