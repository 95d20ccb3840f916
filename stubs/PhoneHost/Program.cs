// Stand-in for the phone: the command prompt of the phone host (see Handset.cs and the README).
// dotnet run --project stubs/PhoneHost -- [--seed path] [--launch uri]
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PhoneHost
{
    static class Program
    {
        const string Help = @"commands:
  open <uri>            open a page URI or a launch URI (fb:..., toast or tile link) as a launch or deep link
  share <text|file>...  pick the app as a share target for text, a link or files
  appointment <id>      the calendar opens an appointment the app provided (roaming id, e.g. event:410001)
  back                  the hardware back key
  lock on|off           the lock screen covers the app (Obscured) or is dismissed (Unobscured)
  show                  the current page, its query string and its view model's state
  call <member> [args]  (""quoted words"" are one argument) call a view-model member (dotted path, e.g. Feed.Load true) as a tap would; a property is read or set
  menu <item>           tap an application bar menu item (AppBarMenuItems name, e.g. Logout)
  agent [task]          run the scheduled agent as the phone would (a registered periodic task, or ExtensibilityTaskAgent for the queued hub operations)
  social <op> [ids]     the People Hub or photo hub queues an operation (DownloadFeed|DownloadDashboard|DownloadRichConnectData <user ids>,
                        DownloadHomeFeed, DownloadAlbumItems [album id], DownloadAlbumCover <album id>, DownloadImage <photo id> [ThumbnailLarge])
  push <body>           a push arrives on the VoIP channel (the rest of the line is its body, the push XML or plain text):
                        the agent runs with the incoming-call task carrying it
  channel toast|raw     a toast or raw push arrives on the app's open push channel while the app runs
  task                  run the background task the app asked to start
  stores                list what the phone shows outside the app: tiles, toasts, contacts, appointments, lock screen, tasks
  photo <file>          the photo the next photo chooser hands back (the user picks it)
  wait                  wait until the app is idle
  quit";

        static void Main(string[] args)
        {
            string seed = null, launch = Handset.StartPage;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--seed") seed = args[++i];
                else if (args[i] == "--launch") launch = args[++i];
            }
            using var phone = Handset.Start(seed, launch);
            Console.WriteLine("API stand-in at " + phone.Server.BaseUrl + ". Type 'help' for commands.");
            Console.Write(phone.Show());
            string line;
            while ((line = ReadLine()) != null)
            {
                var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
                if (words.Length == 0) continue;
                try
                {
                    switch (words[0])
                    {
                        case "help": Console.WriteLine(Help); break;
                        case "quit": return;
                        case "open":
                        case "share":
                        case "appointment":
                            var failure = words[0] == "open" ? phone.Open(words[1]) : words[0] == "share" ? phone.Share(words.Skip(1).ToArray()) : phone.ShowAppointment(words[1]);
                            if (failure != null) Console.WriteLine("navigation failed: " + failure);
                            Console.Write(phone.Show());
                            break;
                        case "back": phone.Back(); Console.Write(phone.Show()); break;
                        case "lock": phone.Obscure(words[1] == "on"); Console.Write(phone.Show()); break;
                        case "show": Console.Write(phone.Show()); break;
                        case "call":
                            var result = phone.Call(words[1], words.Skip(2).ToArray());
                            if (result != null) Console.WriteLine("=> " + result);
                            Console.Write(phone.Show());
                            break;
                        case "menu": phone.Menu(words[1]); Console.Write(phone.Show()); break;
                        case "agent": Console.WriteLine(phone.RunAgent(words.Length > 1 ? words[1] : null)); break;
                        case "social": Console.WriteLine("queued " + phone.QueueSocialOperation(words[1], words.Skip(2).ToArray())); break;
                        case "push": Console.WriteLine(phone.Push(line.Trim().Substring(4).Trim())); break;
                        case "channel": Console.WriteLine(phone.DeliverToChannel(words[1] == "toast")); break;
                        case "task": Console.WriteLine(phone.RunBackgroundTask()); break;
                        case "stores": Console.Write(phone.Stores()); break;
                        case "photo": Microsoft.Phone.Tasks.PhotoChooserTask.NextPhoto = words[1]; break;
                        case "wait": phone.Settle(); break;
                        default: Console.WriteLine("unknown command; type 'help'"); break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
            }
        }

        static string ReadLine()
        {
            Console.Write("> ");
            return Console.ReadLine();
        }
    }
}
