/*
 * Models the outcome of classifying OCR regions and the constraints a read value is described by.
 * CompletedClassification collects the regions that succeeded and failed and stores each extracted
 * value under a unique key. Values under recognised keys are also copied into a typed NamedResult.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Pribevel.Utils;
namespace Pribevel.Imaging.OCR
{
    public class CompletedClassification
    {
        public IList<RegionClassifier> SuccesfulRegions { get; internal set; } = new List<RegionClassifier>();
        public IList<RegionClassifier> FailedRegions { get; internal set; } = new List<RegionClassifier>();
        public IDictionary<string, object> Results { get; internal set; } = new Dictionary<string, object>();
        public INamedImageryTarget NamedResult { get; internal set; } = new NamedImageryTarget();

        /// <summary>
        /// A repeated key gets " - copy" appended until it is unique: a second "name" becomes "name
        /// - copy" and a third becomes "name - copy - copy". Because the switch sees the renamed
        /// key, only the first value for a key reaches NamedResult. A null key throws from
        /// ContainsKey.
        /// </summary>
        internal void InsertValue(string key, object val)
        {
            while (Results.ContainsKey(key))
                key += " - copy";
            Results.Add(key, val);
            switch (key)
            {
                case "workspace":
                    NamedResult.WorkspaceTargetName = val as string;
                    break;
                case "dataset":
                    NamedResult.DatasetTargetName = val as string;
                    break;
                case "collection":
                    // Collection names are upper-cased using the current culture, and spaces
                    // become hyphens, so "box a 1" becomes "BOX-A-1". A non-string value gives
                    // null.
                    NamedResult.CollectionTargetName = (val as string)?.ToUpper().Replace(" ", "-");
                    break;
                case "imagerytype":
                    NamedResult.ImageryTypeTargetName = val as string;
                    break;
                case "imagetype":
                    NamedResult.ImageTypeTargetName = val as string;
                    break;
                case "name":
                case "imageryname":
                    NamedResult.ImageryName = val as string;
                    break;
                case "startdepth":
                    // The "as double?" conversion succeeds only for a boxed double; a boxed int or
                    // a numeric string sets the property to null.
                    NamedResult.StartDepth = val as double?;
                    break;
                case "enddepth":
                    NamedResult.EndDepth = val as double?;
                    break;
                case "x":
                    NamedResult.X = val as double?;
                    break;
                case "y":
                    NamedResult.Y = val as double?;
                    break;
                case "z":
                    NamedResult.Z = val as double?;
                    break;
                default:
                    break;
            }
        }
    }
	
	/// <summary>
	/// Defaults: DataType is "string", and MinNumber and MaxNumber sit at negative and positive
	/// infinity, so every finite number lies in range. AllowCharacters and StringContain start as
	/// null, and AllowEmptyNull starts as false.
	/// </summary>
	public class OcrConstraint
    {
		public string DataType { get; set; } = "string";
		public double MinNumber { get; set; } = double.NegativeInfinity;
		public double MaxNumber { get; set; } = double.PositiveInfinity;
		public IEnumerable<char> AllowCharacters { get; set; }
		public string StringContain { get; set; }
		public bool AllowEmptyNull { get; set; }
	}

}
