/*
 * Maps between sensor type strings and SensorSources values in both directions.
 */
namespace Pribevel.Imaging
{
    public static class SupportedSensorTypes
    {
        public const string RGB = "RGB";
        public const string DepthField = "DepthField";
        public const string Spectral = "Spectral";

        /// <summary>
        /// A null source, or any source other than DepthField1 or Spectral, falls back to RGB.
        /// </summary>
        public static string GetDefaultSourceSensorType(SensorSources? sensorSource)
        { 
            if (sensorSource == SensorSources.DepthField1) return DepthField;
            if (sensorSource == SensorSources.Spectral) return Spectral;
            return RGB;
        }

        /// <summary>
        /// Comparison is ordinal and case-sensitive. RGB accepts indices 0 to 2, while DepthField
        /// and Spectral accept only 0. Anything else, such as "rgb" or RGB with index 3, returns
        /// Unknown.
        /// </summary>
        public static SensorSources GetDefaultSensorSourceByIndex(string sensorType, int index)
        {
            if (sensorType == RGB)
            {
                if (index == 0) return SensorSources.RGB1;
                if (index == 1) return SensorSources.RGB2;
                if (index == 2) return SensorSources.RGB3;
            }
            if (sensorType == DepthField && index == 0) return SensorSources.DepthField1;
            if (sensorType == Spectral && index == 0) return SensorSources.Spectral;
            return SensorSources.Unknown;
        }
    }
}
