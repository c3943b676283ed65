/*
 * Names the single sensor of the real spectral camera and links it to its owner.
 */
namespace Pribevel.Cameras.NeoSpectra
{
    /// <summary>
    /// Base class for upgradable spectra sensors
    /// </summary>
    public class SpectraCameraSensor : ICameraSensor
    {
        public ICamera Camera { get; private set; }
        /// <summary>
        /// Built on each read, so camera "Lab1" gives "Lab1-NeoSpectra Scanner-Spectral".
        /// </summary>
        public string Name => Camera.Name + "-NeoSpectra Scanner-" + SensorType;

        public string SensorType => "Spectral";
        public SpectraCameraSensor(SpectraCamera camera)
        {
            this.Camera = camera;
        }
    }
}
