// Stand-in for the phone's online media manager (the People Hub photo feeds); the app's log asks for it.
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Phone.SocialInformation.OnlineMedia
{
    public class OnlineMediaManager
    {
        private OnlineMediaManager()
        {
        }

        public static IAsyncOperation<OnlineMediaManager> RequestMediaManagerAsync()
        {
            return new AsyncOperation<OnlineMediaManager>(Task.FromResult(new OnlineMediaManager()));
        }
    }
}

namespace Windows.UI.Popups
{
    // The app imports this namespace without using a type of it; the marker keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}
