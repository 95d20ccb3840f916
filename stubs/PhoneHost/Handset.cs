// Stand-in for the phone itself: it starts the API stand-in on a free loopback port, points the app at it,
// starts the App as the phone does (launch, then the start page or a deep link) and does what a user and the
// phone would do next: open a URI, press back, tap a view-model member or menu item, run background code.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.Generic;
using ApiStandIn;
using Microsoft.Phone.Scheduler;
using Phone.Stubs;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.Appointments;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel.DataTransfer.ShareTarget;
using Windows.ApplicationModel.Background;
using Windows.Phone.PersonalInformation;
using Windows.Phone.SocialInformation;
using Windows.Storage;
using Facebook;
using Facebook.Common.UI.Services;
using Facebook.Services;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public sealed class Handset : IDisposable
    {
        /// <summary>The start page the app's manifest names; the phone opens it on a plain launch.</summary>
        public const string StartPage = "/Views/Home.xaml";

        public ApiServer Server { get; private set; }

        public static Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        public static Handset Start(string seedPath = null, string launchUri = StartPage)
        {
            var phone = new Handset { Server = ApiServer.Start(seedPath) };
            Network.Server = phone.Server.BaseUrl;
            Dispatcher.Invoke(() =>
            {
                var app = new App();
                foreach (var service in app.ApplicationLifetimeObjects.OfType<IApplicationService>())
                {
                    service.StartService(new ApplicationServiceContext());
                }
                PhoneApplicationService.Current.RaiseLaunching();
            });
            phone.Open(launchUri);
            return phone;
        }

        public Facebook.Common.UI.Controls.CustomApplicationFrame Frame
        {
            get { return App.RootFrame; }
        }

        public object Page
        {
            get { return Frame.Content; }
        }

        public object ViewModel
        {
            get { var page = Page as FrameworkElement; return page == null ? null : page.DataContext; }
        }

        /// <summary>
        /// Opens a page URI, or a launch URI of another scheme (fb:, a share or toast link) as the phone hands it on.
        /// Gives why the navigation failed (a page the app doesn't have), or null.
        /// </summary>
        public string Open(string uri)
        {
            string failure = null;
            System.Windows.Navigation.NavigationFailedEventHandler onFailed = (sender, e) => failure = e.Exception.Message;
            Frame.NavigationFailed += onFailed;
            Dispatcher.Invoke(() => Frame.Navigate(LaunchUri(uri)));
            Settle();
            Frame.NavigationFailed -= onFailed;
            return failure;
        }

        /// <summary>The URI the phone hands to the app's frame: a page URI as it is, another scheme's link as a protocol launch.</summary>
        public static Uri LaunchUri(string uri)
        {
            return new Uri(uri.StartsWith("/") ? uri : "/Protocol?encodedLaunchUri=" + Uri.EscapeDataString(uri), UriKind.Relative);
        }

        /// <summary>The app is picked as a share target: text, a web link or files (paths on this machine).</summary>
        public string Share(params string[] items)
        {
            var data = new DataPackage();
            var files = items.Where(System.IO.File.Exists).Select(path => (IStorageItem)StorageFile.GetFileFromPathAsync(System.IO.Path.GetFullPath(path)).AsTask().Result).ToList();
            if (files.Count > 0)
            {
                data.SetStorageItems(files);
            }
            var text = string.Join(" ", items.Where(item => !System.IO.File.Exists(item)));
            if (text.Length > 0)
            {
                data.SetData(Uri.IsWellFormedUriString(text, UriKind.Absolute) ? StandardDataFormats.WebLink : StandardDataFormats.Text, text);
            }
            return Activate(new ShareTargetActivatedEventArgs(new ShareOperation(data.GetView())));
        }

        /// <summary>The calendar asks the app to show an appointment it provided (its roaming id, e.g. event:410001).</summary>
        public string ShowAppointment(string roamingId)
        {
            return Activate(new AppointmentsProviderShowAppointmentDetailsActivatedEventArgs(roamingId, null));
        }

        private string Activate(IActivatedEventArgs args)
        {
            Dispatcher.Invoke(() => PhoneApplicationService.Current.RaiseContractActivated(args));
            return Open(StartPage);
        }

        /// <summary>The hardware back key.</summary>
        public void Back()
        {
            Dispatcher.Invoke(() => Frame.BackKey());
            Settle();
        }

        /// <summary>The lock screen covers the app (true) or is dismissed (false).</summary>
        public void Obscure(bool obscured)
        {
            Dispatcher.Invoke(() => Frame.Obscure(obscured));
            Settle();
        }

        /// <summary>
        /// Calls a member of the current page's view model (a dotted path reaches child view models) as a tap would;
        /// a member the view model lacks is the page's own (a control's handler).
        /// </summary>
        public object Call(string path, params string[] args)
        {
            object result = null;
            Dispatcher.Invoke(() =>
            {
                var names = path.Split('.');
                object target = ViewModel != null && ViewModel.GetType().GetMember(names[0]).Length > 0 ? ViewModel : Page;
                foreach (var name in names.Take(names.Length - 1))
                {
                    target = target.GetType().GetProperty(name).GetValue(target);
                }
                var member = names.Last();
                var method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == member && m.GetParameters().Length >= args.Length
                    && m.GetParameters().Skip(args.Length).All(p => p.IsOptional || typeof(Delegate).IsAssignableFrom(p.ParameterType)));
                if (method != null)
                {
                    var parameters = method.GetParameters();
                    // A callback the page would pass (to show the outcome) is left out.
                    var values = parameters.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.IsOptional ? p.DefaultValue : null).ToArray();
                    result = method.Invoke(target, values);
                    return;
                }
                var property = target.GetType().GetProperty(member);
                if (args.Length > 0)
                {
                    property.SetValue(target, Convert(args[0], property.PropertyType));
                }
                result = property.GetValue(target);
            });
            Settle();
            return result;
        }

        /// <summary>A tap on an application bar menu item of the current page.</summary>
        public void Menu(string item)
        {
            var menuItem = (AppBarMenuItems)Enum.Parse(typeof(AppBarMenuItems), item, true);
            Dispatcher.Invoke(() => AppBarService.Current.OnMenuClick(menuItem));
            Settle();
        }

        /// <summary>The current page, its query string and its view model's state.</summary>
        public string Show()
        {
            var text = new StringBuilder();
            Dispatcher.Invoke(() =>
            {
                var page = Page as Microsoft.Phone.Controls.PhoneApplicationPage;
                text.AppendLine("page: " + (page == null ? "(none)" : page.GetType().FullName) + "  " + Frame.CurrentSource);
                if (page != null)
                {
                    foreach (var pair in page.NavigationContext.QueryString)
                    {
                        text.AppendLine("  ?" + pair.Key + "=" + pair.Value);
                    }
                }
                Describe(ViewModel, "", 2, text);
            });
            return text.ToString();
        }

        /// <summary>The agent name the app's manifest gives the hubs' extensibility task.</summary>
        public const string ExtensibilityTaskName = "ExtensibilityTaskAgent";

        /// <summary>
        /// Runs the scheduled agent as the phone does: the class named by the app's agent, with the registered task of that
        /// kind, or with the extensibility task to answer the operations the hubs queued.
        /// </summary>
        public string RunAgent(string taskName = null)
        {
            var task = taskName == ExtensibilityTaskName ? new ExtensibilityTask(taskName)
                : ScheduledActionService.GetActions<ScheduledTask>().FirstOrDefault(t => taskName == null || t.Name == taskName);
            if (task == null)
            {
                return "no scheduled task is registered";
            }
            return RunAgent(task);
        }

        /// <summary>A push comes in on the VoIP channel: the phone runs the agent with the incoming-call task carrying its body.</summary>
        public string Push(string body)
        {
            return RunAgent(new Microsoft.Phone.Networking.Voip.VoipHttpIncomingCallTask("IncomingCallAgent") { MessageBody = Encoding.UTF8.GetBytes(body) });
        }

        /// <summary>
        /// The People Hub or photo hub asks the app for data: queues the operation (DownloadFeed, DownloadDashboard and
        /// DownloadRichConnectData take user ids, DownloadHomeFeed none, DownloadAlbumItems an album id or none for the root,
        /// DownloadAlbumCover an album id, DownloadImage a photo id and Content or ThumbnailLarge); `agent ExtensibilityTaskAgent` answers it.
        /// </summary>
        public SocialOperation QueueSocialOperation(string type, params string[] ids)
        {
            var details = ids.Select(id => new FeedOperationDetails { OwnerRemoteId = id, FeedItemTimestamp = DateTimeOffset.Now, ItemCount = 10 }).ToList();
            SocialOperation operation;
            switch ((SocialOperationType)Enum.Parse(typeof(SocialOperationType), type, true))
            {
                case SocialOperationType.DownloadHomeFeed: operation = new DownloadHomeFeedOperation(new FeedOperationDetails { OwnerRemoteId = AppAndUserSettings.AppSettings.CurrentUserId, FeedItemTimestamp = DateTimeOffset.Now, ItemCount = 10 }); break;
                case SocialOperationType.DownloadFeed: operation = new DownloadFeedOperation(details); break;
                case SocialOperationType.DownloadDashboard: operation = new DownloadDashboardFeedOperation(details); break;
                case SocialOperationType.DownloadRichConnectData: BindContacts(ids); operation = new DownloadRichConnectDataOperation(ids); break;
                case SocialOperationType.DownloadAlbumItems: operation = new DownloadAlbumItemsOperation(ids.FirstOrDefault()); break;
                case SocialOperationType.DownloadAlbumCover: operation = new DownloadAlbumCoverOperation(ids[0]); break;
                default: operation = new DownloadImageOperation(ids[0], ids.Length > 1 ? (ImageType)Enum.Parse(typeof(ImageType), ids[1], true) : ImageType.Content); break;
            }
            SocialManager.GetOperationQueueAsync().AsTask().Result.Enqueue(operation);
            return operation;
        }

        /// <summary>The People Hub holds a binding for each contact the app saved under its account before it asks for rich connect data.</summary>
        private static void BindContacts(string[] ids)
        {
            var store = ContactStore.CreateOrOpenAsync().AsTask().Result;
            var manager = ContactBindings.GetAppContactBindingManagerAsync().AsTask().Result;
            foreach (var contact in ids.Select(id => store.FindContactByRemoteIdAsync(id).AsTask().Result).Where(c => c != null))
            {
                manager.SaveContactBindingAsync(new ContactBinding { RemoteId = contact.RemoteId, FirstName = contact.GivenName, LastName = contact.FamilyName }).AsTask().Wait();
            }
        }

        private string RunAgent(ScheduledTask task)
        {
            var agent = new PhoneVoIPApp.Agents.ScheduledAgentImpl();
            var completed = agent.Invoke(task).Wait(TimeSpan.FromMinutes(1));
            Settle();
            return task.Name + (completed ? ": completed" : ": still running");
        }

        /// <summary>Runs each background task the app asked to start, as the phone does: by the registration's entry point.</summary>
        public string RunBackgroundTask()
        {
            var text = new StringBuilder();
            List<string> requested;
            lock (PhoneStore.BackgroundTaskRequests)
            {
                requested = PhoneStore.BackgroundTaskRequests.ToList();
                PhoneStore.BackgroundTaskRequests.Clear();
            }
            foreach (var registration in BackgroundTaskRegistration.AllTasks.Values.OfType<BackgroundTaskRegistration>().Where(r => requested.Contains(r.Name)))
            {
                var type = typeof(App).Assembly.GetType(registration.TaskEntryPoint);
                if (type == null)
                {
                    text.AppendLine(registration.Name + ": no class " + registration.TaskEntryPoint);
                    continue;
                }
                // Started on the app's thread: in one process a named mutex the task takes stays with the thread that took it
                // (the phone ends the task's process instead), and the app's page checks that mutex on this thread too.
                System.Threading.Tasks.Task run = null;
                Dispatcher.Invoke(() => run = new BackgroundTaskInstance(registration).Run((IBackgroundTask)Activator.CreateInstance(type)));
                run.Wait(TimeSpan.FromMinutes(1));
                text.AppendLine(registration.Name + ": ran " + registration.TaskEntryPoint);
            }
            Settle();
            return text.Length > 0 ? text.ToString() : "no background task was asked to run";
        }

        /// <summary>The push service delivers a toast or raw notification to the app's open push channel while the app runs.</summary>
        public string DeliverToChannel(bool toast)
        {
            var channel = Microsoft.Phone.Notification.HttpNotificationChannel.Find(Facebook.Common.Constants.App.PushChannelName);
            if (channel == null)
            {
                return "no push channel is open";
            }
            System.Threading.Tasks.Task.Run(() => channel.RaiseReceived(toast)).Wait();
            Settle();
            return "delivered to " + channel.ChannelUri;
        }

        /// <summary>What the phone shows outside the app.</summary>
        public string Stores()
        {
            var text = new StringBuilder();
            foreach (var store in new[] { ("tiles", PhoneStore.Tiles), ("toasts", PhoneStore.Toasts), ("lock screen", PhoneStore.LockScreen), ("launched", PhoneStore.Launched), ("saved pictures", PhoneStore.SavedPictures) })
            {
                lock (store.Item2)
                {
                    text.AppendLine(store.Item1 + ": " + store.Item2.Count);
                    store.Item2.ForEach(entry => text.AppendLine("  " + entry));
                }
            }
            var contacts = ContactStore.CreateOrOpenAsync().AsTask().Result.CreateContactQuery().GetContactsAsync().AsTask().Result;
            text.AppendLine("contacts: " + contacts.Count);
            foreach (var contact in contacts)
            {
                text.AppendLine("  " + contact.RemoteId + " " + contact.DisplayName);
            }
            var feeds = SocialManager.SavedFeeds;
            text.AppendLine("people hub feeds: " + feeds.Count);
            foreach (var feed in feeds)
            {
                text.AppendLine("  " + feed.FeedType + " " + feed.OwnerRemoteId + ": " + feed.Items.Count + " item(s)" + string.Concat(feed.Items.Take(3).Select(i => " | " + i.Author.DisplayName + ": " + i.PrimaryContent.Message)));
            }
            var dashboards = SocialManager.SavedDashboards;
            text.AppendLine("people hub dashboards: " + dashboards.Count);
            foreach (var dashboard in dashboards)
            {
                text.AppendLine("  " + dashboard.OwnerRemoteId + " " + dashboard.Content.Title + " " + dashboard.Content.Message + " " + dashboard.DefaultTarget);
            }
            var bindings = ContactBindings.GetAppContactBindingManagerAsync().AsTask().Result.SavedBindings;
            text.AppendLine("people hub contact bindings: " + bindings.Count);
            foreach (var binding in bindings)
            {
                text.AppendLine("  " + binding.RemoteId + (binding.TileData == null ? "" : " connect tile " + binding.TileData.Title + ": " + string.Join(", ", binding.TileData.Images.Select(i => i.ImageUrl))));
            }
            var media = Windows.Phone.SocialInformation.OnlineMedia.OnlineMediaManager.RequestMediaManagerAsync().AsTask().Result.SavedItems;
            text.AppendLine("photo hub: " + media.Count);
            foreach (var item in media)
            {
                text.AppendLine("  " + item.GetType().Name + " " + item.RemoteId);
            }
            var calendars = AppointmentManager.RequestStoreAsync(AppointmentStoreAccessType.AppCalendarsReadWrite).AsTask().Result.FindAppointmentCalendarsAsync().AsTask().Result;
            foreach (var calendar in calendars)
            {
                var appointments = calendar.FindUnexpandedAppointmentsAsync().AsTask().Result;
                text.AppendLine("calendar " + calendar.DisplayName + ": " + appointments.Count + " appointment(s)");
                foreach (var appointment in appointments)
                {
                    text.AppendLine("  " + appointment.StartTime.ToString("yyyy-MM-dd") + " " + appointment.Subject + " " + appointment.RoamingId);
                }
            }
            return text.ToString();
        }

        /// <summary>Waits until the app's dispatcher is idle and the API stand-in has had no request for a while.</summary>
        public void Settle(int quietMilliseconds = 300)
        {
            var answered = -1;
            while (answered != Server.Answered)
            {
                answered = Server.Answered;
                Thread.Sleep(quietMilliseconds);
                Dispatcher.Invoke(() => { });
            }
        }

        /// <summary>The user leaves the app: the phone closes it, then the API stand-in stops.</summary>
        public void Dispose()
        {
            Dispatcher.Invoke(() => PhoneApplicationService.Current.RaiseClosing());
            Server.Dispose();
        }

        private static object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            return System.Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static void Describe(object value, string indent, int depth, StringBuilder text)
        {
            if (value == null)
            {
                return;
            }
            text.AppendLine(indent + value.GetType().Name);
            foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).OrderBy(p => p.Name))
            {
                object item;
                try { item = property.GetValue(value); }
                catch (Exception) { continue; }
                if (item == null || item is ICommand)
                {
                    continue;
                }
                if (item is string || item.GetType().IsPrimitive || item.GetType().IsEnum || item is DateTime)
                {
                    text.AppendLine(indent + "  " + property.Name + " = " + item);
                }
                else if (item is IEnumerable list)
                {
                    var items = list.Cast<object>().ToList();
                    text.AppendLine(indent + "  " + property.Name + ": " + items.Count + " item(s)");
                    foreach (var entry in items.Take(5))
                    {
                        text.AppendLine(indent + "    - " + Summary(entry));
                    }
                }
                else if (depth > 1 && item.GetType().Namespace != null && item.GetType().Namespace.StartsWith("Facebook"))
                {
                    text.Append(indent + "  " + property.Name + ": ");
                    Describe(item, indent + "  ", depth - 1, text);
                }
            }
        }

        private static string Summary(object entry)
        {
            var type = entry.GetType();
            var parts = new[] { "Id", "PostId", "UserId", "FromName", "Name", "Title", "Message", "Text", "LikeCount", "CommentCount" }
                .Select(n => type.GetProperty(n))
                .Where(p => p != null && p.GetIndexParameters().Length == 0)
                .Select(p => p.Name + "=" + p.GetValue(entry))
                .Where(s => !s.EndsWith("="));
            var summary = string.Join(" ", parts);
            return summary.Length > 0 ? summary : entry.ToString();
        }
    }
}
