namespace Facebook.Common
{
    /// <summary>
    /// Simple handler to implement MVVM commands
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
    }
}
