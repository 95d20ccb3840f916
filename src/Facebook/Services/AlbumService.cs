/*
 * Builds FQL query text for album and photo views, runs it through FacebookData.Current and
 * reports the results to listeners. Load picks a path from its flags. Tagged-photo lookups for a
 * user, group or page send a single query whose results go to UpdatePhotosOfX. Album lookups build
 * a four-entry multiquery through GetQueries, and its results go to UpdateAlbum. Photos reach the
 * UI through PhotosUpdated, and failures through UpdateStatus.
 */
using System;
using System.Threading.Tasks;
using Facebook.Data;
using Facebook.Localization;
using Facebook.Models;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Facebook.Api;

namespace Facebook.Services
{
    public class AlbumService : ServiceBase
    {
        /// <summary>
        /// Columns fetched for every album row, shared by both multiquery builders so their Album
        /// entries return the same fields.
        /// </summary>
        private const string AlbumFieldList = "aid,owner,name,created,modified,description,location,size,link,type,object_id,cover_pid,photo_count";

        /// <summary>
        /// Raised with the loaded photos, plus the album when one was found; UpdatePhotosOfX raises
        /// it with no album set.
        /// </summary>
        public event EventHandler<ServiceEventArgs.PhotoUpdatedEventArgs> PhotosUpdated;

        /// <summary>
        /// Albums are matched by both owner and object id, so an id that belongs to another owner's
        /// album yields no Album row and therefore no photos from the #Album subquery.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPhotosByAlbumGraphId(string userId, string graphAlbumId)
        {
            // Album graph object id doesn't match user album friendly name as query, so work around
            string albumClause = string.Format("owner = {0} AND object_id = {1}", userId, graphAlbumId);
            return GetPhotosInternal(albumClause);
        }

        /// <summary>
        /// Finds the album through the photo whose link equals the given text, limited to albums
        /// owned by ownerId; the link is inserted between single quotes as an FQL string literal.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPhotosByPhotoLink(string ownerId, string link)
        {
            string albumClause = string.Format("aid in (SELECT aid FROM photo WHERE link = '{0}' and aid IN (SELECT aid FROM album WHERE owner = {1}))", link, ownerId);
            return GetPhotosInternal(albumClause);
        }

        /// <summary>
        /// Builds the multiquery for one photo object id: the album holding it, the photos to show,
        /// and that album's owner as either a user or a page.
        /// </summary>
        public static  List<FqlMultiQueryInfo> GetPhotosByPhotoId(string photoId, int limit)
        {
            var query = new List<FqlMultiQueryInfo>();

            var albumQuery = string.Format("SELECT {0} FROM album WHERE aid in (SELECT aid FROM photo WHERE object_id = {1})", AlbumFieldList, photoId);

            // Entries are added in the order Album, Photos, UserOwner, PageOwner, and UpdateAlbum
            // reads the results by index 0 to 3, so this order must be kept.
            query.Add(new FqlMultiQueryInfo
            {
                Key = "Album",
                Query = albumQuery,
                Type = typeof(List<Album>)
            });

            // With limit 1 only the photo itself is fetched, with no album-mates.
            if (limit==1)
            {
                var primaryQuery = string.Format("SELECT pid,aid,owner,src_small,src_big,src_big_height,src_big_width,link,caption,caption_tags,comment_info,like_info,can_tag,can_delete,created,modified,object_id,aid_cursor"
                                    + " FROM photo WHERE object_id = {0}"
                                    + " LIMIT {1}", photoId, limit);

                query.Add(new FqlMultiQueryInfo
                {
                    Key = "Photos",
                    Query = primaryQuery,
                    Type = typeof(List<Photo>)
                });
            }
            else
            {
                // Photos are matched three ways: the photo itself, photos sharing its
                // album_object_id, and photos whose aid is in the #Album result; with limit 50, at
                // most 50 rows come back.
                var primaryQuery = string.Format("SELECT pid,aid,owner,src_small,src_big,src_big_height,src_big_width,link,caption,caption_tags,comment_info,like_info,can_tag,can_delete,created,modified,object_id,aid_cursor FROM photo"
                                   + " WHERE object_id = {0} OR album_object_id in (SELECT album_object_id from photo where object_id= {0}) OR aid in (SELECT aid from #Album)"
                                   + " LIMIT {1}", photoId, limit);

                query.Add(new FqlMultiQueryInfo
                {
                    Key = "Photos",
                    Query = primaryQuery,
                    Type = typeof(List<Photo>)
                });
            }

            // #Album names the result of the entry keyed Album in the same multiquery. Both the
            // user and the page lookups run, and UpdateAlbum uses whichever returns a row.
            var ownerQuery = "SELECT uid, name FROM user WHERE uid in (SELECT owner FROM #Album)";
            query.Add(new FqlMultiQueryInfo
            {
                Key = "UserOwner",
                Query = ownerQuery,
                Type = typeof(List<User>)
            });

            var pageQuery = "SELECT page_id, name FROM page WHERE page_id in (SELECT owner FROM #Album)";
            query.Add(new FqlMultiQueryInfo
            {
                Key = "PageOwner",
                Query = pageQuery,
                Type = typeof(List<Page>)
            });
            return query;
        }

