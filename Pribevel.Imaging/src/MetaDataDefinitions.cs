/*
 * String constants serve as keys for image metadata, so callers share one spelling instead of
 * repeating literals.
 */
namespace Pribevel.Imaging
{
    public class MetaDataDefinitions
    {
        public const string EnviDefinition = "ENVI";
        public const string LocationDefinitionKey = "ImageLocation";
    }

    /// <summary>
    /// Values are lowercase and some contain spaces, and several match field names of the ENVI
    /// header format. Lookups must use these exact strings.
    /// </summary>
    public class MetaDataTypes
    {
        public const string Width = "width";
        public const string Height = "height";
        public const string Samples = "samples";
        public const string Bands = "bands";
        public const string Lines = "lines";
        public const string ByteOrder = "byte order";
        public const string DataType = "data type";
        public const string FileType = "file type";
        public const string HeaderOffset = "header offset";
        public const string Interleave = "interleave";
        public const string WavelengthUnits = "wavelength units";
        public const string Wavelength = "wavelength";
    }
}
