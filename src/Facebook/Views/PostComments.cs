#region

using System;
using System.Linq;
using System.Windows.Navigation;
using Facebook.Common.UI.Views;
using Facebook.Models;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// A post's comments and likes (CommentPageVm): the post, its comments and likers; like, comment, edit and
    /// delete go to the view model, a comment's like through LikeComment.
    /// </summary>
    public class PostComments : BasePage
    {
        private CommentPageVm viewModel;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (this.viewModel != null)
            {
                return;
            }

            FeedType feedType;
            int comments, likes;
            bool showComments;
            this.viewModel = new CommentPageVm
            {
                PostId = this.Query("PostId"),
                FeedType = Enum.TryParse(this.Query("FeedType"), out feedType) ? feedType : default(FeedType),
                FeedUserId = this.Query("FeedUserId") ?? this.Query("Source"),
                ExpectedComments = int.TryParse(this.Query("CommentCount"), out comments) ? comments : 0,
                ExpectedLikes = int.TryParse(this.Query("LikeCount"), out likes) ? likes : 0,
                GraphPhotoId = this.Query("GraphPhotoId"),
            };
            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
            this.viewModel.Load(false, !bool.TryParse(this.Query("ShowComments"), out showComments) || showComments);
        }

        /// <summary>A tap on a comment's like: likes it, or unlikes a comment the user likes.</summary>
        public void LikeComment(string commentId)
        {
            var comment = this.viewModel.Comments.FirstOrDefault(c => c.Id == commentId);
            if (comment != null)
            {
                this.viewModel.ChangeCommentLike(comment, null);
            }
        }

        private string Query(string key)
        {
            string value;
            return this.NavigationContext.QueryString.TryGetValue(key, out value) && value.Length > 0 ? value : null;
        }
    }
}
