/*
 * Reads EXIF metadata from a file path or a stream with MetadataExtractor and condenses it into
 * one ImageMetadata summary of capture time, GPS position, camera settings and lens. Both Read
 * overloads pass the directory list to ExtractSummary. ExtractSummary takes the first IFD0,
 * Sub-IFD and GPS directory and formats each value as a string or a number. A missing directory or
 * tag leaves the matching field null.
 */
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using Pribevel.Shared.IO.Classes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Directory = MetadataExtractor.Directory;

namespace Pribevel.Utils
{
    public class ImageMetadataExtractor
    {
        public static ImageMetadata Read(string filename)
        {
            return ProcessDirectories(ImageMetadataReader.ReadMetadata(filename));
        }

        public static ImageMetadata Read(Stream image)
        {
            return ProcessDirectories(ImageMetadataReader.ReadMetadata(image));
        }

        private static ImageMetadata ProcessDirectories(IReadOnlyList<Directory> directories)
        {
            var result = new ImageMetadata();
            ExtractSummary(directories, result);
            return result;
        }

        private static void ExtractSummary(IReadOnlyList<Directory> directories, ImageMetadata result)
        {
            var ifd0 = directories.OfType<ExifIfd0Directory>().FirstOrDefault();
            var subIfdDirectory = directories.OfType<ExifSubIfdDirectory>().FirstOrDefault();
            var gps = directories.OfType<GpsDirectory>().FirstOrDefault();

            DateTime? dateTime;
            // The original capture time in the Sub-IFD is preferred and IFD0's DateTime is the
            // fallback; with neither, the date stays null.
            if (subIfdDirectory?.ContainsTag(ExifDirectoryBase.TagDateTimeOriginal) == true)
                dateTime = subIfdDirectory.GetDateTime(ExifDirectoryBase.TagDateTimeOriginal);
            else if (ifd0?.ContainsTag(ExifDirectoryBase.TagDateTime) == true)
                dateTime = ifd0.GetDateTime(ExifDirectoryBase.TagDateTime);
            else
                dateTime = default;

            var location = gps?.GetGeoLocation();
            var model = ifd0?.GetDescription(ExifDirectoryBase.TagModel);
            var program = subIfdDirectory?.GetDescription(ExifDirectoryBase.TagExposureProgram);
            var exposureTime = subIfdDirectory?.GetRationalMaybe(ExifDirectoryBase.TagExposureTime);
            var aperture = subIfdDirectory?.GetAperture();
            var iso = subIfdDirectory?.GetUInt16Maybe(ExifDirectoryBase.TagIsoEquivalent);
            var focal = subIfdDirectory?.GetRationalMaybe(ExifDirectoryBase.TagFocalLength)?.ToDouble();
            var whiteBalance = subIfdDirectory?.GetDescription(ExifDirectoryBase.TagWhiteBalance);

			// The Sub-IFD, where EXIF keeps the lens tags, is tried before IFD0; in each, TagLens
			// comes before TagLensModel.
			var lens = 
                subIfdDirectory?.GetDescription(ExifDirectoryBase.TagLens) ??
                subIfdDirectory?.GetDescription(ExifDirectoryBase.TagLensModel) ??
                ifd0?.GetDescription(ExifDirectoryBase.TagLens) ??
                ifd0?.GetDescription(ExifDirectoryBase.TagLensModel);

            var dof = CalculateDepthOfField(directories);
            var lightValue = CalculateLightValue(directories);

			double? altitude = gps?.ContainsTag(GpsDirectory.TagAltitude) == true ?
				gps.GetDouble(GpsDirectory.TagAltitude) : default(double?);

			// A missing altitude reference counts as 0, above sea level.
			int altitudeRef = gps?.ContainsTag(GpsDirectory.TagAltitudeRef) == true ?
				gps.GetInt32(GpsDirectory.TagAltitudeRef) : 0;

			// For example, an altitude of 12.5 with reference 1 becomes -12.5.
			if (altitude != null && altitudeRef == 1)
			{
				// below sea level, make it negative
				altitude = altitude * -1;
			}

			double? imgDirection = gps?.ContainsTag(GpsDirectory.TagImgDirection) == true
                ? gps.GetDouble(GpsDirectory.TagImgDirection) : default(double?);
            string imgDirectionRef = gps?.ContainsTag(GpsDirectory.TagImgDirectionRef) == true
                ? gps.GetString(GpsDirectory.TagImgDirectionRef) : null;
            
			// The DateTime converts implicitly to DateTimeOffset, which takes its offset from the
			// value's Kind.
			result.DateTaken = (DateTimeOffset?)dateTime;
			result.Latitude = location?.Latitude;
			result.Longitude = location?.Longitude;
			result.Altitude = altitude;
            result.ImageDirection = imgDirection;
            result.ImageDirectionRef = imgDirectionRef;
			result.Model = model;
			result.ExposureProgram = program;
			result.ExposureTime = exposureTime?.ToString();
			result.FNumber = PrintFNumber(aperture);
			result.ISO = (int?)iso;
			// Focal length gets one decimal and a unit, so 50 becomes "50.0 mm"; the decimal
			// separator follows the current culture.
			result.FocalLength = focal != null ? $"{focal:f1} mm" : null;
			result.WhiteBalance = whiteBalance;
			result.Lens = lens;
			result.DOF = dof?.ToString();
			// Light value is printed with one decimal, so 10.64 becomes "10.6".
			result.LightValue = lightValue != null ? $"{lightValue:f1}" : null;
		}

