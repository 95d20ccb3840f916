/*
 * Covers places and notes with location access allowed: SignedIn signs in and turns on
 * AllowLocationAccess before each test. Place tests search, open details, check in with a photo,
 * flag, and split friends' check-ins by distance, moving GeoCoordinateWatcher.StandInLocation
 * where a test needs another position and restoring it in finally. Note tests read one note, add
 * one, and page through the list, comparing counts with rows from Rows.
 */
using System;
using System.Device.Location;
using System.IO;
using System.Linq;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.ViewModels;
using Facebook.Views;
using Microsoft.Phone.Tasks;
using Newtonsoft.Json.Linq;
using Phone.Stubs;
using PhoneHost;
using Xunit;

using static Facebook.Tests.TestPhone;

namespace Facebook.Tests
{
    /// <summary>Places (friends' check-ins, search, detail, check-in, new place) and notes on the seeded stand-in.</summary>
    public class PlacesNotesTests
    {
        /// <summary>
        /// Always signs in, then allows location access on the settings page, leaving the phone on
        /// that page.
        /// </summary>
        private static Handset SignedIn()
        {
            var phone = TestPhone.Resume();
            TestPhone.SignIn(phone);
            phone.Open("/Views/AppSettings/LocationServices.xaml");
            phone.Call("AllowLocationAccess", "true");
            return phone;
        }

        [Fact]
        public void PlaceIsFoundOnTheMapOpenedCheckedInWithAPhotoAndFlagged()
        {
            var phone = SignedIn();
            phone.Open("/Views/Places.xaml?IsCheckInMode=true");
            // Query and then Load(true) in check-in mode. "diner" must match one place, 200011,
            // shown as one map pin.
            phone.Call("Query", "diner");
            phone.Call("Load", "true");
            var search = (PlacesSearchVm)phone.ViewModel;
            Assert.Equal("200011", search.SearchResults.Single().Id);
            var pin = search.MapItems.Single();
            Assert.Equal("Needle Point Diner", pin.Name);
            Assert.True(pin.X > 240 && pin.Y < 400, "the diner lies north-east of the phone, the map's centre");

            phone.Open("/Views/PlaceDetail.xaml?id=200011");
            var detail = (PlaceDetailVm)phone.ViewModel;
            Assert.Equal("Needle Point Diner", detail.Place.Name);
            Assert.Contains(detail.UsersHereNow, u => u.UserId == "100004");
            // Opening the detail records the phone's position: the last_location latitude of me()
            // must equal the latitude of GeoCoordinateWatcher.StandInLocation.
            var sent = Rows("SELECT last_location FROM user WHERE uid = me()")[0]["last_location"];
            Assert.Equal(GeoCoordinateWatcher.StandInLocation.Latitude, (double)sent["latitude"]);

            // A small temp file is picked through PhotoChooserTask and added before the check-in
            // is posted.
            var photo = Path.GetTempFileName();
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 });
            phone.Open("/Views/PlaceCheckIn.xaml");
            PhotoChooserTask.NextPhoto = photo;
            phone.Call("AddPhoto");
            phone.Call("PostCheckin", "Second breakfast");

            // Posting returns to PlaceDetail. The same detail view model must now list 100001 as
            // here, hold the check-in whose message was stored, and mark its one preview image as
            // posted.
            Assert.IsType<PlaceDetail>(phone.Page);
            Assert.Contains(detail.UsersHereNow, u => u.UserId == "100001");
            Assert.Equal("Second breakfast", (string)Rows("SELECT message FROM checkin WHERE checkin_id = " + detail.CheckIn.CheckinId)[0]["message"]);
            Assert.True(detail.PreviewImages.Single().Posted);

