namespace Pribevel.Cameras.NeoSpectra
{
    using System;
    using System.Globalization;

    /// <summary>
    /// One command for the P3 service, written to its RX characteristic. The settings hold enum
    /// names from SpectrumContstants, and the scan time in milliseconds. PreparePacketContent packs
    /// them into PacketStream: the command, the scan time as 4 bytes little-endian, then the points
    /// count, optical gain, apodization, zero padding and run mode, one byte each (the enum value).
    /// </summary>
    public class NSPacket
    {
        public string SWS_P3Packet_Command { get; set; }
        public string SWS_P3Packet_ScanTime { get; set; }
        public string SWS_P3Packet_PointsCount { get; set; }
        public string SWS_P3Packet_OpticalGain { get; set; }
        public string SWS_P3Packet_Apodization { get; set; }
        public string SWS_P3Packet_ZeroPadding { get; set; }
        public string SWS_P3Packet_RunMode { get; set; }

        /// <summary>
        /// Null until PreparePacketContent has run.
        /// </summary>
        public byte[] PacketStream { get; private set; }

        public void PreparePacketContent()
        {
            int scanTime = int.Parse(SWS_P3Packet_ScanTime, CultureInfo.InvariantCulture);

            PacketStream = new byte[]
            {
                EnumValue<SpectrumContstants.Command>(SWS_P3Packet_Command),
                (byte)scanTime, (byte)(scanTime >> 8), (byte)(scanTime >> 16), (byte)(scanTime >> 24),
                EnumValue<SpectrumContstants.PointsCount>(SWS_P3Packet_PointsCount),
                EnumValue<SpectrumContstants.OpticalGain>(SWS_P3Packet_OpticalGain),
                EnumValue<SpectrumContstants.Apodization>(SWS_P3Packet_Apodization),
                EnumValue<SpectrumContstants.ZeroPadding>(SWS_P3Packet_ZeroPadding),
                EnumValue<SpectrumContstants.RunMode>(SWS_P3Packet_RunMode),
            };
        }

        static byte EnumValue<T>(string name)
        {
            return Convert.ToByte(Enum.Parse(typeof(T), name));
        }
    }
}
