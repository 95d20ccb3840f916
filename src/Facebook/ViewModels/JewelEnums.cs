namespace Facebook.ViewModels
{
    public enum JewelPivotItemName
    {
        Friends,
        Messages,
        Notifications
    }

    /// <summary>
    /// Query string names for different jewels.
    /// </summary>
    public enum JewelPivotItemQueryStringName
    {
        Friends = 1,
        Messages = 2,
        Notifications = 3
    }
}
