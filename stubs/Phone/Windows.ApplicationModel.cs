// Stand-in for the WinRT activation and sharing types: the share target's data package (filled by the host with
// SetData/SetStorageItems), the appointment-details activation, and the share UI, whose shared package is recorded
// in PhoneStore.Launched. Also the namespaces the app imports without using a type of them.
using System;
using System.Collections.Generic;
using System.Linq;
using Phone.Stubs;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel.DataTransfer.ShareTarget;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.ApplicationModel.DataTransfer
{
    public static class StandardDataFormats
    {
        public const string Text = "Text";
        public const string Uri = "Uri";
        public const string WebLink = "UniformResourceLocatorW";
        public const string ApplicationLink = "ApplicationLink";
        public const string Rtf = "Rich Text Format";
        public const string StorageItems = "Shell IDList Array";
    }

    public sealed class DataPackagePropertySet
    {
        public string Title { get; set; }
    }

    public sealed class DataPackage
    {
        internal readonly Dictionary<string, object> Data = new Dictionary<string, object>();

        public DataPackage()
        {
            Properties = new DataPackagePropertySet();
        }

        public DataPackagePropertySet Properties { get; private set; }

        public void SetData(string formatId, object value)
        {
            Data[formatId] = value;
        }

        public void SetStorageItems(IEnumerable<IStorageItem> value)
        {
            Data[StandardDataFormats.StorageItems] = value.ToList();
        }

        public DataPackageView GetView()
        {
            return new DataPackageView(this);
        }

        public override string ToString()
        {
            // Builds the text written to PhoneStore.Launched: the title, then each format=value
            // pair, with storage items shown as their paths. The platform's DataPackage has no
            // such text form.
            return Properties.Title + ": " + string.Join("; ", Data.Select(p => p.Key + "=" +
                (p.Value is List<IStorageItem> ? string.Join(",", ((List<IStorageItem>)p.Value).Select(i => i.Path)) : p.Value)));
        }
    }

    public sealed class DataPackageView
    {
        private readonly DataPackage package;

        internal DataPackageView(DataPackage package)
        {
            this.package = package;
        }

        public bool Contains(string formatId)
        {
            return package.Data.ContainsKey(formatId);
        }

        public IAsyncOperation<IReadOnlyList<IStorageItem>> GetStorageItemsAsync()
        {
            // Only a list set through SetStorageItems comes back here. A value stored under this
            // format with SetData has to be a List<IStorageItem>, or the cast fails when the
            // result is awaited.
            return Async.Result<IReadOnlyList<IStorageItem>>(() => (List<IStorageItem>)Get(StandardDataFormats.StorageItems));
        }

        public IAsyncOperation<string> GetTextAsync()
        {
            return Async.Result(() => (string)Get(StandardDataFormats.Text));
        }

        public IAsyncOperation<string> GetRtfAsync()
        {
            return Async.Result(() => (string)Get(StandardDataFormats.Rtf));
        }

        public IAsyncOperation<Uri> GetUriAsync()
        {
            return Async.Result(() => AsUri(Get(StandardDataFormats.Uri)));
        }

        public IAsyncOperation<Uri> GetWebLinkAsync()
        {
            return Async.Result(() => AsUri(Get(StandardDataFormats.WebLink)));
        }

        public IAsyncOperation<Uri> GetApplicationLinkAsync()
        {
            return Async.Result(() => AsUri(Get(StandardDataFormats.ApplicationLink)));
        }

        private object Get(string formatId)
        {
            object value;
            if (!package.Data.TryGetValue(formatId, out value))
            {
                throw new InvalidOperationException("The data package has no " + formatId + ".");
            }
            return value;
        }

        private static Uri AsUri(object value)
        {
            return value as Uri ?? new Uri((string)value);
        }
    }

    public sealed class DataRequest
    {
        internal DataRequest()
        {
            Data = new DataPackage();
        }

        public DataPackage Data { get; set; }
    }

    public sealed class DataRequestedEventArgs
    {
        internal DataRequestedEventArgs()
        {
            Request = new DataRequest();
        }

        public DataRequest Request { get; private set; }
    }

    public sealed class DataTransferManager
    {
        private static readonly DataTransferManager current = new DataTransferManager();

        public event TypedEventHandler<DataTransferManager, DataRequestedEventArgs> DataRequested;

        public static DataTransferManager GetForCurrentView()
        {
            return current;
        }

        /// <summary>Asks the app for its data and records what it shares.</summary>
        public static void ShowShareUI()
        {
            // Raises DataRequested synchronously on the caller's thread and records the package
            // instead of showing a share sheet, whereas the platform shows its share UI and raises
            // the event later.
            var args = new DataRequestedEventArgs();
            var handler = current.DataRequested;
            if (handler != null)
            {
                handler(current, args);
            }
            PhoneStore.Record(PhoneStore.Launched, "ShareUI " + args.Request.Data);
        }
    }
}

namespace Windows.ApplicationModel.DataTransfer.ShareTarget
{
    public sealed class ShareOperation
    {
        public ShareOperation(DataPackageView data)
        {
            Data = data;
        }

        public DataPackageView Data { get; private set; }
    }
}

namespace Windows.ApplicationModel.Activation
{
    /// <summary>What the phone activated the app for.</summary>
    public interface IActivatedEventArgs
    {
    }

    /// <summary>The app started as a share target; the host builds it from a data package.</summary>
    public sealed class ShareTargetActivatedEventArgs : IActivatedEventArgs
    {
        public ShareTargetActivatedEventArgs(ShareOperation shareOperation)
        {
            ShareOperation = shareOperation;
        }

        public ShareOperation ShareOperation { get; private set; }
    }

    /// <summary>The phone's calendar asks the app to show an appointment it provided.</summary>
    public sealed class AppointmentsProviderShowAppointmentDetailsActivatedEventArgs : IActivatedEventArgs
    {
        public AppointmentsProviderShowAppointmentDetailsActivatedEventArgs(string roamingId, string localId)
        {
            RoamingId = roamingId;
            LocalId = localId;
        }

        public string RoamingId { get; private set; }
        public string LocalId { get; private set; }
    }
}

namespace Windows.ApplicationModel.Core
{
    // The app imports this namespace without using a type of it; the marker keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}
