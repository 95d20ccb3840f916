namespace Facebook.Models
{
    /// <summary>
    /// The object has a upload call associated with it, and the application has to take into account waiting until uploads are finished as part of the state.
    /// </summary>
    public interface IUploadable
    {
        /// <summary>
        /// Gets or sets a value indicating whether the object is uploading.
        /// </summary>
        bool IsUploading { get; set; }

        /// <summary>
        /// Gets or sets the total number of steps to complete the upload.
        /// </summary>
        double Steps { get; set; }

        /// <summary>
        /// Gets or sets the steps completed to upload.
        /// </summary>
        double StepsCompleted { get; set; }
    }
}
