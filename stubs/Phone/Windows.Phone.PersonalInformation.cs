// Stand-in for the phone's app contact store: contacts kept in memory and saved as JSON in the data folder
// (contacts.json, pictures under contact-pictures/) on every save or delete; contact bindings kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Phone.Stubs;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Phone.PersonalInformation
{
    public static class KnownContactProperties
    {
        public const string AdditionalName = "AdditionalName";
        public const string Email = "Email";
        public const string Birthdate = "Birthdate";
        public const string MobileTelephone = "MobileTelephone";
        public const string Telephone = "Telephone";
        public const string WorkTelephone = "WorkTelephone";
        public const string Address = "Address";
    }

    public sealed class ContactAddress
    {
        public string StreetAddress { get; set; }
        public string Locality { get; set; }
    }

    public sealed class ContactQueryOptions
    {
        private readonly List<string> desiredFields = new List<string>();

        public IList<string> DesiredFields
        {
            get { return desiredFields; }
        }
    }

    public sealed class ContactQueryResult
    {
        private readonly ContactStore store;

        internal ContactQueryResult(ContactStore store)
        {
            this.store = store;
        }

        public IAsyncOperation<IReadOnlyList<StoredContact>> GetContactsAsync()
        {
            return Async.Result<IReadOnlyList<StoredContact>>(store.All().Select(saved => new StoredContact(store, saved)).ToList());
        }
    }

    public sealed class ContactStore
    {
        private const string FileName = "contacts.json";
        private static ContactStore instance;

        private readonly List<StoredContact.Saved> contacts;

        private ContactStore()
        {
            contacts = PhoneData.Load<List<StoredContact.Saved>>(FileName);
        }

        public static IAsyncOperation<ContactStore> CreateOrOpenAsync()
        {
            lock (FileName)
            {
                return Async.Result(instance ?? (instance = new ContactStore()));
            }
        }

        public ContactQueryResult CreateContactQuery()
        {
            return new ContactQueryResult(this);
        }

        public ContactQueryResult CreateContactQuery(ContactQueryOptions options)
        {
            // The options, DesiredFields included, are ignored here, so each contact comes back
            // with all its saved properties; the platform reads only the listed fields.
            return new ContactQueryResult(this);
        }

        public IAsyncOperation<StoredContact> FindContactByRemoteIdAsync(string id)
        {
            lock (contacts)
            {
                StoredContact.Saved saved = contacts.FirstOrDefault(c => c.RemoteId == id);
                return Async.Result(saved != null ? new StoredContact(this, Copy(saved)) : null);
            }
        }

        public IAsyncOperation<StoredContact> CreateMeContactAsync(string id)
        {
            return Async.Result(new StoredContact(this) { RemoteId = id, IsMe = true });
        }

        public IAsyncAction DeleteContactAsync(string id)
        {
            return Async.Do(() =>
            {
                lock (contacts)
                {
                    contacts.RemoveAll(c => c.Id == id);
                    File.Delete(PicturePath(id));
                    Save();
                }
            });
        }

        /// <summary>Deletes the store with all its contacts; the next CreateOrOpenAsync opens an empty one.</summary>
        public IAsyncAction DeleteAsync()
        {
            return Async.Do(() =>
            {
                lock (contacts)
                {
                    contacts.Clear();
                    Save();
                    string pictures = PhoneData.PathOf("contact-pictures");
                    if (Directory.Exists(pictures))
                    {
                        Directory.Delete(pictures, true);
                    }
                }
            });
        }

        internal List<StoredContact.Saved> All()
        {
            lock (contacts)
            {
                return contacts.Select(Copy).ToList();
            }
        }

        internal void Store(StoredContact.Saved contact)
        {
            lock (contacts)
            {
                // A second contact with the same non-null RemoteId is refused. The store then
                // keeps a copy in place of any entry with the same Id, so later edits to the
                // StoredContact reach it only through another SaveAsync.
                if (contacts.Any(c => c.RemoteId == contact.RemoteId && c.Id != contact.Id && contact.RemoteId != null))
                {
                    throw new InvalidOperationException("A contact with the remote id " + contact.RemoteId + " is already in the store.");
                }
                contacts.RemoveAll(c => c.Id == contact.Id);
                contacts.Add(Copy(contact));
                Save();
            }
        }

        internal static string PicturePath(string id)
        {
            return Path.Combine(PhoneData.PathOf("contact-pictures"), id + ".jpg");
        }

        private static StoredContact.Saved Copy(StoredContact.Saved contact)
        {
            return JsonSerializer.Deserialize<StoredContact.Saved>(JsonSerializer.Serialize(contact));
        }

        private void Save()
        {
            PhoneData.Save(FileName, contacts);
        }
    }

    public sealed class StoredContact
    {
        private readonly ContactStore store;
        private readonly Saved data;
        private Dictionary<string, object> properties;
        private Dictionary<string, object> extendedProperties;
        private byte[] picture;

        public StoredContact(ContactStore store)
            : this(store, new Saved())
        {
        }

        internal StoredContact(ContactStore store, Saved data)
        {
            this.store = store;
            this.data = data;
        }

        public string Id
        {
            get { return data.Id; }
        }

        public string RemoteId
        {
            get { return data.RemoteId; }
            set { data.RemoteId = value; }
        }

        public string GivenName
        {
            get { return data.GivenName; }
            set { data.GivenName = value; }
        }

        public string FamilyName
        {
            get { return data.FamilyName; }
            set { data.FamilyName = value; }
        }

        public string DisplayName
        {
            get { return (GivenName + " " + FamilyName).Trim(); }
        }

        public DateTimeOffset DisplayPictureDate
        {
            get { return data.DisplayPictureDate; }
            set { data.DisplayPictureDate = value; }
        }

        internal bool IsMe
        {
            get { return data.IsMe; }
            set { data.IsMe = value; }
        }

        public IAsyncOperation<IDictionary<string, object>> GetPropertiesAsync()
        {
            // The dictionary is built once per StoredContact from the saved type-name and JSON
            // pairs and is written back only by SaveAsync. A value returns after reloading only as
            // far as System.Text.Json can rebuild its runtime type, a limit of this stub.
            return Async.Result<IDictionary<string, object>>(properties ?? (properties = Read(data.Properties)));
        }

        public IAsyncOperation<IDictionary<string, object>> GetExtendedPropertiesAsync()
        {
            return Async.Result<IDictionary<string, object>>(extendedProperties ?? (extendedProperties = Read(data.ExtendedProperties)));
        }

        /// <summary>Takes the picture's bytes now; SaveAsync writes them.</summary>
        public IAsyncAction SetDisplayPictureAsync(IInputStream stream)
        {
            return Async.Do(() =>
            {
                using (var buffer = new MemoryStream())
                {
                    stream.AsStreamForRead().CopyTo(buffer);
                    picture = buffer.ToArray();
                }
            });
        }

        public IAsyncAction SaveAsync()
        {
            return Async.Do(() =>
            {
                if (data.Id == null)
                {
                    // The Id is made on the first save, so a contact that was never saved has a
                    // null Id.
                    data.Id = Guid.NewGuid().ToString("N");
                }
                if (properties != null)
                {
                    data.Properties = Write(properties);
                }
                if (extendedProperties != null)
                {
                    data.ExtendedProperties = Write(extendedProperties);
                }
                store.Store(data);
                if (picture != null)
                {
                    Directory.CreateDirectory(PhoneData.PathOf("contact-pictures"));
                    File.WriteAllBytes(ContactStore.PicturePath(data.Id), picture);
                    picture = null;
                }
            });
        }

        private static Dictionary<string, object> Read(Dictionary<string, string[]> saved)
        {
            return saved.ToDictionary(p => p.Key, p => JsonSerializer.Deserialize(p.Value[1], Type.GetType(p.Value[0])));
        }

        private static Dictionary<string, string[]> Write(Dictionary<string, object> values)
        {
            // Null values are dropped, so a property set to null disappears on saving. Each other
            // value is kept as its assembly-qualified type name plus its JSON.
            return values.Where(p => p.Value != null)
                .ToDictionary(p => p.Key, p => new[] { p.Value.GetType().AssemblyQualifiedName, JsonSerializer.Serialize(p.Value, p.Value.GetType()) });
        }

        /// <summary>What is saved of a contact; property values are kept with their type names.</summary>
        internal sealed class Saved
        {
            public string Id { get; set; }
            public string RemoteId { get; set; }
            public string GivenName { get; set; }
            public string FamilyName { get; set; }
            public bool IsMe { get; set; }
            public DateTimeOffset DisplayPictureDate { get; set; }
            public Dictionary<string, string[]> Properties { get; set; } = new Dictionary<string, string[]>();
            public Dictionary<string, string[]> ExtendedProperties { get; set; } = new Dictionary<string, string[]>();
        }
    }

    public sealed class ConnectTileImage
    {
        public string ImageUrl { get; set; }
    }

    public sealed class ConnectTileData
    {
        private readonly List<ConnectTileImage> images = new List<ConnectTileImage>();

        public string Title { get; set; }

        public IList<ConnectTileImage> Images
        {
            get { return images; }
        }
    }

    public sealed class ContactBinding
    {
        public string RemoteId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public ConnectTileData TileData { get; set; }
    }

    public sealed class ContactBindingManager
    {
        /// <summary>
        /// Bindings are kept only in memory for the life of the process, whereas the platform keeps
        /// them with the People Hub across restarts.
        /// </summary>
        private readonly Dictionary<string, ContactBinding> bindings = new Dictionary<string, ContactBinding>();

        internal ContactBindingManager()
        {
        }

        public IAsyncOperation<ContactBinding> GetContactBindingByRemoteIdAsync(string remoteId)
        {
            lock (bindings)
            {
                ContactBinding binding;
                return Async.Result(bindings.TryGetValue(remoteId, out binding) ? binding : null);
            }
        }

        public IAsyncAction SaveContactBindingAsync(ContactBinding binding)
        {
            return Async.Do(() => { lock (bindings) { bindings[binding.RemoteId] = binding; } });
        }

        /// <summary>The bindings the People Hub holds, with the connect tile data the app saved, for the host to show.</summary>
        public IList<ContactBinding> SavedBindings
        {
            get { lock (bindings) { return bindings.Values.ToList(); } }
        }

        public IAsyncAction DeleteAllContactBindingsAsync()
        {
            return Async.Do(() => { lock (bindings) { bindings.Clear(); } });
        }
    }

    public static class ContactBindings
    {
        private static readonly ContactBindingManager manager = new ContactBindingManager();

        public static IAsyncOperation<ContactBindingManager> GetAppContactBindingManagerAsync()
        {
            return Async.Result(manager);
        }
    }
}

namespace Windows.Phone.PersonalInformation.Provisioning
{
    /// <summary>Associating the store with the network account changes nothing the app reads.</summary>
    public static class ContactPartnerProvisioningManager
    {
        public static IAsyncAction AssociateSocialNetworkAccountAsync(ContactStore store, string networkName, string networkUserId)
        {
            return Async.Done();
        }
    }
}
