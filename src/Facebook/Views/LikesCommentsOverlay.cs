namespace Facebook.Views
{
    /// <summary>
    /// The comments and likes over a post or photo (?PostId, Source, FeedType, ShowComments, GraphPhotoId): the
    /// comments page's view with the likes first when ShowComments is False.
    /// </summary>
    public class LikesCommentsOverlay : PostComments
    {
    }
}