        private static string PrintFNumber(double? val)
        {
            if (val == null) return null;

            // F-numbers below 1 keep two decimals, as in "0.95"; all others get one, so 2.8 prints
            // as "2.8".
            if (val.Value < 1) return val.Value.ToString("f2");
            return val.Value.ToString("f1");
        }

        private static double? CalculateDepthOfField(IReadOnlyList<Directory> directories)
        {
            return default;
        }

        /// <summary>
        /// Computes the exposure value as log2(N² · 100 / (t · ISO)), which is EV at ISO 100. For
        /// f/4, 1/100 s and ISO 100 this is 16 · 100 / (0.01 · 100) = 1600, and log2 1600 ≈ 10.64.
        /// If any input is missing or zero, the result is null instead of a log of zero or a
        /// division by zero.
        /// </summary>
        private static double? CalculateLightValue(IReadOnlyList<Directory> directories)
        {
            var subIfdDirectory = directories.OfType<ExifSubIfdDirectory>().FirstOrDefault();

            ushort iso = subIfdDirectory?.GetUInt16Maybe(ExifDirectoryBase.TagIsoEquivalent) ?? 0;
            double shutterSpeed = subIfdDirectory?.GetRationalMaybe(ExifDirectoryBase.TagExposureTime)?.ToDouble() ?? 0;
            double fnumber = subIfdDirectory?.GetAperture() ?? 0.0;

            if (fnumber > 0 && shutterSpeed > 0 && iso > 0)
                return Math.Log((fnumber * fnumber * 100) / (shutterSpeed * iso)) / Math.Log(2);
            else
                return default;
        }

        private static int ConvertPixelsDimension(string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return 0;

            str = str.Replace("pixels", "");
            int.TryParse(str, out int result);
            return result;
        }

        private static DateTimeOffset? TryParseDate(string dateTime)
        {
            if (string.IsNullOrWhiteSpace(dateTime)) return default;

            if (DateTimeOffset.TryParseExact(dateTime,
                "yyyy:MM:dd HH:mm:ss",
                null,
                    DateTimeStyles.AssumeUniversal,
                    out DateTimeOffset dt))
            {
                return dt;
            }

            if (DateTimeOffset.TryParse(dateTime, out dt))
                return dt;

            return default;
        }
    }

    /// <summary>
    /// Turns a null directory, or a tag that is absent or cannot be read as the requested type,
    /// into null. This lets ExtractSummary chain calls without checking tags first.
    /// </summary>
    internal static class MetadataDirectoryExtensions
    {
        public static Rational? GetRationalMaybe(this Directory directory, int tagType)
        {
            if (directory != null)
            {
                if (directory.TryGetRational(tagType, out var r))
                    return r;
            }

            return default;
        }

        public static ushort? GetUInt16Maybe(this Directory directory, int tagType)
        {
            if (directory != null)
            {
                if (directory.TryGetUInt16(tagType, out var r))
                    return r;
            }

            return default;
        }

        public static double? GetAperture(this Directory subIfdDirectory)
        {
            var valType1 = subIfdDirectory?.GetRationalMaybe(ExifDirectoryBase.TagFNumber)?.ToDouble();
            var valType2 = subIfdDirectory?.GetRationalMaybe(ExifDirectoryBase.TagAperture)?.ToDouble();
            // The FNumber tag wins when positive. Otherwise the APEX aperture value Av converts as
            // N = 2^(Av/2), so Av 4 gives f/4. If both are zero or missing, the result is null.
            return valType1 is double v1 && v1 > 0 ? v1 : valType2 is double v2 && v2 > 0 ? Math.Pow(2, v2 / 2) : (double?)null;
        }
    }
}
