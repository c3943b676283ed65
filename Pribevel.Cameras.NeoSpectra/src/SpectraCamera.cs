/*
 * Drives one spectral scanner through a ConnectionService created on demand and exposes it as a
 * single-sensor camera that can capture but not stream. Each operation that needs the device first
 * makes sure a connection exists, opening one with Name, so callers need only set Name, and
 * SaveDirectory before capturing. A capture installs a callback on the connection and requests a
 * reading. The callback writes the reading's bytes to a uniquely named .dat file and raises
 * OnCameraCaptureResult with an ENVIImageFile built from that path and the reading's metadata.
 * ReleaseAsync disconnects and drops the connection, so the next call starts from a new one.
 */
namespace Pribevel.Cameras.NeoSpectra
{
    using Pribevel.Imaging;
    using System.Linq;
    using System.IO;
    using System;
    using System.Threading.Tasks;
    using System.Threading;
    using System.Collections.Generic;

    public class SpectraCamera : ISpectraCamera
    {
        /// <summary>
        /// Read-only view over the one sensor added in the constructor; callers cannot add or
        /// remove sensors through it.
        /// </summary>
        public IReadOnlyCollection<ICameraSensor> Sensors => _sensors.AsReadOnly();

        /// <summary>
        /// Must be set before a reading arrives: the capture callback combines it with the file
        /// name, and Path.Combine throws on a null directory.
        /// </summary>
        public string SaveDirectory { get; set; }

        readonly List<SpectraCameraSensor> _sensors = new List<SpectraCameraSensor>();

        /// <summary>
        /// Holds whatever the last UpdateSettingsAsync stored; null until then.
        /// </summary>
        private CameraSettings _settings;

        public SpectraCamera()
        {
            // Exactly one sensor, bound back to this camera so that its Name follows the camera's
            // Name.
            _sensors.Add(new SpectraCameraSensor(this));
        }

        public event CameraSensorEventHandler OnCameraSensorEvent;
        public event ImageCaptureHandler OnCameraCaptureResult;
        public event CameraStreamingResultHandler OnCameraStreamResult;
        public event CameraStreamingEventHandler OnCameraStreamEvent;

        /// <summary>
        /// Created lazily by GetStatus, InitializeAsync, TakeBackgroundScan, StartCaptureAsync or
        /// UpdateSettingsAsync, and set back to null by ReleaseAsync so the next call builds a new one.
        /// </summary>
        ConnectionService _ConnectionService;

        /// <summary>
        /// Should be equal to the spectra device name
        /// Use a Spectra manager which will be able to scan and update this Name variable
        /// To change names use ChangeDeviceName
        /// </summary>
        public string Name { get; set; } = "";

        public CameraSettings GetSettings() => _settings;

        /// <summary>
        /// Asking for status is not passive: it creates the connection if needed and calls Init
        /// with the current Name when not connected, then reports IsConnected as it stands after
        /// that attempt.
        /// </summary>
        public async Task<CameraStatus> GetStatus()
        {

            if (_ConnectionService == null)
            {
                _ConnectionService = new ConnectionService();
            }
            if (_ConnectionService.IsConnected != true)
            {
                await _ConnectionService.Init(Name);
            }

            return _ConnectionService.IsConnected ? CameraStatus.CONNECTED : CameraStatus.NOT_CONNECTED;

        }

        /// <summary>
        /// The same connect-if-needed steps as GetStatus, without reporting a result; calling it
        /// again while connected does nothing.
        /// </summary>
        public async Task InitializeAsync()
        {
            if (_ConnectionService == null)
            {
                _ConnectionService = new ConnectionService();
            }
            if (_ConnectionService.IsConnected != true)
            {
                await _ConnectionService.Init(Name);
            }
        }

        public bool IsStreamable() => false;

        public Task CleanupAsync() => Task.CompletedTask;

        /// <summary>
        /// With no connection it only clears the field, so a second release skips the disconnect.
        /// </summary>
        public async Task ReleaseAsync()
        {
            if (_ConnectionService != null)
            {
                await _ConnectionService.DisconnectFromActive();
            }
            _ConnectionService = null;
        }

        public async Task StartCaptureAsync(List<ICameraSensor> sensors = null, CancellationToken ct = default)
        {
            // Null means all of this camera's sensors; an empty list leaves sensor null, and the
            // result then carries a null sensor.
            sensors = sensors ?? Sensors.ToList();
            var sensor = sensors.FirstOrDefault();

            if (_ConnectionService == null)
            {
                _ConnectionService = new ConnectionService();
            }
            if (_ConnectionService.IsConnected != true)
            {
                await _ConnectionService.Init(Name);
            }
            // Assigning replaces any callback from an earlier capture, so readings arriving
            // afterwards are reported with this capture's sensor.
            _ConnectionService.DataRecievedEvent = (data) =>
            {
                // A new GUID for each reading keeps files in SaveDirectory from overwriting each
                // other.
                var path = Path.Combine(SaveDirectory, $"spectral-{Guid.NewGuid().ToString()}.dat");
                // Null data writes nothing; the path then goes unused and the result below is the
                // failed one.
                if (data != null) File.WriteAllBytes(path, data.GetBinary());
                // Success wraps one image made from the written file; failure carries null images
                // and false.
                var result = data != null ? new CameraTriggerResult(
                new IMultibandImage[] { new ENVIImageFile(path, data.GetMetadata()) },
                this, sensor, true) : new CameraTriggerResult(null,
                this, sensor, false);
                OnCameraCaptureResult?.Invoke(result);
            };
            // The capture result is not returned here; it arrives only through
            // OnCameraCaptureResult from the callback above.
            await _ConnectionService.TakeReading();
        }

        /// <summary>
        /// Connects first, as a capture does, when there is no open connection.
        /// </summary>
        public async Task TakeBackgroundScan(List<ICameraSensor> sensors = null, CancellationToken ct = default)
        {
            await InitializeAsync();
            await _ConnectionService.TakeBackgroundScan();
        }

        /// <summary>
        /// Streaming is refused, matching IsStreamable returning false.
        /// </summary>
        public Task StartStreamAsync(List<ICameraSensor> sensors = null, CancellationToken ct = default) => throw new NotSupportedException();
        public Task StopStreamAsync(List<ICameraSensor> sensors = null) => throw new NotSupportedException();

        public Task<IMultibandImage> CaptureSinglePhoto()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Connects before storing, so the settings are kept only once the connection step returns;
        /// GetSettings then hands back the same object.
        /// </summary>
        public async Task UpdateSettingsAsync(CameraSettings settings, List<ICameraSensor> sensors = null)
        {
            if (sensors == null) sensors = new List<ICameraSensor>(Sensors);

            var captureSensors = Sensors.Where(x => sensors.Any(y => y.Name == x.Name));

            if (_ConnectionService == null)
            {
                _ConnectionService = new ConnectionService();
            }
            if (_ConnectionService.IsConnected != true)
            {
                await _ConnectionService.Init(Name);
            }

            captureSensors.Any();

            _settings = settings;
        }
    }
}
