namespace Pribevel.Cameras.NeoSpectra
{
    using System;

    /// <summary>
    /// Reassembles the 20-byte notifications that follow a header into one response of 8-byte
    /// little-endian values. A length of 1 or 2 is that many values. Otherwise, without
    /// interpolation, the stream holds the x values then the y values (2 x length values); with
    /// interpolation, the first and last x then the y values (length + 2 values), the x values
    /// lying evenly between the two. InterpretedPacketResponse holds the x values then the y values.
    /// </summary>
    public class NSPacketResponse
    {
        const int PacketSize = 20;
        const int ValueSize = 8;

        readonly int numberOfPackets;
        readonly int dataLength;
        readonly bool interpolationEnabled;

        byte[] byteStream;
        int receivedBytes;

        /// <summary>
        /// The command this is the answer to.
        /// </summary>
        public NSPacket LastPacket { get; set; }

        public double[] InterpretedPacketResponse { get; private set; }

        public NSPacketResponse(int numberOfPackets, int dataLength, bool interpolationEnabled)
        {
            this.numberOfPackets = numberOfPackets;
            this.dataLength = dataLength;
            this.interpolationEnabled = interpolationEnabled;
        }

        public void PrepareArraySize()
        {
            byteStream = new byte[numberOfPackets * PacketSize];
            receivedBytes = 0;
        }

        public void AddNewResponse(byte[] bytes)
        {
            Array.Copy(bytes, 0, byteStream, receivedBytes, bytes.Length);
            receivedBytes += bytes.Length;
        }

        public void InterpretByteStream()
        {
            if (dataLength == 1 || dataLength == 2)
            {
                InterpretedPacketResponse = ReadValues(dataLength);
            }
            else if (interpolationEnabled)
            {
                double[] values = ReadValues(dataLength + 2);
                double first = values[0];
                double last = values[1];

                InterpretedPacketResponse = new double[dataLength * 2];
                for (int i = 0; i < dataLength; i++)
                {
                    InterpretedPacketResponse[i] = first + (last - first) * i / (dataLength - 1);
                    InterpretedPacketResponse[dataLength + i] = values[2 + i];
                }
            }
            else
            {
                InterpretedPacketResponse = ReadValues(dataLength * 2);
            }
        }

        double[] ReadValues(int count)
        {
            var values = new double[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = BitConverter.ToDouble(byteStream, i * ValueSize);
            }
            return values;
        }
    }
}
