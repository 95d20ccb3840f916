/*
 * Holds one static flag, Is256MbDevice, which other code sets and reads.
 */
namespace Facebook.Utils
{
    public static class SystemHelper
    {
        static SystemHelper()
        {
        }

        public static bool Is256MbDevice { get; set; }
    }
}
