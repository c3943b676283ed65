/*
 * Builds an image file name from a collection, an image type name and optional coordinates or
 * depths, choosing the pattern by GeometryType. The optional values can be set after construction
 * and the name is rebuilt on each read, so it reflects their current values.
 */
using System;
using Pribevel.Shared.IO.Classes;

namespace Pribevel.Utils.IO
{
    public class MirrorImageFileName : IFileNameProvider
    {
        public string Collection { get; }

        public string ImageTypeName { get; }

        public double? StartDepth { get; set; }

        public double? EndDepth { get; set; }

        public double? X { get; set; }

        public double? Y { get; set; }

        public double? Z { get; set; }

        public ImageryType.GeometryTypes GeometryType { get; }

        public string MimeType { get; }

        public string FileNameWithoutExtension => BuildFileNameWithoutExtension();

        public string FileName => FileNameWithoutExtension + FileExtensions.FromMimeType(MimeType);

        public MirrorImageFileName(string collection, string imageTypeName, ImageryType.GeometryTypes geometryType, string mimeType)
        {
            Collection = Ensure.String.IsNotNullOrWhiteSpace(collection);
            ImageTypeName = Ensure.String.IsNotNullOrWhiteSpace(imageTypeName);
            GeometryType = geometryType;
            MimeType = Ensure.String.IsNotNullOrWhiteSpace(mimeType);
        }

        private string BuildFileNameWithoutExtension()
        {
            // Point gives Collection_X_Y_Z_Type, Scalar gives Collection_Start_End_Type, any other
            // kind Collection_Type; a null value drops its part along with its underscore.
            switch (GeometryType)
            {
                case ImageryType.GeometryTypes.Point:
                    return Collection + FormatPoint(X) + FormatPoint(Y) + FormatPoint(Z) + "_" + ImageTypeName;
                case ImageryType.GeometryTypes.Scalar:
                    return Collection + FormatDepth(StartDepth) + FormatDepth(EndDepth) + "_" + ImageTypeName;
                default:
                    return Collection + "_" + ImageTypeName;
            }
        }

        /// <summary>
        /// Coordinates use the default double text, so their number format follows the current
        /// culture.
        /// </summary>
        private static string FormatPoint(double? value)
        {
            return value.HasValue ? $"_{value.Value}" : string.Empty;
        }

        /// <summary>
        /// Depths use four decimals, so collection C1 with StartDepth 12.5 and EndDepth 13 yields
        /// C1_12.5000_13.0000_ followed by the type name.
        /// </summary>
        private static string FormatDepth(double? value)
        {
            return value.HasValue ? $"_{value.Value:F4}" : string.Empty;
        }
    }
}
