/*
 * Declares a readable and writable CanPost flag for implementers to expose.
 */
namespace Facebook.ViewModels
{
    public interface ICanPost
    {
        bool CanPost { get; set; }
    }
}
