/*
 * Holds one image's ENVI header fields; the serializer leaves a numeric field null when its key is
 * missing or does not parse as an integer.
 */
namespace Pribevel.Store.Metadata
{
    public class EnviImageMetadata
    {
        public int? Samples { get; set; }
        public int? Bands { get; set; }
        public int? Lines { get; set; }
        public int? ByteOrder { get; set; }
        public int? DataType { get; set; }
        public string FileType { get; set; }
        public int? HeaderOffset { get; set; }
        public string Interleave { get; set; }
        public string WavelengthUnits { get; set; }
        public double[] Wavelength { get; set; }
    }
}
