/*
 * Tests two image types, each against data whose bytes the test knows in advance. The first builds
 * an ENVI image from a temporary file of raw doubles, with its header passed in as metadata, and
 * the second builds a PNG memory image over part of a byte array. Each test checks the metadata
 * and sizes the image reports, then reads its full stream back and compares the bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Imaging;
using Xunit;

namespace Pribevel.Tests.Imaging
{
    public class ImageFileTests
    {
        // As the spectral camera saves a reading: raw doubles in a file, the ENVI header as metadata.
        [Fact]
        public async Task EnviFileGivesItsBandsSizeAndData()
        {
            var values = new[] { 0.25, 0.5, 0.75 };
            var path = Path.Combine(Path.GetTempPath(), "spectral-" + Guid.NewGuid() + ".dat");
            // BitConverter writes each double as 8 bytes in machine byte order, so the 3 values
            // make a 24-byte file that BinaryReader.ReadDouble reads back in the same order.
            File.WriteAllBytes(path, values.SelectMany(BitConverter.GetBytes).ToArray());
            var header = new Dictionary<string, object>
            {
                { MetaDataTypes.Samples, 1 }, { MetaDataTypes.Lines, 1 }, { MetaDataTypes.Bands, values.Length },
                { MetaDataTypes.DataType, 5 }, { MetaDataTypes.Wavelength, new[] { 900.0, 1000.0, 1100.0 } },
            };
            // The finally block deletes the temporary file even when an assertion fails.
            try
            {
                IMultibandImage image = new ENVIImageFile(path, metadata: new Dictionary<string, Dictionary<string, object>> { { MetaDataDefinitions.EnviDefinition, header } });

                var envi = image.MetaData[MetaDataDefinitions.EnviDefinition];
                Assert.Equal((3, 1, 1), ((int)envi[MetaDataTypes.Bands], (int)envi[MetaDataTypes.Samples], (int)envi[MetaDataTypes.Lines]));
                Assert.Equal(("Spectral", "image/envi"), (image.SensorType, image.MimeType));
                using (var stream = await image.GetFullStreamAsync())
                using (var reader = new BinaryReader(stream))
                {
                    Assert.Equal(values.Length * sizeof(double), stream.Length);
                    Assert.Equal(values, values.Select(_ => reader.ReadDouble()));
                }
                // The spectral file is expected to give no thumbnail stream, only null.
                Assert.Null(await image.GetThumbnailStreamAsync());
            }
            finally
            {
                File.Delete(path);
            }
        }

        // A memory image over a slice of a larger buffer exposes only that slice, with its size.
        [Fact]
        public async Task MemoryImageStreamsOnlyItsSliceOfTheBuffer()
        {
            var buffer = new byte[] { 9, 9, 1, 2, 3, 9 };
            // The segment starts at offset 2 with a count of 3, so only the bytes 1, 2 and 3
            // should be visible, and none of the 9s around them.
            var image = new PNGMemoryImage(new ArraySegment<byte>(buffer, 2, 3), 3, 1);

            using (var stream = await image.GetFullStreamAsync())
            {
                var read = new byte[10];
                // Asking for 10 bytes shows that the stream ends where the slice ends, because
                // Read returns 3.
                Assert.Equal(3, stream.Read(read, 0, read.Length));
                Assert.Equal(new byte[] { 1, 2, 3 }, read.Take(3));
            }
            Assert.Equal((3, 1), (image.Width, image.Height));
            Assert.Empty(image.MetaData);
        }
    }
}
