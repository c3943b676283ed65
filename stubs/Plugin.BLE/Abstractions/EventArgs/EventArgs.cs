// Stand-in for Plugin.BLE's event arguments (Plugin.BLE.Abstractions.EventArgs).
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public DeviceEventArgs(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; }
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic)
        {
            Characteristic = characteristic;
        }

        public ICharacteristic Characteristic { get; }
    }
}
