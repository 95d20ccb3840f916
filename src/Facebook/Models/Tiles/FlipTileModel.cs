/*
 * Holds tile text and flags as plain properties, with computed getters that turn each bool into
 * Visible or Collapsed for binding. Only the photo path raises a notice: setting Photo derives
 * IsShowingPhotoVisibility, and that setter raises PropertyChanged when its value changes. Every
 * other property raises nothing of its own.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Facebook.Localization;

namespace Facebook.Models.Tiles
{
    public class FlipTileModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; set; }
        public string Message { get; set; }
        public string BackMessage { get; set; }
        public string Id { get; set; }

        protected void OnPropertyChanged(string name)
        {
            // Copying the event to a local before the null check means a handler removed between
            // the check and the call can't cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public bool IsShowingFront { get; set; }

        public Visibility IsShowingFrontVisibility
        {
            get { return IsShowingFront == false ? Visibility.Collapsed : Visibility.Visible; }
        }

        public bool IsShowingPhotoMask { get; set; }

        public Visibility IsShowingPhotoMaskVisibility
        {
            get { return IsShowingPhotoMask == false ? Visibility.Collapsed : Visibility.Visible; }
        }

        /// <summary>
        /// Inverse of IsShowingFrontVisibility, so exactly one of the two is Visible for any
        /// IsShowingFront value.
        /// </summary>
        public Visibility IsNotShowingFrontVisibility
        {
            get { return IsShowingFront == true ? Visibility.Collapsed : Visibility.Visible; }
        }

        public bool IsShowingProfilePicture { get; set; }

        public Visibility IsShowingProfilePictureVisibility
        {
            get { return IsShowingProfilePicture == false ? Visibility.Collapsed : Visibility.Visible; }
        }

        public double Width { get; set; }

        [System.ComponentModel.TypeConverter(typeof(DateTimeTypeConverter))]
        public DateTime EventDate { get; set; }

        public string CoverPicture { get; set; }
        private Uri photo;
        public Uri Photo
        {
            get { return photo; }
            set
            {
                photo = value;
                // A null Uri collapses the photo and any non-null Uri shows it; setting a photo
                // and then clearing it raises two notices.
                IsShowingPhotoVisibility = value == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private Visibility isShowingPhotoVisibility;
        public Visibility IsShowingPhotoVisibility
        {
            get { return isShowingPhotoVisibility; }
            set
            {
                // Skips repeat notices, so assigning two different non-null photos in a row
                // notifies only once.
                if (value != isShowingPhotoVisibility)
                {
                    isShowingPhotoVisibility = value;
                    OnPropertyChanged("IsShowingPhotoVisibility");
                }
            }
        }
    }
}
