using System;

namespace Pribevel.Cameras.Mobile.Views
{
    /// <summary>
    /// A photo the camera view took, as the encoded JPEG bytes.
    /// </summary>
    public class MediaCapturedEventArgs : EventArgs
    {
        public MediaCapturedEventArgs(byte[] imageData)
        {
            ImageData = imageData;
        }

        public byte[] ImageData { get; }
    }
}
