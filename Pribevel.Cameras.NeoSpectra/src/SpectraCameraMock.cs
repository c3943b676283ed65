/*
 * Stands in for the spectral camera without hardware. Connection state is a local flag. A capture
 * writes a random sample reading from NSSamples to SaveDirectory and raises OnCameraCaptureResult
 * before its task completes. Status depends only on whether Name is non-blank, so tests steer it
 * by setting Name. Background scans do nothing, and settings are stored without any device step.
 */
namespace Pribevel.Cameras.NeoSpectra
{
    using Pribevel.Cameras;
    using Pribevel.Cameras.Multiview;
    using Pribevel.Imaging;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class SpectraCameraMock : ISpectraCamera
    {
        public IReadOnlyCollection<ICameraSensor> Sensors => _sensors.AsReadOnly();

        public string SaveDirectory { get; set; }

        /// <summary>
        /// One mock sensor, added in the constructor.
        /// </summary>
        readonly List<SpectraCameraMockSensor> _sensors = new List<SpectraCameraMockSensor>();

        private CameraSettings _settings;

        public SpectraCameraMock()
        {
            _sensors.Add(new SpectraCameraMockSensor(this));
        }

        public event CameraSensorEventHandler OnCameraSensorEvent;
        public event ImageCaptureHandler OnCameraCaptureResult;
        public event CameraStreamingResultHandler OnCameraStreamResult;
        public event CameraStreamingEventHandler OnCameraStreamEvent;

        /// <summary>
        /// Should be equal to the spectra device name
        /// Use a Spectra manager which will be able to scan and update this Name variable
        /// To change names use ChangeDeviceName
        /// </summary>
        public string Name { get; set; } = "";

        public CameraSettings GetSettings() => _settings;
        bool _IsConnected;
        /// <summary>
        /// Recomputes the flag from Name on every call, overwriting what InitializeAsync or
        /// ReleaseAsync set: a camera named "Lab1" reports CONNECTED even after ReleaseAsync, and a
        /// blank name reports NOT_CONNECTED even after InitializeAsync.
        /// </summary>
        public Task<CameraStatus> GetStatus()
        {
            if (!string.IsNullOrWhiteSpace(Name))
            {
                _IsConnected = true;
            }
            else
            {
                _IsConnected = false;
            }
            return _IsConnected ? Task.FromResult(CameraStatus.CONNECTED) : Task.FromResult(CameraStatus.NOT_CONNECTED);
        }

        public Task InitializeAsync()
        {
            _IsConnected = true;
            return Task.CompletedTask;
        }

        public bool IsStreamable() => false;

        public Task CleanupAsync() => Task.CompletedTask;

        public Task ReleaseAsync()
        {
            _IsConnected = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs synchronously: the event has already fired when the completed task is returned.
        /// </summary>
        public Task StartCaptureAsync(List<ICameraSensor> sensors = null, CancellationToken ct = default)
        {
            // Unlike the real camera, the sensors[0] below throws ArgumentOutOfRangeException when
            // an empty list is passed.
            sensors = sensors ?? Sensors.ToList();

            var data = NSSamples.GetRandomReading();
            // SaveDirectory must be set; a GUID per capture keeps file names unique.
            var path = Path.Combine(SaveDirectory, $"spectral-{Guid.NewGuid().ToString()}.dat");
            File.WriteAllBytes(path, data.GetBinary());
            var result = data != null ? new CameraTriggerResult(
            new IMultibandImage[] { new ENVIImageFile(path, data.GetMetadata()) },
            this, sensors[0], true) : new CameraTriggerResult(null,
            this, sensors[0], false);
            OnCameraCaptureResult?.Invoke(result);

            return Task.CompletedTask;
        }

        /// <summary>
        /// With no device, the background scan completes at once and ignores sensors and ct.
        /// </summary>
        public Task TakeBackgroundScan(List<ICameraSensor> sensors = null, CancellationToken ct = default) => Task.CompletedTask;

        public Task StartStreamAsync(List<ICameraSensor> sensors = null, CancellationToken ct = default) => throw new NotSupportedException();
        public Task StopStreamAsync(List<ICameraSensor> sensors = null) => throw new NotSupportedException();

        public Task<IMultibandImage> CaptureSinglePhoto()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Stores the settings immediately, with no connection step.
        /// </summary>
        public Task UpdateSettingsAsync(CameraSettings settings, List<ICameraSensor> sensors = null)
        {
            if (sensors == null) sensors = new List<ICameraSensor>(Sensors);

            var captureSensors = Sensors.Where(x => sensors.Any(y => y.Name == x.Name));

            _settings = settings;

            return Task.CompletedTask;
        }
    }
}
