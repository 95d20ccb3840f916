using Facebook.Extensions;

namespace Facebook.Common
{
    /// <summary>
    /// Offers saving / restoring page view state
    /// </summary>
    public interface IViewStateStorage
    {
        /// <summary>
        /// Was a data item update successful?
        /// </summary>
        bool DataWasRestored
        {
            get;
            set;
        }

        /// <summary>
        /// Loads the view state from viewstate or isolated storage
        /// </summary>
        /// <typeparam name="T">View data</typeparam>
        /// <returns>View data</returns>
        T LoadState<T>() where T : IBinarySerializable, new();

        /// <summary>
        /// Loads data item from the UI bindings.
        /// </summary>
        /// <param name="dataID">Data item ID</param>
        /// <returns>Data item object</returns>
        object LoadDataItem(string dataID);

        /// <summary>
        /// Saves the view state to viewstate and isolated storage
        /// </summary>
        /// <param name="viewData">View data</param>
        void SaveState(IBinarySerializable viewData);
        
        /// <summary>
        /// Gets the data item from UI bindings by it's id.
        /// </summary>
        /// <param name="dataItem">Data item object</param>
        /// <returns>Data item identifier</returns>
        string GetItemID(object dataItem);
    }
}
