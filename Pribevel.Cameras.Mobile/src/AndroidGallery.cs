using System.Threading.Tasks;
using Pribevel.Cameras;

namespace Pribevel.Cameras.Mobile
{
    /// <summary>
    /// The device's image gallery as a camera: a capture is an image the user picks.
    /// </summary>
    class AndroidGallery : DeviceCamera
    {
        public override string Name { get { return CommonCameras.AndroidGallery; } }

        protected override Task<string> TakeFileAsync()
        {
            return MediaPickerActivity.PickPhotoAsync();
        }
    }
}
