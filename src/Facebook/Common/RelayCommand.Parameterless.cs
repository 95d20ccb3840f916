using System;

namespace Facebook.Common
{
    /// <summary>
    /// Simple handler to implement MVVM commands
    /// </summary>
    public partial class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action execute)
            : base(parameter => execute())
        {
        }
    }
}
