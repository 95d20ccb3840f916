/*
 * Searches for places near the device's current location, and creates new places. LoadInternal
 * picks a nearby-places or text-search FQL multiquery sized by lastLimit, and UpdatePlaces joins
 * the place and page results and publishes them through SearchResults on the UI thread. The
 * SearchResults setter then asks Bing Maps for pin positions, which become MapItems. Those
 * positions are computed against the map size that LoadMapData stored, so LoadMapData must run
 * before pins can appear. Paging asks again for all results with a limit that grows by 25 each
 * time, rather than using an offset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media.Imaging;
using Facebook.Api;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.Utils;
using Microsoft.Phone.Shell;

namespace Facebook.ViewModels
{
	public class PlacesSearchVm : LoadableViewModel
	{
		private const int PageSize = 25;
		private bool hasMore;
		private ObservableCollection<Place> searchResults = new ObservableCollection<Place>();
		private string query;
		/// <summary>
		/// Count of results the next query asks for: 25, then 50, 75 and so on as NextPage runs.
		/// </summary>
		private int lastLimit;
		/// <summary>
		/// Query text of the last load attempt, used to skip asking for the same search again.
		/// </summary>
		private string lastQuery;
		private bool loadedData;
		private BitmapImage mapbackImage;
		private BitmapImage mapforeImage;
		/// <summary>
		/// Background map size in pixels; zero until LoadMapData runs, and pins are only requested
		/// once both are nonzero.
		/// </summary>
		private int mapHeight;
		private int mapWidth;
		private GeoCoordinate location;
		private List<MapItem> mapItems;

		public void CreatePlace(string name, string description, Coordinates location, Address address, Action<bool, string, bool, List<SimilarPlace>> onComplete)
		{
			// Sends an empty override list, which is still serialized as the override_ids
			// parameter.
			CreatePlace(name, description, location, address, new List<string>(), onComplete);
		}

		public void CreatePlace(string name, string description, Coordinates location, Address address, List<string> overrideIds, Action<bool, string, bool, List<SimilarPlace>> onComplete)
		{
			FacebookData.Current.Post("places.create", new Dictionary<string, string>
			{
				{"name", name},
				{"description", description},
				{"coords", FacebookData.Current.Serialize(location)},
				{"address", FacebookData.Current.Serialize(address)},
				{"override_ids", FacebookData.Current.Serialize(overrideIds)}
			},
			(StringResponse response, Exception error, bool handledError) => OnPlaceCreated(response, error, handledError, onComplete)

			);

		}

		private void OnPlaceCreated(StringResponse response, Exception error, bool handledError, Action<bool, string, bool, List<SimilarPlace>> onComplete)
		{
			if (onComplete == null)
			{
				// A null callback becomes a no-op, so every branch below can invoke it without
				// checks.
				onComplete = (result, id, h, places) => { };
			}

			if (error == null)
			{
				try
				{
					// On success the callback gets true and response.Result as its id string, with
					// a null similar-places list, on the UI thread.
					Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(true, response.Result, handledError, null));
				}
				catch (Exception ex)
				{
					Log.Write(ex.ToString());
				}
			}
			else
			{
				var apiEx = error as FacebookRestException;
				// Error code "2406" has its ErrorData parsed as SimilarPlacesErrorData, and that
				// list reaches the callback with success false.
				if (apiEx != null && apiEx.ErrorCode == "2406")
				{
					try
					{
						var errorData = JSONHelper.DeserializeObject<SimilarPlacesErrorData>(apiEx.ErrorData);
						Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, null, handledError, errorData.SimilarPlaces));
					}
					catch (Exception ex)
					{
						// If parsing fails, the callback is still invoked with false and a null
						// list.
						Log.Write(ex.ToString());
						Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, null, handledError, null));
					}
				}
				else
				{
					Log.Write(error.ToString());
					Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, null, handledError, null));
				}
			}
		}

		public Visibility AddNewPlaceVisibility
		{
			// The add-place button stays hidden until UpdatePlaces has completed at least once,
			// since that sets LoadedData.
			get { return AllowAddNewPlace && LoadedData ? Visibility.Visible : Visibility.Collapsed; }
		}

		public string AddPlaceText
		{
			get
			{
				var text = StringLibrary.LabelPlacesAddNewPlace;
				if (!string.IsNullOrWhiteSpace(query))
				{
					// With Query "cafe", the named label is formatted with "cafe"; a blank or
					// whitespace query keeps the generic label.
					text = string.Format(StringLibrary.LabelPlacesAddNewPlaceWithName, query);
				}

				return text;
			}
		}

		public bool AllowAddNewPlace { get; set; }

		public bool HasMore
		{
			get { return hasMore; }
			set
			{
				if (value != hasMore)
				{
					hasMore = value;
					RaisePropertyChanged(() => HasMore);
				}
			}
		}

		public bool IsFullRefresh { get; set; }

		public BitmapImage MapBackgroundImage
		{
			get { return mapbackImage; }
			set
			{
				if (value != mapbackImage)
				{
					mapbackImage = value;
					RaisePropertyChanged(() => MapBackgroundImage);
				}
			}
		}

		public BitmapImage MapForegroundImage
		{
			get { return mapforeImage; }
			set
			{
				if (value != mapforeImage)
				{
					mapforeImage = value;
					RaisePropertyChanged(() => MapForegroundImage);
				}
			}
		}

		public List<MapItem> MapItems
		{
			get { return mapItems; }
			set
			{
				if (value != mapItems)
				{
					mapItems = value;
					RaisePropertyChanged(() => MapItems);
				}
			}
		}

		public bool OnlyListNearby { get; set; }

		public string Query
		{
			get { return query; }
			set
			{
				if (query != value)
				{
					query = value;
					// Only AddPlaceText is announced, because it is the property built from the
					// query.
					RaisePropertyChanged(() => AddPlaceText);
				}
			}
		}

		public ObservableCollection<Place> SearchResults
		{
			get { return searchResults; }
			set
			{
				if (value != searchResults)
				{
					// Taken when the current collection is null (UpdatePlaces sets it so), so the
					// new instance is bound and announced.
					if (searchResults == null)
					{
						searchResults = value;
						RaisePropertyChanged(() => SearchResults);
					}
					else
					{
						//we don't want to toast everything, so we add or subtract the ones that are different and replace in the collection
						if (value == null)
						{
							value = new ObservableCollection<Place>();
						}

						// Items are matched by count only, not compared. With 25 shown and 50
						// given, items 25 to 49 are appended. Items at shared indices keep the old
						// objects.
						for (int i = searchResults.Count; i < value.Count; i++)
						{
							searchResults.Add(value[i]);
						}

						if (searchResults.Count > value.Count)
						{
							// Removal runs from the end so that RemoveAt doesn't shift indices
							// still to be removed; 50 shown and 25 given removes 49 down to 25.
							for (int i = searchResults.Count - 1; i >= value.Count; i--)
							{
								searchResults.RemoveAt(i);
							}
						}
					}

					if (searchResults != null)
					{
						Status = string.Empty;

						// Pins are only requested when there are results, a known location and a
						// stored map size.
						if (searchResults.Count > 0 && LocationService.Current.HasLocation && mapHeight != 0 && mapWidth != 0)
						{
							location = LocationService.Current.Location;
							new BingMapsApi().GetPushPinPositions(searchResults.ToList(), location, mapHeight, mapWidth,
																  (response, ex) =>
																  {
																	  if (ex == null)
																	  {
																		  List<BingAPIPushPin> bpins = null;
																		  // Only the first resource of the first resource set
																		  // is read for pins.
																		  if (response.ResourceSets != null && response.ResourceSets.Count > 0 && response.ResourceSets[0].Resources != null && response.ResourceSets[0].Resources.Count > 0)
																		  {
																			  var resource = response.ResourceSets[0].Resources[0];
																			  bpins = resource.PushPins;
																		  }

																		  if (bpins != null && bpins.Count > 0)
																		  {
																			  var items = new List<MapItem>();
																			  for (int i = 0; i < bpins.Count; i++)
																			  {
																				  //in case things somehow went out of sync, we want this to be what it is
																				  if (i < searchResults.Count)
																				  {
																					  var bpin = bpins[i];
																					  var place = searchResults[i];
																					  var item = new MapItem
																					  {
																						  X = bpin.Anchor.X,
																						  Y = bpin.Anchor.Y,
																						  ImageURL = new Uri(place.PictureUrl, UriKind.Absolute),
																						  Coordinates = place.Coordinates,
																						  Name = place.Name
																					  };

																					  items.Add(item);
																				  }
																			  }

																			  // MapItems is only replaced when pins came back, so
																			  // an empty reply leaves the previous pins shown.
																			  MapItems = items;
																		  }
																	  }
																	  else
																	  {
																		  Log.Write(ex.ToString());
																	  }
																  });
						}
					}
				}
			}
		}

		private bool LoadedData
		{
			get { return loadedData; }
			set
			{
				if (value != loadedData)
				{
					loadedData = value;
					// AddNewPlaceVisibility is derived from LoadedData, so it is announced here.
					RaisePropertyChanged(() => AddNewPlaceVisibility);
				}
			}
		}

		public override void Load(bool isRefresh)
		{
			// A refresh or a limit below one page resets the limit to one page.
			if (isRefresh || lastLimit < PageSize)
			{
				lastLimit = PageSize;
				// Assigning the same instance leaves the setter's comparison false, so nothing is
				// rebound or re-pinned.
				SearchResults = SearchResults ?? new ObservableCollection<Place>(); //don't want to toast the page
			}
			LoadInternal(isRefresh);
		}

		public override void UnwireEventHandlers()
		{
		}

		public void LoadMapData(int heightForeground, int widthForeground, int heightBackground, int widthBackground)
		{
			// Only the background size is kept, because pin positions are computed against the
			// background map.
			mapHeight = heightBackground;
			mapWidth = widthBackground;
			if (LocationService.Current.HasLocation)
			{
				location = LocationService.Current.Location;
				// Both images defer creation and decode off the UI thread; only the requested
				// sizes differ.
				var background = new BitmapImage()
				{
					CreateOptions = BitmapCreateOptions.DelayCreation | BitmapCreateOptions.BackgroundCreation,
					UriSource = LocationService.Current.GetMapImage(location, heightBackground, widthBackground)
				};

				var foreground = new BitmapImage()
				{
					CreateOptions = BitmapCreateOptions.DelayCreation | BitmapCreateOptions.BackgroundCreation,
					UriSource = LocationService.Current.GetMapImage(location, heightForeground, widthForeground)
				};

				MapBackgroundImage = background;
				MapForegroundImage = foreground;
			}
		}

		public void NextPage()
		{
			if (HasMore)
			{
				// The next page asks again for everything with a larger limit (25 to 50).
				// isRefresh passes the same-query guard, while isPaginating keeps IsFullRefresh
				// false.
				lastLimit += PageSize;
				LoadInternal(true, true);
			}
		}

		public void UpdateLocationService()
		{
			// Loads only when the location status text would differ from the one shown.
			if (GetLocationStatusString() != Status)
			{
				LoadInternal(false);
			}
		}

		private Place FillOutPlace(Place place, Page page)
		{
			if (page == null)
			{
				return place;
			}
			place.Location = page.Location;
			place.FanCount = page.FanCount;
			place.Visitors = page.Visitors;
			return place;
		}

		private double GetDistanceFromPlace(GeoCoordinate currentPosition, Place place)
		{
			// Distance is in meters; UpdatePlaces compares it against 3000.
			return currentPosition.GetDistance(place.Coordinates.Latitude, place.Coordinates.Longitude); //in meters
		}

		private string GetLocationStatusString()
		{
			var s = string.Empty;
			if (!LocationService.Current.HasLocation)
			{
				// An empty result means a location is available; otherwise the message depends on
				// whether sensors are enabled.
				s = LocationService.Current.SensorsEnabled ? StringLibrary.MessageNoGpsSignal : StringLibrary.MessageGpsDisabled;
			}
			return s;
		}

		private List<Place> JoinQueryResults(List<object> results)
		{
			// The multiquery results are taken as places first, then pages.
			var places = (List<Place>)results[0];
			var pages = (List<Page>)results[1];

			// A left outer join on Id equal to PageId. A place with no page passes through
			// unchanged; a place matching two pages appears twice as the same object.
			return places.GroupJoin(pages, p => p.Id, d => d.PageId, (p, joinedPages) => new { p, joinedPages })
					   .SelectMany(a => a.joinedPages.DefaultIfEmpty(), (a, joinedPage) => FillOutPlace(a.p, joinedPage))
					   .ToList();
		}

		private void LoadInternal(bool isRefresh, bool isPaginating = false)
		{
			//don't reload if it's the same results
			//reload regardless if it is a refresh
			if ((lastQuery != null && Query == lastQuery && !isRefresh) || IsLoading)
			{
				return;
			}

			// Status and lastQuery are set before the location check, so even a no-location
			// attempt is remembered.
			Status = GetLocationStatusString();
			lastQuery = Query;
			if (!LocationService.Current.HasLocation)
			{
				return;
			}

			// An empty query lists nearby places; any other text searches, and both are capped at
			// lastLimit.
			var multiqueries = string.IsNullOrEmpty(Query)
								? FqlQueries.GetNearbyPlaces(LocationService.Current.Location, lastLimit)
								: FqlQueries.SearchNearbyPlaces(LocationService.Current.Location, Query, lastLimit);
			IsLoading = true;
			IsFullRefresh = isRefresh && !isPaginating;
			RaisePropertyChanged(() => IsFullRefresh);
			FacebookData.Current.Multiquery(multiqueries, UpdatePlaces, null);
		}

		private void UpdatePlaces(List<object> results, Exception error)
		{
			IsLoading = false;
			LoadedData = true;

			if (error == null)
			{
				try
				{
					var places = JoinQueryResults(results);

					// HasMore turns false only when a load that isn't a full refresh returns as
					// many places as are shown: limit 50 but still 37 results. The count is taken
					// before any nearby filtering.
					if (SearchResults != null && places != null && SearchResults.Count == places.Count && !IsFullRefresh)
					{
						HasMore = false;
					}
					else
					{
						HasMore = true;
					}
					Deployment.Current.Dispatcher.BeginInvoke(() =>
					{
						if (OnlyListNearby)
						{
							// With OnlyListNearby set and a location known, places more than 3000
							// meters away are dropped.
							places = (LocationService.Current.HasLocation ? places.Where(p => GetDistanceFromPlace(LocationService.Current.Location, p) <= 3000d).ToList() : places);
						}

						//when the entire collection gets replaced, listboxes scroll back to top...whereas addition/removal updates animate the list instead
						SearchResults = null;
						// Assigning null first sends the new collection through the setter's
						// replace path instead of the merge.
						SearchResults = new ObservableCollection<Place>(places);
					});
				}
				catch (Exception ex)
				{
					Log.Write(ex.ToString());
					DataLoadFailed = true;
				}
			}
			else
			{
				// Both branches flag the failure; only the empty-list case logs the error.
				if (SearchResults == null || !SearchResults.Any())
				{
					Log.Write(error.ToString());
					DataLoadFailed = true;
				}
				else
				{
					DataLoadFailed = true;
				}
			}
			// The reset can run before the dispatched list update, since that update was only
			// queued.
			IsFullRefresh = false;
			RaisePropertyChanged(() => IsFullRefresh);
		}
	}
}
