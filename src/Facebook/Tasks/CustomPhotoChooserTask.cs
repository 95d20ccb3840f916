/*
 * Runs the platform photo chooser and republishes its result as a CustomPhotoResult through the
 * Completed event. Show attaches the completion handler just before opening the chooser, and the
 * handler detaches itself when it runs. A chosen photo whose stream starts with the GIF signature
 * is decoded and re-encoded as JPEG into a memory stream. Any other result passes the chosen
 * stream through unchanged.
 */
using System;
using System.IO;
using Facebook.Services;
using Microsoft.Phone.Tasks;
using Image = ImageTools.Image;

namespace Facebook.Tasks
{
    public class CustomPhotoChooserTask
    {
        private readonly PhotoChooserTask internalChooser = new PhotoChooserTask();

        public event EventHandler<CustomPhotoResult> Completed;

        public bool ShowCamera
        {
            get { return internalChooser.ShowCamera; }
            set { internalChooser.ShowCamera = value; }
        }

        public void Show()
        {
            internalChooser.Completed += OnInternalChooserCompleted;
            internalChooser.Show();
        }

        void OnInternalChooserCompleted(object sender, PhotoResult e)
        {
            // Detaching first means a later Show adds a fresh subscription instead of a second
            // one, so the next result is not delivered twice.
            internalChooser.Completed -= OnInternalChooserCompleted;
            Stream resultStream;
            Exception error = e.Error;

            // The OK check comes first, so the stream is only probed when a photo was actually
            // chosen.
            if (e.TaskResult == TaskResult.OK && IsGifStream(e.ChosenPhoto))
            {
                try
                {
                    resultStream = DecodeGifImage(e.ChosenPhoto);
                }
                catch (Exception ex)
                {
                    // A failed conversion yields an empty stream, and the captured exception later
                    // forces TaskResult to None.
                    resultStream = new MemoryStream();
                    error = ex;
                }
            }
            else
            {
                resultStream = e.ChosenPhoto;
            }

            CustomPhotoResult customResult = new CustomPhotoResult
            {
                ChosenPhoto = resultStream,
                OriginalFileName = e.OriginalFileName,
                TaskResult = error == null ? e.TaskResult : TaskResult.None,
                Error = error
            };

            if (Completed != null)
            {
                Completed(this, customResult);
            }
        }

        bool IsGifStream(Stream stream)
        {
            int a = stream.ReadByte();
            int b = stream.ReadByte();
            int c = stream.ReadByte();

            // Rewinds so that the decoder or the Completed subscriber reads from the first byte.
            // At end of stream ReadByte returns -1, so streams shorter than three bytes never
            // match.
            stream.Seek(0, SeekOrigin.Begin);
            
            return a == 'G' && b == 'I' && c == 'F';
        }

        Stream DecodeGifImage(Stream imageStream)
        {
            try
            {
                var gifDecoder = new ImageTools.IO.Gif.GifDecoder();
                Image gif = new Image();
                gifDecoder.Decode(gif, imageStream);

                var jpegDecoder = new ImageTools.IO.Jpeg.JpegEncoder();
                var outputStream = new MemoryStream();
                jpegDecoder.Encode(gif, outputStream);
                outputStream.Seek(0, SeekOrigin.Begin);

                return outputStream;
            }
            catch(Exception e)
            {
                Log.Write(e.ToString());
                throw;
            }
        }
    }
}