        /// <summary>
        /// Shared body for the album-clause lookups: the clause selects the album, and the photo,
        /// user and page entries all derive from #Album, in the same order as GetPhotosByPhotoId.
        /// </summary>
        private static List<FqlMultiQueryInfo> GetPhotosInternal(string albumClause)
        {
            var albumQuery = string.Format("SELECT {0} FROM album WHERE {1}", AlbumFieldList, albumClause);

            var photoQuery = "SELECT pid,aid,owner,src_small,src_big,src_big_height,src_big_width,link,caption,caption_tags,comment_info,like_info,can_tag,can_delete,created,modified,object_id" 
                             + " FROM photo WHERE album_object_id IN (SELECT object_id from #Album)"
                             + " LIMIT 1000";

            var ownerQuery = "SELECT uid, name FROM user WHERE uid in (SELECT owner FROM #Album)";
            var pageQuery = "SELECT page_id, name FROM page WHERE page_id in (SELECT owner FROM #Album)";

            var query = new List<FqlMultiQueryInfo>();

            query.Add(new FqlMultiQueryInfo
            {
                Key = "Album",
                Query = albumQuery,
                Type = typeof(List<Album>)
            });
            query.Add(new FqlMultiQueryInfo
            {
                Key = "Photos",
                Query = photoQuery,
                Type = typeof(List<Photo>)
            });
            query.Add(new FqlMultiQueryInfo
            {
                Key = "UserOwner",
                Query = ownerQuery,
                Type = typeof(List<User>)
            });
            query.Add(new FqlMultiQueryInfo
            {
                Key = "PageOwner",
                Query = pageQuery,
                Type = typeof(List<Page>)
            });
            return query;
        }

        /// <summary>
        /// Photos in which objectid is tagged, found through photo_tag subjects and ordered with
        /// the most recently modified first.
        /// </summary>
        private static string GetPhotosOfX(string objectid)
        {
            return string.Format("SELECT pid,aid,owner,src_small,src_big,src_big_height,src_big_width,link,caption,caption_tags,comment_info, like_info,created,modified,object_id" 
                + " FROM photo WHERE pid in (SELECT pid from photo_tag WHERE subject = {0}) ORDER BY modified DESC", objectid);
        }

