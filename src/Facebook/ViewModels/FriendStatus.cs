namespace Facebook.ViewModels
{
    /// <summary>
    /// The friendship status.
    /// </summary>
    public enum FriendStatus
    {
        AreNotFriends,
        AlreadyFriends,
        AwaitingConfirmationFromFriend,
        CanConfirmFriendsRequest,
    }
}
