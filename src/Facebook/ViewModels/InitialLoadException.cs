/*
 * Exception type that carries only a message and no extra data.
 */
namespace Facebook.ViewModels
{
    using System;

    public class InitialLoadException : Exception
    {
        public InitialLoadException(string message)
            : base(message)
        {
        }
    }
}
