namespace Facebook.ViewModels
{
    /// <summary>
    ///     The item type.
    /// </summary>
    public enum GroupItemType
    {
        /// <summary>
        ///     The header.
        /// </summary>
        Header, 

        /// <summary>
        ///     The footer.
        /// </summary>
        Footer
    }
}
