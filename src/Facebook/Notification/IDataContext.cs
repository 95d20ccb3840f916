/*
 * Declares a settable, untyped data context, so implementers can accept any object.
 */
namespace Facebook.Notification
{
    public interface IDataContext
    {
        object DataContext { get; set; }
    }
}
