/*
 * Reports no upload in progress: IsUploading always reads false and ignores assignments, while the
 * step counts are plain stored values.
 */
namespace Facebook.Models
{
    public class EmptyUploadable : IUploadable
    {
        public bool IsUploading { get { return false; } set { } }
        public double Steps { get; set; }
        public double StepsCompleted { get; set; }
    }
}
