using System;

namespace Facebook.Services
{
    public abstract class ServiceBase
    {
        // Event to tell the UI that the service layer has encountered an error 
        public virtual event EventHandler<ServiceEventArgs.StatusEventArgs> StatusUpdate;

        public void UpdateStatus(string status)
        {
            if (string.IsNullOrEmpty(status))
                return;

            if (StatusUpdate != null)
                StatusUpdate(this, new ServiceEventArgs.StatusEventArgs { Status = status });
        }
    }
}
