/*
 * Holds the state of one photo's detail page and tells bound views when it changes, through
 * PropertyChanged. The comment and like lists are swapped in whole; their setters post change
 * events to the UI dispatcher, so handlers run later on the UI thread. Headers, counts and the
 * Information list are computed on each read from CommentInfo, LikeInfo and the lists, and they
 * follow IsCommentSelected. CommentInfo, LikeInfo and CurrentPhoto must be set before the views
 * read the members that depend on them.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Facebook.Localization;
using Facebook.Models.Annotations;

namespace Facebook.Models
{
    public class PhotoInformation : INotifyPropertyChanged
    {
        private string _caption;
        private ObservableCollection<Comment> _comments;
        private Photo _currentPhoto;
        private bool _isCommentSelected;
        private ObservableCollection<Like> _likes;
        private string _newCommentText;
        private ObservableCollection<Tag> _tags;

        /// <summary>
        /// Starts on the comments view and with empty lists, so Information and LikesMargin can be
        /// read right away. The Comments and Likes setters queue work on
        /// Deployment.Current.Dispatcher, so the application deployment must already exist.
        /// </summary>
        public PhotoInformation()
        {
            IsCommentSelected = true;
            Comments = new ObservableCollection<Comment>();
            Likes = new ObservableCollection<Like>();
            Tags = new ObservableCollection<Tag>();
        }

        ~PhotoInformation()
        {
        }

        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                OnPropertyChanged();
                OnPropertyChanged("UserLikes");
            }
        }

        public int CommentCount
        {
            get
            {
                return CommentInfo.CommentCount;
            }
        }

        /// <summary>
        /// Only counts above one get the plural label. For example, 2 gives LabelComments, while 1
        /// and 0 both give LabelComment.
        /// </summary>
        public string CommentHeader
        {
            get
            {
                int count = CommentInfo.CommentCount;
                string header = count > 1
                    ? StringLibrary.LabelComments
                    : StringLibrary.LabelComment;

                return header;
            }
        }

        public CommentInfo CommentInfo { get; set; }

        public ObservableCollection<Comment> Comments
        {
            get { return _comments; }
            set
            {
                _comments = value;
                // Any old selection index would point into the list that was just replaced, so the
                // selection is cleared before the views are told.
                SelectedIndex = -1;

                // Posting through the dispatcher lets callers on any thread replace the list, and
                // the views are told on the UI thread. The events fire after the setter returns,
                // not during it.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    OnPropertyChanged("Comments");
                    OnPropertyChanged("CommentHeader");
                    OnPropertyChanged("SelectedIndex");
                });
            }
        }

        public Photo CurrentPhoto
        {
            get { return _currentPhoto; }
            set
            {
                _currentPhoto = value;
                OnPropertyChanged();
                OnPropertyChanged("LikeHeader");
                OnPropertyChanged("CommentHeader");
                OnPropertyChanged("UserLikes");
                OnPropertyChanged("Tags");
            }
        }

        /// <summary>
        /// This is true only while the likes view is shown and the Likes list is empty.
        /// </summary>
        public bool FirstToLike
        {
            get { return !IsCommentSelected && !Likes.Any(); }
        }

        public string FqlObjectId { get; set; }

        public string FqlPid { get; set; }

        /// <summary>
        /// Builds a new collection on every read from whichever list IsCommentSelected picks. Items
        /// added to Comments or Likes later don't show up in a copy that was already returned.
        /// </summary>
        public ObservableCollection<object> Information
        {
            get
            {
                var comments = new ObservableCollection<object>();

                if (IsCommentSelected)
                {
                    foreach (Comment comment in Comments)
                    {
                        comments.Add(comment);
                    }
                }
                else
                {
                    foreach (Like like in Likes)
                    {
                        comments.Add(like);
                    }
                }

                return comments;
            }
        }

        public bool IsCommentSelected
        {
            get
            {
                return _isCommentSelected;
            }

            set
            {
                _isCommentSelected = value;
                OnPropertyChanged();
                // IsLikesSelected is derived from IsCommentSelected and has no setter, so its
                // change is raised here.
                OnPropertyChanged("IsLikesSelected");
                OnPropertyChanged("Information");
                OnPropertyChanged("FirstToLike");
                OnPropertyChanged("LikesMargin");
            }
        }

        public bool IsLikesSelected
        {
            get { return !IsCommentSelected; }
        }

        public int LikeCount
        {
            get
            {
                // Reading the count also refreshes bindings to FirstToLike. LikeInfo must be set,
                // or the next line throws.
                OnPropertyChanged("FirstToLike");
                return LikeInfo.LikeCount;
            }
        }

        public string LikeHeader
        {
            get
            {
                OnPropertyChanged("FirstToLike");
                // Like CommentHeader, a count of 0 or 1 gives LabelLike, and a count of 2 or more
                // gives LabelLikesCount.
                return LikeInfo.LikeCount > 1
                    ? StringLibrary.LabelLikesCount
                    : StringLibrary.LabelLike;
            }
        }

        public LikeInfo LikeInfo { get; set; }

        public ObservableCollection<Like> Likes
        {
            get { return _likes; }
            set
            {
                _likes = value;

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    OnPropertyChanged("Likes");
                    OnPropertyChanged("LikeHeader");
                });
            }
        }

        public Thickness LikesMargin
        {
            get
            {
                // An empty list gets no indent. Any other count gets a 12-unit left margin.
                if (Likes.Count == 0)
                {
                    return new Thickness();
                }

                return new Thickness(12, 0, 0, 0);
            }
        }

        public bool DataLoadFailed { get; set; }

        public string NewCommentText
        {
            get { return _newCommentText; }
            set
            {
                _newCommentText = value;
                OnPropertyChanged();
            }
        }

        public int SelectedIndex { get; set; }

        public ObservableCollection<Tag> Tags
        {
            get { return _tags; }
            set
            {
                _tags = value;
                OnPropertyChanged();
            }
        }

        public bool UserLikes
        {
            // Reads and writes go straight to the photo's own LikeInfo, so CurrentPhoto and its
            // LikeInfo must be set first.
            get { return CurrentPhoto.LikeInfo.UserLikes; }
            set
            {
                CurrentPhoto.LikeInfo.UserLikes = value;
                OnPropertyChanged();
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local first, so a subscriber that leaves between the null
            // check and the call can't cause a null reference.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
