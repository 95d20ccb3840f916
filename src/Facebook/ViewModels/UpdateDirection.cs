/*
 * Which items an update covers: all, older ones, or newer ones.
 */
namespace Facebook.ViewModels
{
    public enum UpdateDirection
    {
        All, 
        Older, 
        Newer
    }
}
