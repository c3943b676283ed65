using Pribevel.Cameras;

namespace Pribevel.Cameras.Mobile
{
    /// <summary>
    /// The single RGB sensor of a phone camera. Example: "AndroidGallery-RGB".
    /// </summary>
    class MobileCameraSensor : ICameraSensor
    {
        public ICamera Camera { get; private set; }

        public string Name { get { return Camera.Name + "-" + SensorType; } }

        public string SensorType { get { return "RGB"; } }

        public MobileCameraSensor(ICamera camera)
        {
            Camera = camera;
        }
    }
}
