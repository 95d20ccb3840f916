/*
 * Exercises albums and the photo viewer end to end. NewAlbumWithPhotos creates an album on the
 * new-album page and uploads files written to PhoneData.Folder, each handed over through
 * PhotoChooserTask.NextPhoto. AlbumsOf loads a user's album list on the dispatcher, and Shows
 * tells when the viewer has settled on one photo. Tests compare view model state with rows from
 * Rows and with the saved pictures and launched entries that PhoneStore records. Viewer checks
 * wait with TestPhone.Until because photo details are still loading after Open returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Facebook.Localization;
using Facebook.Services;
using Facebook.ViewModels;
using Microsoft.Phone.Tasks;
using Newtonsoft.Json.Linq;
using Phone.Stubs;
using PhoneHost;
using Xunit;

using static Facebook.Tests.TestPhone;

namespace Facebook.Tests
{
    public class PhotosTests
    {
        /// <summary>The smallest JPEG: start of image, a JFIF header and end of image.</summary>
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0x4A, 0x46, 0x49, 0x46, 0xFF, 0xD9 };

        /// <summary>The user creates an album on the new-album page (which opens it) and uploads the chosen photos to it.</summary>
        private static AlbumPageVm NewAlbumWithPhotos(Handset phone, string name, params string[] captions)
        {
            phone.Open("/Views/NewAlbum.xaml");
            phone.Call("Name", name);
            phone.Call("Save");
            // Save must navigate to the album page; the AddPhoto calls and the returned view model
            // both rely on that page being current.
            Assert.IsType<Views.Album>(phone.Page);
            foreach (var caption in captions)
            {
                // Each caption becomes a file name in PhoneData.Folder holding the Jpeg bytes.
                // NextPhoto hands that file to the chooser before AddPhoto uploads it with the
                // same caption.
                var file = Path.Combine(PhoneData.Folder, caption + ".jpg");
                File.WriteAllBytes(file, Jpeg);
                PhotoChooserTask.NextPhoto = file;
                phone.Call("AddPhoto", caption);
            }

            return (AlbumPageVm)phone.ViewModel;
        }

        /// <summary>The viewer shows this photo with its details loaded.</summary>
        private static bool Shows(PhotoPageViewModel viewer, string photoId)
        {
            // All conditions must hold at once: details are loaded for that photo, loading has
            // finished, and the photo at CurrentPosition is the same one. This keeps tests from
            // reading captions or tags while the viewer is between two photos.
            var info = viewer.SelectedPhotoInformation;
            return info != null && info.CurrentPhoto != null && info.CurrentPhoto.PhotoId == photoId && !viewer.IsLoading && viewer.Photos[viewer.CurrentPosition].PhotoId == photoId;
        }

        private static AlbumListVm AlbumsOf(Handset phone, string userId, bool refresh = true)
        {
            // A new AlbumListVm is built on each call. refresh defaults to true; one test passes
            // false to check that even the list loaded without refresh drops a removed album.
            var albums = new AlbumListVm { UserId = userId };
            Handset.Dispatcher.Invoke(() => albums.Load(refresh));
            phone.Settle();
            return albums;
        }

        [Fact]
        public void NewAlbumGetsAnUploadedPhotoAndIsListedWithItAsCover()
        {
            var phone = SignedIn();
            var album = NewAlbumWithPhotos(phone, "Beach day", "First swim");

            Assert.Equal("Beach day", album.Album.Name);
            Assert.Equal("First swim", Assert.Single(album.Photos).Caption);
            // A file named Broken.gif with other bytes is offered next. Its upload must fail, so
            // the album keeps one photo and the server keeps one row.
            var gif = Path.Combine(PhoneData.Folder, "Broken.gif");
            File.WriteAllBytes(gif, new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 1, 2, 3, 4, 5, 6 });
            PhotoChooserTask.NextPhoto = gif;
            phone.Call("AddPhoto", "Broken");
            Assert.Equal("First swim", Assert.Single(album.Photos).Caption);
            Assert.Single(Rows("SELECT pid FROM photo WHERE album_object_id = '" + album.Album.AlbumId + "'"));
            // The listed album must count 1, and its thumbnail must equal the uploaded photo's
            // large thumbnail, so that photo is the cover.
            var listed = AlbumsOf(phone, "100001").Albums.Single(a => a.Name == "Beach day");
            Assert.Equal(1, listed.Count);
            Assert.Equal(album.Photos[0].PhotoThumbnailUriLarge, listed.AlbumThumbnailUri);

            // Reopening NewAlbum with the album's id and current values edits the album. Saving
            // the new name must rename that album's row.
            phone.Open("/Views/NewAlbum.xaml?id=" + album.Album.AlbumId + "&name=Beach%20day&description=&placename=");
            phone.Call("Name", "Beach week");
            phone.Call("Save");
            Assert.Equal("Beach week", (string)Assert.Single(Rows("SELECT name FROM album WHERE object_id = '" + album.Album.AlbumId + "'"))["name"]);
        }

        [Fact]
        public void PhotoViewerStepsThroughTheAlbumAndLikesCommentsTagsSavesAndShares()
        {
            var phone = SignedIn();
            phone.Open("/Views/Photo.xaml?PhotoId=520003&AlbumId=510001&UserId=100001");
            var viewer = (PhotoPageViewModel)phone.ViewModel;
            // The viewer opens on 520003 in album 510001. Until waits for at least three photos
            // and for Shows, since loading goes on after Open.
            TestPhone.Until(phone, () => viewer.Photos != null && viewer.Photos.Count >= 3 && Shows(viewer, "520003"));
            Assert.Equal("Larches turning gold", viewer.Caption);
            Assert.Equal("520003", viewer.SelectedPhotoInformation.CurrentPhoto.PhotoId);
            // Only ids starting with 52000 are compared, so other photos in the album do not
            // affect the check; these three must appear in this order.
            Assert.Equal(new[] { "520001", "520002", "520003" }, viewer.Photos.Select(p => p.PhotoId).Where(id => id.StartsWith("52000")));

            // CurrentPosition takes the index as a string. The index is looked up from the id, so
            // the test does not depend on where the photo sits in the list.
            phone.Call("CurrentPosition", viewer.Photos.IndexOf(viewer.Photos.First(p => p.PhotoId == "520002")).ToString());
            TestPhone.Until(phone, () => Shows(viewer, "520002"));
            Assert.Equal("Casey at the top", viewer.Caption);
            Assert.Equal("Casey Rivera", Assert.Single(viewer.SelectedPhotoInformation.Tags).Text);
            phone.Call("CurrentPosition", viewer.Photos.IndexOf(viewer.Photos.First(p => p.PhotoId == "520003")).ToString());
            TestPhone.Until(phone, () => Shows(viewer, "520003"));

            // After one like, AlreadyLiked must be true and the string LikeCount must read "1".
            phone.Call("LikeOrUnlikePhoto");
            Assert.True(viewer.AlreadyLiked);
            Assert.Equal("1", viewer.LikeCount);
            // PostComment is first called with no text. CanPost must still be true afterwards, and
            // only the second call, made after the text is set, adds the single comment.
            phone.Call("PostComment");
            Assert.True(viewer.CanPost);
            phone.Call("SelectedPhotoInformation.NewCommentText", "Those colours!");
            phone.Call("PostComment");
            Assert.Equal("Those colours!", Assert.Single(viewer.Comments).Message);
            // TagFriend takes the friend id and two position values as strings. The tag shows up
            // later, hence the Until.
            phone.Call("TagFriend", "100004", "30", "40");
            TestPhone.Until(phone, () => viewer.SelectedPhotoInformation.Tags.Any());
            Assert.Equal("Devon Patel", Assert.Single(viewer.SelectedPhotoInformation.Tags).Text);
            // MakeProfilePicture must write the photo into profile_pid as "100001_520003", the
            // user id joined to the photo id.
            phone.Menu("MakeProfilePicture");
            Assert.Equal("100001_520003", (string)Rows("SELECT profile_pid FROM user WHERE uid = 100001")[0]["profile_pid"]);

            // Save and Share each add one saved picture, so the count grows by two. Sharing must
            // also launch a ShareUI entry that names the last saved file.
            int saved = PhoneStore.SavedPictures.Count;
            phone.Menu("SavePhoto");
            phone.Menu("SharePhoto");
            Assert.Equal(saved + 2, PhoneStore.SavedPictures.Count);
            Assert.Contains(PhoneStore.Launched, entry => entry.StartsWith("ShareUI") && entry.Contains(Path.GetFileName(PhoneStore.SavedPictures.Last())));

            // With UserId repeated in the route, Open must return null, yet a new viewer still
            // replaces the old one and shows the same photo.
            Assert.Null(phone.Open("/Views/Photo.xaml?PhotoId=520003&AlbumId=510001&UserId=100001&UserId=100001"));
            var again = (PhotoPageViewModel)phone.ViewModel;
            Assert.NotSame(viewer, again);
            TestPhone.Until(phone, () => Shows(again, "520003"));
            Assert.Equal("Larches turning gold", again.Caption);

            phone.Open("/Views/Photo.xaml?PhotoId=100001_599999&UserId=100001");
            // Opening a photo id that was never created must end with the previous viewer still
            // current.
            TestPhone.Until(phone, () => phone.ViewModel == again);
            Assert.Same(again, phone.ViewModel);
        }

        [Fact]
        public void AlbumPageShowsAPageOfPhotosAtATimeInRowsOfThree()
        {
            var phone = SignedIn();
            // Album 510004 of user 100002 holds 26 photos. The first page brings 24, shown as 8
            // rows of three. NextPage adds the last 2, which sets HasMore to false and leaves a
            // final row of 2.
            phone.Open("/Views/Album.xaml?AlbumId=510004&UserId=100002");
            var album = (AlbumPageVm)phone.ViewModel;
            Assert.Equal(24, album.Photos.Count);
            Assert.True(album.HasMore);
            Assert.Equal(8, album.GroupedPhotos.Count);

            phone.Call("NextPage");
            Assert.Equal(26, album.Photos.Count);
            Assert.False(album.HasMore);
            Assert.Equal(2, album.GroupedPhotos.Last().Count);
            Assert.Equal(26, album.GroupedPhotos.Sum(row => row.Count));
        }

        [Fact]
        public void DeletingAPhotoLeavesTheNextPageWithoutRepeats()
        {
            var phone = SignedIn();
            var album = NewAlbumWithPhotos(phone, "Trail markers");
            var uploaded = new TaskCompletionSource<Exception>();
            // Uploads 25 JPEGs straight to the new album. The callback passes its exception to the
            // TaskCompletionSource, and waiting on Result must give null.
            FacebookData.Current.UploadFile<Facebook.Models.Photo>(album.Album.AlbumId + "/photos", null, new Queue<byte[]>(Enumerable.Repeat(Jpeg, 25)), "image/jpeg", (p, e, h) => uploaded.SetResult(e));
            Assert.Null(uploaded.Task.Result);
            Handset.Dispatcher.Invoke(() => album.Load(true));
            phone.Settle();
            // Reloading brings the first page of 24. After index 0 is removed, 23 are shown and 24
            // remain on the server, so NextPage must add only the one missing photo: 24 distinct
            // ids, no repeats.
            Assert.Equal(24, album.Photos.Count);
            phone.Call("RemovePhoto", "0");
            phone.Call("NextPage");
            Assert.Equal(24, album.Photos.Select(p => p.PhotoId).Distinct().Count());
            Assert.Equal(24, album.Photos.Count);
        }

        [Fact]
        public void PhotosOfAUserAreThePhotosTheyAreTaggedIn()
        {
            var phone = SignedIn();
            phone.Open("/Views/PhotosOfX.xaml?UserId=100001&UserName=Alex%20Morgan");
            // The list opened for 100001 must include a photo that user is tagged in.
            Assert.Contains(((AlbumPageVm)phone.ViewModel).Photos, p => p.Caption == "Sunset from the ridge");
        }

        [Fact]
        public void DeletingTheLastPhotoInTheViewerShowsTheOneBeforeAndDeletingTheAlbumGoesBack()
        {
            var phone = SignedIn();
            var album = NewAlbumWithPhotos(phone, "Garage sale", "Lamp", "Chair", "Rug");
            var albumId = album.Album.AlbumId;
            var chair = album.Photos.First(p => p.Caption == "Chair");

            // Removing Rug leaves Lamp and Chair. Chair, now the last photo, is opened in the
            // viewer.
            phone.Call("RemovePhoto", album.Photos.IndexOf(album.Photos.First(p => p.Caption == "Rug")).ToString());
            Assert.DoesNotContain(album.Photos, p => p.Caption == "Rug");

            phone.Open("/Views/Photo.xaml?PhotoId=" + chair.PhotoId + "&AlbumId=" + albumId + "&UserId=100001");
            var viewer = (PhotoPageViewModel)phone.ViewModel;
            TestPhone.Until(phone, () => viewer.Photos != null && viewer.Photos.Count == 2 && Shows(viewer, chair.PhotoId));
            Assert.Equal(new[] { "Lamp", "Chair" }, viewer.Photos.Select(p => p.Caption));
            Assert.Equal("Chair", viewer.SelectedPhotoInformation.Caption);
            // Deleting the last photo must move the viewer to the one before it, Lamp, with the
            // list down to one.
            phone.Menu("DeletePhoto");
            TestPhone.Until(phone, () => viewer.Photos.Count == 1 && Shows(viewer, viewer.Photos[0].PhotoId));
            Assert.Equal("Lamp", Assert.Single(viewer.Photos).Caption);
            Assert.Equal("Lamp", viewer.SelectedPhotoInformation.Caption);

            // Back returns to the album page, whose view model must also have dropped Chair.
            phone.Back();
            Assert.Equal("Lamp", Assert.Single(((AlbumPageVm)phone.ViewModel).Photos).Caption);
            Assert.Contains(AlbumsOf(phone, "100001").Albums, a => a.AlbumId == albumId);
            // RemoveAlbum must leave the album page and delete the album's photo rows. The album
            // must also be gone from a list loaded without refresh.
            phone.Call("RemoveAlbum");
            Assert.IsNotType<Views.Album>(phone.Page);
            Assert.Empty(Rows("SELECT pid FROM photo WHERE album_object_id = '" + albumId + "'"));
            Assert.DoesNotContain(AlbumsOf(phone, "100001", false).Albums, a => a.AlbumId == albumId);
        }

        [Fact]
        public void RefreshInTheViewerLoadsTheCommentsLikesAndTagsInOneQuery()
        {
            var phone = SignedIn();
            phone.Open("/Views/Photo.xaml?PhotoId=520004&UserId=100003");
            var viewer = (PhotoPageViewModel)phone.ViewModel;
            TestPhone.Until(phone, () => Shows(viewer, "520004"));
            var loaded = viewer.SelectedPhotoInformation;
            phone.Menu("Refresh");
            // Refresh must replace SelectedPhotoInformation with a new object. Also waiting for
            // tags makes sure the replacement has fully arrived before the comments, likes and
            // tags are read.
            TestPhone.Until(phone, () => viewer.SelectedPhotoInformation != loaded && viewer.SelectedPhotoInformation.Tags.Any());
            var info = viewer.SelectedPhotoInformation;
            Assert.Equal("Wow, what a view.", Assert.Single(info.Comments).Message);
            Assert.Contains(info.Likes, l => l.From.Name == "Blair Chen");
            Assert.Contains(info.Tags, t => t.Text == "Alex Morgan");
        }

        /// <summary>
        /// Tries an unknown album id, and album 510004 requested with UserId 100001 rather than
        /// 100002 as in the paging test. Both must give the unable-to-load status, no photos and a
        /// null Album.
        /// </summary>
        [Theory]
        [InlineData("/Views/Album.xaml?AlbumId=519999&UserId=100001")]
        [InlineData("/Views/Album.xaml?AlbumId=510004&UserId=100001")]
        public void AnAlbumThatCannotBeSeenShowsUnableToLoad(string route)
        {
            var phone = SignedIn();
            phone.Open(route);
            var album = (AlbumPageVm)phone.ViewModel;
            Assert.Equal(StringLibrary.MessageUnableToLoadPhoto, album.Status);
            Assert.Empty(album.Photos);
            Assert.Null(album.Album);
        }
    }
}