            // The flag "Closed" must be stored as "closed" together with the user's id.
            phone.Call("Flag", "Closed");
            Assert.Contains(Rows("SELECT flag, uid FROM place_flag WHERE page_id = 200011"), r => (string)r["flag"] == "closed" && (string)r["uid"] == "100001");
        }

        [Fact]
        public void PlaceMapShowsTheStandInsMapImageAndItsDirectionsLeadToThePlace()
        {
            var phone = SignedIn();
            phone.Open("/Views/PlaceDetail.xaml?id=200011");
            phone.Open(Facebook.Common.Constants.Pages.PlaceMap);
            var map = ((PlaceDetailVm)phone.ViewModel).MapImage;
            // Until waits for the map bitmap to get a width. Its URI must carry a Road segment
            // with the place's coordinates.
            Until(phone, () => map.PixelWidth > 0);
            Assert.Contains("/Road/47.6212,-122.3481/", map.UriSource.ToString());

            // Directions must launch an entry ending with the place name and coordinates.
            phone.Call("Directions");

            Assert.EndsWith(" to Needle Point Diner (47.6212, -122.3481)", PhoneStore.Launched.Last());
        }

        [Theory]
        [InlineData(47.6205, -122.3493, new[] { "590001", "590011" }, new[] { "590012" })]
        [InlineData(45.5231, -122.6765, new[] { "590012" }, new[] { "590001", "590011" })]
        public void FriendsCheckinsSplitWithinThreeKilometresOfThePhone(double latitude, double longitude, string[] near, string[] far)
        {
            var phone = SignedIn();
            var before = GeoCoordinateWatcher.StandInLocation;
            GeoCoordinateWatcher.StandInLocation = new GeoCoordinate(latitude, longitude);
            try
            {
                phone.Open("/Views/Places.xaml");
                phone.Call("Load", "true");
                var places = (PlacesPageVm)phone.ViewModel;
                Assert.Subset(places.NearbyCheckins.Select(c => c.Id).ToHashSet(), near.ToHashSet());
                Assert.Subset(places.ElsewhereCheckins.Select(c => c.Id).ToHashSet(), far.ToHashSet());
                Assert.Equal(places.AllCheckins.Count, places.NearbyCheckins.Count + places.ElsewhereCheckins.Count);
                Assert.Equal("Emery Walsh", places.AllCheckins.Single(c => c.Id == "590012").ActorName);
            }
            finally
            {
                // Restored in finally, so later tests see the original position even when an
                // assert fails.
                GeoCoordinateWatcher.StandInLocation = before;
            }
        }

        [Fact]
        public void CheckinFartherThanThreeKilometresIsNotSent()
        {
            var phone = SignedIn();
            phone.Open("/Views/PlaceCheckIn.xaml?id=200012");
            // 200012 is farther than three kilometres away, so CheckinEnabled is false.
            // PostCheckin must then stay on the check-in page and write no row.
            Assert.False(((PlaceDetailVm)phone.ViewModel).CheckinEnabled);

            phone.Call("PostCheckin", "From afar");

            Assert.IsType<PlaceCheckIn>(phone.Page);
            Assert.Empty(Rows("SELECT checkin_id FROM checkin WHERE author_uid = me() AND page_id = 200012"));
        }

        [Fact]
        public void LockScreenStopsTheLocationAndDismissingItStartsItAgain()
        {
            var phone = SignedIn();
            phone.Open("/Views/Places.xaml");
            var places = (PlacesPageVm)phone.ViewModel;

            // While the screen is obscured, Load must find no nearby check-ins and report no GPS
            // signal. After it is dismissed, a new Load brings 590011 back.
            phone.Obscure(true);
            phone.Call("Load", "true");
            Assert.Empty(places.NearbyCheckins);
            Assert.Equal(StringLibrary.MessageNoGpsSignal, places.LoadingStatusNearby);

            phone.Obscure(false);
            phone.Call("Load", "true");
            Assert.Contains(places.NearbyCheckins, c => c.Id == "590011");
        }

        [Fact]
        public void NewPlaceNearASimilarOneIsHeldBackWithTheSimilarPlaces()
        {
            var phone = SignedIn();
            phone.Open("/Views/NewPlace.xaml?name=Needle");

            // A name close to an existing place must hold the new place back with one similar
            // place and no new row. A unique name, made with a Guid suffix, is created and opens
            // its detail page.
            phone.Call("AddPlace", "Needle Point", "Diner again", "400 Broad St", "Seattle");

            var page = Assert.IsType<NewPlace>(phone.Page);
            Assert.Single(page.SimilarPlaces);
            Assert.Empty(Rows("SELECT page_id FROM place WHERE name = 'Needle Point'"));

            phone.Call("AddPlace", "Kite Hill Tea " + Guid.NewGuid().ToString("N"), "Tea bar", "2 Mercer St", "Seattle");
            Assert.IsType<PlaceDetail>(phone.Page);
            Assert.StartsWith("Kite Hill Tea", ((PlaceDetailVm)phone.ViewModel).Place.Name);
        }

        [Fact]
        public void NoteIsReadAndANewNoteIsListed()
        {
            var phone = SignedIn();
            phone.Open("/Views/NoteDetail.xaml?id=540001");
            // The detail page keeps the note's HTML, while the notes list shows the same note with
            // the tags removed.
            Assert.Equal("<p>Bear canister, microspikes, water filter, <b>extra socks</b>.</p>", ((NoteDetailPageVm)phone.ViewModel).Note.Content);

            var subject = "Gear check " + Guid.NewGuid().ToString("N");
            phone.Open("/Views/Notes.xaml");
            phone.Open("/Views/NewNote.xaml");
            // Save must return to the Notes page opened just before. The new note is looked for
            // after NextPage.
            phone.Call("Save", subject, "Stove, fuel, lighter");

            Assert.IsType<Notes>(phone.Page);
            phone.Call("NextPage");
            Assert.Contains(((NotesPageVm)phone.ViewModel).Notes, n => n.Title == subject && n.Content == "Stove, fuel, lighter");
        }

        [Fact]
        public void NotesComeAPageAtATimeUntilNoneAreLeft()
        {
            var phone = SignedIn();
            phone.Open("/Views/Notes.xaml");
            phone.Call("Load", "true");
            var notes = (NotesPageVm)phone.ViewModel;
            // The first page holds 25 notes. After NextPage the count must equal all of me()'s
            // note rows and exceed 25, with HasMore false.
            Assert.Equal(25, notes.Notes.Count);
            Assert.True(notes.HasMore);
            Assert.Equal("Bear canister, microspikes, water filter, extra socks.", notes.Notes.Single(n => n.NoteId == "540001").Content);

            phone.Call("NextPage");

            Assert.Equal(Rows("SELECT note_id FROM note WHERE uid = me()").Count, notes.Notes.Count);
            Assert.True(notes.Notes.Count > 25);
            Assert.False(notes.HasMore);
        }
    }
}
