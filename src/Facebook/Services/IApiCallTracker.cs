namespace Facebook.Services
{
    /// <summary>
    /// Told by FacebookData when a call starts and completes, and asked to update the progress bar.
    /// </summary>
    public interface IApiCallTracker
    {
        void RaiseCallStarted();

        void RaiseCallCompleted();

        void UpdateProgressBar();
    }
}