        private static string GetPhotosForGroup(string groupId)
        {
            string query = string.Format(@"SELECT pid,aid,owner,src_small,src_big,src_big_height,src_big_width,link,caption,caption_tags,comment_info, like_info,created,modified,object_id 
                        FROM photo 
                        WHERE pid IN (SELECT pid FROM photo_tag WHERE subject={0}) ", groupId);
            return query;
        }

        public static string GetPhotosForPage(string pageId)
        {
            string query = string.Format(@"SELECT pid,aid,owner,src_small,src_big,src_big_height,src_big_width,link,caption,caption_tags,comment_info,like_info,can_tag,can_delete,created,modified,object_id 
                        FROM photo 
                        WHERE pid IN (SELECT pid FROM photo_tag WHERE subject={0}) ", pageId);
            return query;
        }

        /// <summary>
        /// Accepts an id that may be either a pid or an object_id and returns the photo's object_id
        /// and aid.
        /// </summary>
        public static string GetPhotoFromFqlPid(string photoId) 
        { 
            return string.Format("SELECT object_id, aid FROM photo WHERE (pid = '{0}' or object_id = '{0}')", photoId); 
        }

        /// <summary>
        /// Runs the load on a task and returns that task; nothing is queried unless isRefresh is
        /// true. If isAlbumTagged is false, isObjectId says whether photoId can go straight to
        /// GetQueries or must first be resolved.
        /// </summary>
        public  Task Load(bool isRefresh, bool isAlbumTagged, string albumId, string photoId,string photoLink, string userId, string groupId, string pageId, bool isObjectId,int limit)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    if (isRefresh)
                    {
                        if (isAlbumTagged)
                        {
                            // For tagged photos userId wins over groupId, and pageId is used when
                            // both are empty.
                            if (!string.IsNullOrEmpty(userId))
                            {
                                FacebookData.Current.Query<List<Photo>>(GetPhotosOfX(userId), UpdatePhotosOfX);
                            }
                            else if (!string.IsNullOrEmpty(groupId))
                            {
                                FacebookData.Current.Query<List<Photo>>(GetPhotosForGroup(groupId), UpdatePhotosOfX);
                            }
                            else
                            {
                                FacebookData.Current.Query<List<Photo>>(GetPhotosForPage(pageId), UpdatePhotosOfX);
                            }
                        }
                        else
                        {
                            if (!isObjectId)
                            {
                                FacebookData.Current.Query<List<Photo>>(GetPhotoFromFqlPid(photoId), (photos, error) =>
                                {
                                    // Only the first row's object id is used. A query error is
                                    // logged and shown as a load failure, and an empty result as
                                    // the unable-to-load message.
                                    if (error == null && photos != null && photos.Count > 0)
                                    {
                                        FacebookData.Current.Multiquery(GetQueries(userId, photos[0].FqlObjectId, groupId, albumId, photoLink,limit),
                                                                        UpdateAlbum);
                                    }
                                    else if (error != null)
                                    {
                                        Log.Write(error.ToString());
                                        UpdateStatus(StringLibrary.MessageLoadFailed);
                                    }
                                    else
                                    {
                                        UpdateStatus(StringLibrary.MessageUnableToLoadPhoto);
                                    }
                                });
                            }
                            else
                            {
                                FacebookData.Current.Multiquery(GetQueries(userId, photoId, groupId, albumId, photoLink,limit), UpdateAlbum);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions thrown while building or sending the queries are logged and
                    // reported here, so the returned task still completes normally.
                    Log.Write(ex.ToString());
                    UpdateStatus(StringLibrary.MessageLoadFailed);
                }
            });
        }

        /// <summary>
        /// Callback for the multiquery. It casts the results by position, fills in the album owner
        /// and raises PhotosUpdated.
        /// </summary>
        private void UpdateAlbum(List<object> results, Exception error)
        {
            if (error == null)
            {
                try
                {
                    var albums = (List<Album>)results[0];
                    var photos = (List<Photo>)results[1];
                    var users = (List<User>)results[2];
                    var pages = (List<Page>)results[3];

                    // If neither albums nor photos came back, listeners get the unable-to-load
                    // message instead of an empty list.
                    if (albums.Any() || photos.Any())
                    {
                        var album = albums.Count > 0 ? albums[0] : null;
                        // The owner is set only when an album exists and a user or page row came
                        // back; if both lookups return rows, the user's id and name are used.
                        if (album != null && (users.Any() || pages.Any()))
                            album.Owner = users.Any() ? new IdNamePair { Id = users[0].UserId, Name = users[0].Name } : new IdNamePair { Id = pages[0].Id, Name = pages[0].Name };

                        if (PhotosUpdated != null)
                            PhotosUpdated(this, new ServiceEventArgs.PhotoUpdatedEventArgs { Photos = new ObservableCollection<Photo>(photos), PhotoAlbum = album });

                      }
                    else
                        UpdateStatus(StringLibrary.MessageUnableToLoadPhoto);
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    UpdateStatus(StringLibrary.MessageLoadFailed);
                }
            }
            else
            {
                Log.Write(error.ToString());
                UpdateStatus(StringLibrary.MessageLoadFailed);
            }
        }

        /// <summary>
        /// Callback for the tagged-photo queries; PhotoAlbum is left unset in the event args.
        /// </summary>
        private void UpdatePhotosOfX(List<Photo> results, Exception error)
        {
            if (error == null)
            {
                try
                {
                    if (PhotosUpdated != null)
                        PhotosUpdated(this, new ServiceEventArgs.PhotoUpdatedEventArgs { Photos = new ObservableCollection<Photo>(results) });
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    UpdateStatus(StringLibrary.MessageLoadFailed);
                }
            }
            else
            {
                Log.Write(error.ToString());
                UpdateStatus(StringLibrary.MessageLoadFailed);
            }
        }

        /// <summary>
        /// Chooses the multiquery by the first non-empty id: photoId first, then albumId paired
        /// with userId as the owner; the photo-link lookup, with userId as the owner, is the final
        /// fallback.
        /// </summary>
        private List<FqlMultiQueryInfo> GetQueries(string userId, string photoId, string groupId, string albumId, string photoLink,int limit)
        {
            List<FqlMultiQueryInfo> query;
            if (!string.IsNullOrEmpty(photoId))
                query = GetPhotosByPhotoId(photoId,limit);
            else if (!string.IsNullOrEmpty(albumId))
                query = GetPhotosByAlbumGraphId(userId, albumId);
            else if (!string.IsNullOrEmpty(groupId))
                query = null;
            else
                query = GetPhotosByPhotoLink(userId, photoLink);
            return query;
        }

     
    }
}
