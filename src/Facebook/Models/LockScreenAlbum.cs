/*
 * Holds one album choice for the lock screen picture source and stores it in binary form. Selected
 * raises PropertyChanged only when its value really changes, so bindings see each toggle once.
 */
using System.ComponentModel;
using System.IO;
using Facebook.Extensions;

namespace Facebook.Models
{
    /// <summary>
    /// An album offered as a lock screen photo source, with whether the user picked it.
    /// </summary>
    public class LockScreenAlbum : IBinarySerializable, INotifyPropertyChanged
    {
        private bool selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }

        public string Name { get; set; }

        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged("Selected");
                }
            }
        }

        /// <summary>
        /// Reads fields in the order Write writes them. Because this goes through the Selected
        /// setter, loading a selected album raises PropertyChanged.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            Id = reader.ReadString();
            Name = reader.ReadString();
            Selected = reader.ReadBoolean();
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Id);
            writer.WriteSafeString(Name);
            writer.Write(Selected);
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
