/*
 * Finds a Bluetooth NeoSpectra device and exposes it as a camera through the shared camera
 * manager. Both async methods first check location permission, request it if it is missing and
 * give up with an empty result if it is still not granted. They then look up the device manager
 * whose DeviceName is NeoSpectraScanner and register a new SpectraDeviceManager if there is none.
 * Next they scan briefly and point the manager at discovered devices whose names start with NS.
 * GetConnectedDeviceName only reads from a manager registered by those calls.
 */
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Cameras;
using Pribevel.Cameras.NeoSpectra;
using Pribevel.Mobile.Core.Services;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;


namespace Pribevel.Mobile.Core
{
	public class NeoSpectraScanner : INeoSpectraScanner
	{
		private		readonly	IEnvironmentHelper	_environmentHelper;


		public NeoSpectraScanner(IEnvironmentHelper	environmentHelper)
		{
			_environmentHelper			=	environmentHelper;
		}

		/// <summary>
		/// Returns the name of the last discovered device whose name starts with NS, or an empty
		/// string when permission is denied or nothing matches; each match also renames the device
		/// manager.
		/// </summary>
		public async Task<string> BluetoothConnectAsync()
		{
			string		result			=	string.Empty;

			var			permission		=	await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
			if (permission != PermissionStatus.Granted)
				permission				=	await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
			if (permission != PermissionStatus.Granted)
				return					result;

			var			cameraManager	=	CameraManagerInstance.Current;
			// If no manager is registered yet, a new one is added, so later lookups, including the
			// one in GetConnectedDeviceName, find it.
			var			devManager		=	cameraManager.DeviceManagers().FirstOrDefault(x => x.DeviceName == "NeoSpectraScanner") as SpectraDeviceManager;

			if (devManager == null)
			{
				devManager				=	new SpectraDeviceManager();
				cameraManager.RegisterDeviceManager(devManager);
			}

			// The scan runs for 3000 ms and is not awaited; the 3500 ms delay leaves time for it
			// to finish before FoundDevices is read.
			BluetoothScanner.ScanForDevices(3000, default(System.Threading.CancellationToken));
			await Task.Delay(3500);

			foreach (var foundDevice in BluetoothScanner.FoundDevices)
			{
				if (!string.IsNullOrWhiteSpace(foundDevice) && foundDevice.StartsWith("NS"))
				{
					result				=	foundDevice;
					devManager.ChangeDeviceName(foundDevice);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns an empty string until one of the async methods has registered the NeoSpectra
		/// manager.
		/// </summary>
		public string GetConnectedDeviceName()
		{
			var		devManager			=	CameraManagerInstance.Current.DeviceManagers().FirstOrDefault(x => x.DeviceName == "NeoSpectraScanner") as SpectraDeviceManager;
			if (devManager != null)
				return devManager.Camera.Name;
			
			return string.Empty;
		}

		public async Task<ICamera> GetNeoSpectraCameraAsync()
		{
			var			permission			=	await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
			if (permission != PermissionStatus.Granted)
				permission					=	await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
			if (permission != PermissionStatus.Granted)
				return						null;

			var			cameraManager		=	CameraManagerInstance.Current;
			var			devManager			=	cameraManager.DeviceManagers().FirstOrDefault(x => x.DeviceName == "NeoSpectraScanner") as SpectraDeviceManager;

			if (devManager == null)
			{
				devManager					=	new SpectraDeviceManager();
				cameraManager.RegisterDeviceManager(devManager);
			}

			// A camera that is already Ready is reused without a new scan; only its save directory
			// is refreshed.
			if (devManager.Camera != null && await devManager.Camera.GetStatus() == CameraStatus.Ready)
			{
				devManager.Camera.SaveDirectory = _environmentHelper.DirectoryPictures;
				return devManager.Camera;
			}

			BluetoothScanner.ScanForDevices(3000, default(System.Threading.CancellationToken));
			await Task.Delay(3500);

			// Unlike BluetoothConnectAsync, the rename is awaited here; when several NS devices
			// are found, the last one is applied.
			foreach (var foundDevice in BluetoothScanner.FoundDevices)
			{
				if (!string.IsNullOrWhiteSpace(foundDevice) && foundDevice.StartsWith("NS"))
					await devManager.ChangeDeviceNameAsync(foundDevice);
			}

			devManager.Camera.SaveDirectory = _environmentHelper.DirectoryPictures;

			return devManager.Camera;
		}
	}
}
