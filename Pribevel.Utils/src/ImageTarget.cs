/*
 * Copies, clones, compares and renames imagery targets. An ImageryTarget holds the five Guids,
 * name, depth range and X/Y/Z position that identify where an image goes. AutoIncrementImageName
 * produces the next name in a numbered series by incrementing the name's trailing digits.
 */
using Pribevel.Shared.IO.Classes;
using Pribevel.Utils.Helpers;
using System;
using System.Text.RegularExpressions;

namespace Pribevel.Utils
{
    public static class ImageTargetExtensions
    {
        /// <summary>
        /// A null source leaves the clone as a new, all-default target, because CopyFrom's null
        /// return is ignored.
        /// </summary>
        public static ImageryTarget Clone(this ImageryTarget src)
        {
            var result = new ImageryTarget();
            result.CopyFrom(src);
            return result;
        }

        public static ImageryTarget CopyFrom(this ImageryTarget dest, ImageryTarget src)
        {
            // Returns null without copying when either side is null; otherwise it returns dest so
            // calls can chain.
            if (dest == null || src == null) return null;

            dest.WorkspaceTargetId = src.WorkspaceTargetId;
            dest.DatasetTargetId = src.DatasetTargetId;
            dest.ImageryTypeTargetId = src.ImageryTypeTargetId;
            dest.ImageTypeTargetId = src.ImageTypeTargetId;
            dest.CollectionTargetId = src.CollectionTargetId;
            dest.ImageryName = src.ImageryName;
            dest.StartDepth = src.StartDepth;
            dest.EndDepth = src.EndDepth;
            dest.X = src.X;
            dest.Y = src.Y;
            dest.Z = src.Z;
            return dest;
        }

        public static string AutoIncrementImageName(this ImageryTarget target)
        {
            // The whole run of trailing digits is matched and incremented, keeping its width:
            // "img0099" becomes "img0100" and "img9" becomes "img10". A name without trailing
            // digits comes back unchanged, and so does a digit run too long to parse as an int.
            var fileNameHasNumberRegex = new Regex(@"([0-9]+?)$");
            return string.IsNullOrEmpty(target.ImageryName)
                ? null
                : fileNameHasNumberRegex.Replace(target.ImageryName, match =>
                {
                    var numberPart = match.Groups[1].Value;
                    if (match.Groups.Count > 0 && int.TryParse(numberPart, out var newNumber))
                        return (++newNumber).ToString().PadLeft(numberPart.Length, '0');

                    return numberPart;
                });
        }

        public static string AutoIncrementImageName(this string imageryName)
        {
            // Uses the same rule as the ImageryTarget overload, applied to a bare name; a null or
            // empty name gives null.
            var fileNameHasNumberRegex = new Regex(@"([0-9]+?)$");
            return string.IsNullOrEmpty(imageryName)
                ? null
                : fileNameHasNumberRegex.Replace(imageryName, match =>
                {
                    var numberPart = match.Groups[1].Value;
                    if (match.Groups.Count > 0 && int.TryParse(numberPart, out var newNumber))
                        return (++newNumber).ToString().PadLeft(numberPart.Length, '0');

                    return numberPart;
                });
        }

        public static bool Matches(this INamedImageryTarget target, string workspaceName, string datasetName)
        {
            return target.WorkspaceTargetName.EqualsIgnoreCase(workspaceName) &&
                target.DatasetTargetName.EqualsIgnoreCase(datasetName);
        }
    }

    public class ImageryTarget
    {
        public Guid WorkspaceTargetId { get; set; }
        public Guid DatasetTargetId { get; set; }

        public Guid ImageryTypeTargetId { get; set; }
        public Guid ImageTypeTargetId { get; set; }
        public Guid CollectionTargetId { get; set; }
        public string ImageryName { get; set; }

        public double? StartDepth { get; set; }
        public double? EndDepth { get; set; }

        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Z { get; set; }

        /// <summary>
        /// True only when none of the five ids is Guid.Empty.
        /// </summary>
        public bool HasAllIdProperties => WorkspaceTargetId != default &&
           DatasetTargetId != default &&
           ImageryTypeTargetId != default &&
           ImageTypeTargetId != default &&
           CollectionTargetId != default;
    }
}
