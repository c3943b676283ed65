using System.Threading.Tasks;
using Pribevel.Cameras;

namespace Pribevel.Cameras.Mobile
{
    /// <summary>
    /// The device's own camera app (with its prompt) as a camera.
    /// </summary>
    class AndroidInternal : DeviceCamera
    {
        public override string Name { get { return CommonCameras.AndroidInternal; } }

        protected override Task<string> TakeFileAsync()
        {
            return MediaPickerActivity.TakePhotoAsync();
        }
    }
}
