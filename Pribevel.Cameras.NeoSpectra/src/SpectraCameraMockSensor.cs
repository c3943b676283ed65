/*
 * Names the single sensor of the mock camera and points back to the camera that owns it.
 */
namespace Pribevel.Cameras.NeoSpectra
{
    /// <summary>
    /// Base class for upgradable spectra sensors
    /// </summary>
    public class SpectraCameraMockSensor : ICameraSensor
    {
        public ICamera Camera { get; private set; }
        /// <summary>
        /// Built on each read, so camera "Lab1" gives "Lab1-NeoSpectra Mock Scanner-Spectral".
        /// </summary>
        public string Name => Camera.Name + "-NeoSpectra Mock Scanner-" + SensorType;

        public string SensorType => "Spectral";
        public SpectraCameraMockSensor(SpectraCameraMock camera)
        {
            this.Camera = camera;
        }
    }
}
