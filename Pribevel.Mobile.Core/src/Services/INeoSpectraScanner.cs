/*
 * Declares a Bluetooth connection, a connected-device name lookup and camera retrieval for a
 * NeoSpectra scanner.
 */
using System.Threading.Tasks;
using Pribevel.Cameras;

namespace Pribevel.Mobile.Core.Services
{
    public interface INeoSpectraScanner
    {
        Task<string> BluetoothConnectAsync();
        string GetConnectedDeviceName();
        Task<ICamera> GetNeoSpectraCameraAsync();
    }
}
