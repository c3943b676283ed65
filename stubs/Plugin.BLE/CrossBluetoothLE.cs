// Stand-in for Plugin.BLE's CrossBluetoothLE: the one Bluetooth LE radio of this machine.
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    internal class BluetoothLE : IBluetoothLE
    {
        public IAdapter Adapter { get; } = new Adapter();
    }
}
