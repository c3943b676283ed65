// Stand-in for Plugin.BLE's extensions namespace (Plugin.BLE.Abstractions.Extensions), which the
// app imports without calling anything from it; holds the splitting of data into notifications.
using System;
using System.Collections.Generic;

namespace Plugin.BLE.Abstractions.Extensions
{
    internal static class ByteArrayExtensions
    {
        /// <summary>
        /// Splits data into pieces of size bytes; the last piece is zero-padded to size.
        /// </summary>
        public static IEnumerable<byte[]> ToPackets(this byte[] data, int size)
        {
            for (int offset = 0; offset < data.Length; offset += size)
            {
                var packet = new byte[size];
                Array.Copy(data, offset, packet, 0, Math.Min(size, data.Length - offset));
                yield return packet;
            }
        }
    }
}
