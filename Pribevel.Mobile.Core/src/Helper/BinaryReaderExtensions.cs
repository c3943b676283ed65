/*
 * Reads one ENVI sample per call. Each call consumes exactly the bytes of one value of the given
 * type and widens it to double. Multi-byte values are read into an array, reversed when the
 * requested byte order differs from the machine's, then decoded by BitConverter.
 */
using System;
using System.IO;

namespace Pribevel.Mobile.Core.Helper
{
    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Reads one value of the given ENVI data type (1 byte, 2 int16, 3 int32, 4 float32,
        /// 5 float64, 12 uint16, 13 uint32, 14 int64, 15 uint64) as a double, in big-endian byte
        /// order when asked.
        /// </summary>
        public static double ReadDoublesFromEnvi(this BinaryReader reader, int dataType, bool bigEndian)
        {
            byte[] Read(int count)
            {
                var bytes = reader.ReadBytes(count);
                // ReadBytes returns fewer bytes at the end of the stream instead of throwing. A
                // short read is therefore turned into EndOfStreamException here, matching
                // ReadByte.
                if (bytes.Length < count)
                {
                    throw new EndOfStreamException();
                }
                // The bytes are reversed only when file order and machine order differ, for
                // example big-endian data on a little-endian machine.
                if (bigEndian == BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bytes);
                }
                return bytes;
            }

            switch (dataType)
            {
                // A single byte has no byte order, so it is read directly.
                case 1: return reader.ReadByte();
                case 2: return BitConverter.ToInt16(Read(2), 0);
                case 3: return BitConverter.ToInt32(Read(4), 0);
                case 4: return BitConverter.ToSingle(Read(4), 0);
                case 5: return BitConverter.ToDouble(Read(8), 0);
                case 12: return BitConverter.ToUInt16(Read(2), 0);
                case 13: return BitConverter.ToUInt32(Read(4), 0);
                // Int64 and UInt64 values with magnitude above 2^53 are rounded when converted to
                // double.
                case 14: return BitConverter.ToInt64(Read(8), 0);
                case 15: return BitConverter.ToUInt64(Read(8), 0);
                default: throw new NotSupportedException($"ENVI data type {dataType} is not supported");
            }
        }
    }
}
