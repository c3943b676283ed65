/*
 * Maps an INamedImageryTarget to a folder path and file name following a NamedTargetPathRule, and
 * parses such paths back into a target. Both directions use the same tokens: w, d, c, it and t for
 * the workspace, dataset, collection, imagery type and image type names; n for the imagery name;
 * and sd, ed, x, y and z for the depths and coordinates, with "Na" standing for a null number.
 * GetFullPathWithoutExtension joins GetFolderPath and GetFileNameWithoutExtension. ReadFullPath
 * runs ReadFolderPath and then ReadFileName on one target, so a component present in both takes
 * the file-name value.
 */
using Pribevel.Telemetry;
using System;
using System.IO;
using System.Linq;

namespace Pribevel.Utils
{
    public class PathTargetConverter
    {
        #region Get full path format

        /// <summary>
        /// No extension is added; rule.Extension is not read here.
        /// </summary>
        public static string GetFullPathWithoutExtension(INamedImageryTarget target, NamedTargetPathRule rule)
        {
            return Path.Combine(GetFolderPath(target, rule), GetFileNameWithoutExtension(target, rule));
        }

        public static string GetFolderPath(INamedImageryTarget target, NamedTargetPathRule rule)
        {
            // A null StartDirectory gives a path relative to the current directory.
            var path = rule.StartDirectory ?? "";
            // With no folder structure, the five names are combined in the fixed order workspace,
            // dataset, collection, imagery type, image type, skipping each one whose location is
            // FixedNoPath. Path.Combine throws ArgumentNullException on a null name, so every
            // included name must be set.
            if (string.IsNullOrWhiteSpace(rule.FolderStructure))
            {
                if (rule.WorkspaceLocation != SourceLocation.FixedNoPath) path = Path.Combine(path, target.WorkspaceTargetName);
                if (rule.DatasetLocation != SourceLocation.FixedNoPath) path = Path.Combine(path, target.DatasetTargetName);
                if (rule.CollectionLocation != SourceLocation.FixedNoPath) path = Path.Combine(path, target.CollectionTargetName);
                if (rule.ImageryTypeLocation != SourceLocation.FixedNoPath) path = Path.Combine(path, target.ImageryTypeTargetName);
                if (rule.ImageTypeLocation != SourceLocation.FixedNoPath) path = Path.Combine(path, target.ImageTypeTargetName);
            }
            else
            {
                // The structure is split on single backslashes, so the default w\d\c\it\t yields
                // five tokens. In this branch the location settings are not consulted, and an
                // unrecognised token adds no folder.
                var folderList = rule.FolderStructure.Split('\\');
                foreach (var folder in folderList)
                {
                    switch (folder)
                    {
                        case "w":
                            path = Path.Combine(path, target.WorkspaceTargetName);
                            break;
                        case "d":
                            path = Path.Combine(path, target.DatasetTargetName);
                            break;
                        case "c":
                            path = Path.Combine(path, target.CollectionTargetName);
                            break;
                        case "it":
                            path = Path.Combine(path, target.ImageryTypeTargetName);
                            break;
                        case "t":
                            path = Path.Combine(path, target.ImageTypeTargetName);
                            break;
                        case "n":
                            path = Path.Combine(path, target.ImageryName);
                            break;
                        case "sd":
                            // A null depth becomes a folder named "Na"; a value is formatted with
                            // the current culture, so 10.5 may become "10.5" or "10,5".
                            path = target.StartDepth != null ? Path.Combine(path, target.StartDepth.ToString()) : Path.Combine(path, "Na");
                            break;
                        case "ed":
                            path = target.EndDepth != null ? Path.Combine(path, target.EndDepth.ToString()) : Path.Combine(path, "Na");
                            break;
                        case "x":
                            path = target.X != null ? Path.Combine(path, target.X.ToString()) : Path.Combine(path, "Na");
                            break;
                        case "y":
                            path = target.Y != null ? Path.Combine(path, target.Y.ToString()) : Path.Combine(path, "Na");
                            break;
                        case "z":
                            path = target.Z != null ? Path.Combine(path, target.Z.ToString()) : Path.Combine(path, "Na");
                            break;
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Appends one part per FileExp token and puts FileSeperator between consecutive tokens.
        /// With the default "c_sd_ed_t", collection "C1", start depth 12, end depth 13.5 and image
        /// type "Core" give "C1_12_13.5_Core". A null name appends nothing, and an unrecognised
        /// token still gets its separators, leaving an empty part.
        /// </summary>
        public static string GetFileNameWithoutExtension(INamedImageryTarget target, NamedTargetPathRule rule)
        {
            var ruleList = rule.FileExp.Split('_');
            var fileName = "";
            int i = 0;
            foreach (var r in ruleList)
            {
                switch (r)
                {
                    case "w":
                        fileName += target.WorkspaceTargetName;
                        break;
                    case "d":
                        fileName += target.DatasetTargetName;
                        break;
                    case "c":
                        fileName += target.CollectionTargetName;
                        break;
                    case "it":
                        fileName += target.ImageryTypeTargetName;
                        break;
                    case "t":
                        fileName += target.ImageTypeTargetName;
                        break;
                    case "n":
                        fileName += target.ImageryName;
                        break;
                    case "sd":
                        fileName += target.StartDepth != null ? target.StartDepth.ToString() : "Na";
                        break;
                    case "ed":
                        fileName += target.EndDepth != null ? target.EndDepth.ToString() : "Na";
                        break;
                    case "x":
                        fileName += target.X != null ? target.X.ToString() : "Na";
                        break;
                    case "y":
                        fileName += target.Y != null ? target.Y.ToString() : "Na";
                        break;
                    case "z":
                        fileName += target.Z != null ? target.Z.ToString() : "Na";
                        break;
                    // Writes the depth pair and then the X, Y, Z triple, each only when at least
                    // one of its values is set, so the number of parts varies. Start depth 5 with
                    // everything else null gives "5_Na", and only X of 2 gives "2_Na_Na".
                    case "location":
                        if (target.StartDepth != null || target.EndDepth != null)
                        {
                            fileName += target.StartDepth != null ? target.StartDepth.ToString() : "Na";
                            fileName += rule.FileSeperator;
                            fileName += target.EndDepth != null ? target.EndDepth.ToString() : "Na";
                        }

                        if (target.X != null || target.Y != null || target.Z != null)
                        {

                            // Separates the coordinates from the depth pair only when that pair
                            // was written.
                            if (target.StartDepth != null || target.EndDepth != null)
                                fileName += rule.FileSeperator;

                            fileName += target.X != null ? target.X.ToString() : "Na";
                            fileName += rule.FileSeperator;
                            fileName += target.Y != null ? target.Y.ToString() : "Na";
                            fileName += rule.FileSeperator;
                            fileName += target.Z != null ? target.Z.ToString() : "Na";
                        }
                        break;
                }

                // Skips the separator after the last token, so "c_sd" yields two parts joined by
                // one separator.
                if (i != ruleList.Length - 1)
                {
                    fileName += rule.FileSeperator;
                }

                i++;
            }
            return fileName;
        }


        #endregion

        #region Parse full path into a ImageUploadTarget

        /// <summary>
        /// filePath must include the file name: the folder part is parsed from the whole path, and
        /// the name part from the file name without its extension. The same instance is filled in
        /// and returned, so a passed-in val is changed in place.
        /// </summary>
        public static INamedImageryTarget ReadFullPath(string filePath, NamedTargetPathRule rule, INamedImageryTarget val = null, bool throwExc = false)
        {
            if (val == null)
            {
                val = new NamedImageryTarget();
            }

            val = PathTargetConverter.ReadFolderPath(filePath, rule, val, throwExc);
            val = PathTargetConverter.ReadFileName(Path.GetFileNameWithoutExtension(filePath), rule, val, throwExc);
            return val;
        }

        public static INamedImageryTarget ReadFolderPath(string file, NamedTargetPathRule rule, INamedImageryTarget val = null, bool throwExc = false)
        {
            if (val == null)
            {
                val = new NamedImageryTarget();
            }

            // remove filename
            var filterPath = file.Replace(Path.GetFileName(file), "");
            // Throws if StartDirectory is null or empty, because Replace rejects an empty
            // oldValue. A trailing separator on it is left in the path for the Substring below.
            filterPath = filterPath.Replace(rule.StartDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), "");

            // Drops the first character, the separator left after StartDirectory was removed, and
            // the last, the separator before the file name. With StartDirectory C:\root and file
            // C:\root\W1\D1\C1\Raw\Core\a.jpg, the text \W1\D1\C1\Raw\Core\ becomes
            // W1\D1\C1\Raw\Core. A file directly under StartDirectory leaves too little text, and
            // Substring throws ArgumentOutOfRangeException.
            filterPath = filterPath.Substring(1, filterPath.Length - 2);


            string[] folders = new string[0];
            // Splits on the platform's primary separator when present, otherwise on the alternate
            // one; a single folder name contains neither and yields one element.
            if (filterPath.Contains(Path.DirectorySeparatorChar.ToString()))
                folders = filterPath.Split(Path.DirectorySeparatorChar);
            else
                folders = filterPath.Split(Path.AltDirectorySeparatorChar);

            // A blank FolderStructure reads the default layout that GetFolderPath writes.
            var locations = new[] { rule.WorkspaceLocation, rule.DatasetLocation, rule.CollectionLocation, rule.ImageryTypeLocation, rule.ImageTypeLocation };
            // The default list mirrors GetFolderPath's blank-structure order, keeping a token only
            // when its location is not FixedNoPath; with DatasetLocation set to FixedNoPath it is
            // w, c, it, t.
            var pathOrderList = string.IsNullOrWhiteSpace(rule.FolderStructure)
                ? new[] { "w", "d", "c", "it", "t" }.Where((folder, i) => locations[i] != SourceLocation.FixedNoPath).ToArray()
                : rule.FolderStructure.Split(new Char[] { '\\' }); ;
            // On a folder depth that differs from the structure, the target is returned unchanged
            // unless throwExc is set.
            if (folders.Length != pathOrderList.Length)
            {
                if (throwExc)
                    throw new ArgumentException("Unknown folder path " + file);
                else
                    return val;
            }

            // Folders are matched to tokens by position. Only w, d, c, it and t are assigned, and
            // only when that component's location is Fixed or Path. Tokens such as n or sd just
            // take up a position, and a File or FixedNoPath location leaves the field as it was.
            for (int i = 0; i < pathOrderList.Length; i++)
            {
                switch (pathOrderList[i])
                {
                    case "w":
                        if (rule.WorkspaceLocation == SourceLocation.Fixed || rule.WorkspaceLocation == SourceLocation.Path)
                            val.WorkspaceTargetName = folders[i];
                        break;
                    case "d":
                        if (rule.DatasetLocation == SourceLocation.Fixed || rule.DatasetLocation == SourceLocation.Path)
                            val.DatasetTargetName = folders[i];
                        break;
                    case "c":
                        if (rule.CollectionLocation == SourceLocation.Fixed || rule.CollectionLocation == SourceLocation.Path)
                            val.CollectionTargetName = folders[i];
                        break;
                    case "it":
                        if (rule.ImageryTypeLocation == SourceLocation.Fixed || rule.ImageryTypeLocation == SourceLocation.Path)
                            val.ImageryTypeTargetName = folders[i];
                        break;
                    case "t":
                        if (rule.ImageTypeLocation == SourceLocation.Fixed || rule.ImageTypeLocation == SourceLocation.Path)
                            val.ImageTypeTargetName = folders[i];
                        break;
                }
            }

            return val;
        }

        /// <summary>
        /// rawName is the file name without extension. It is split on each character of
        /// FileSeperator and must give exactly as many parts as FileExp has tokens; otherwise val
        /// is returned unchanged, or an ArgumentException is thrown when throwExc is set. With
        /// "c_sd_ed_t", "C1_12_13.5_Core" fills collection C1, depths 12 and 13.5 and image type
        /// Core. A collection named "C_1" adds a part, so the whole name is rejected.
        /// </summary>
        public static INamedImageryTarget ReadFileName(string rawName, NamedTargetPathRule rule, INamedImageryTarget val = null, bool throwExc = false)
        {
            if (val == null)
            {
                val = new NamedImageryTarget();
            }

            var expectedLength = rule.FileExp.Split('_').Length;
            var parts = rawName.Split(rule.FileSeperator.ToCharArray());
            if (parts.Length == expectedLength) // just to make it simple for know..
            {
                var ruleList = rule.FileExp.Split('_');
                double dResult = 0;
                for (int i = 0; i < ruleList.Length; i++)
                {
                    // Tokens with no case here, including location, skip their part.
                    switch (ruleList[i])
                    {
                        case "w":
                            val.WorkspaceTargetName = parts[i];
                            break;
                        case "d":
                            val.DatasetTargetName = parts[i];
                            break;
                        case "c":
                            val.CollectionTargetName = parts[i];
                            break;
                        case "it":
                            val.ImageryTypeTargetName = parts[i];
                            break;
                        case "t":
                            val.ImageTypeTargetName = parts[i];
                            break;
                        case "n":
                            val.ImageryName = parts[i];
                            break;
                        case "sd":
                            // Numbers are parsed with the current culture; a part that does not
                            // parse, such as "Na", sets the value to null rather than keeping the
                            // old one.
                            if (double.TryParse(parts[i], out dResult))
                                val.StartDepth = dResult;
                            else
                                val.StartDepth = null;
                            break;
                        case "ed":
                            if (double.TryParse(parts[i], out dResult))
                                val.EndDepth = dResult;
                            else
                                val.EndDepth = null;
                            break;
                        case "x":
                            if (double.TryParse(parts[i], out dResult))
                                val.X = dResult;
                            else
                                val.X = null;
                            break;
                        case "y":
                            if (double.TryParse(parts[i], out dResult))
                                val.Y = dResult;
                            else
                                val.Y = null;
                            break;
                        case "z":
                            if (double.TryParse(parts[i], out dResult))
                                val.Z = dResult;
                            else
                                val.Z = null;
                            break;
                    }
                }
            }
            else
            {
                if (throwExc)
                    throw new ArgumentException("Unexpected file name format: " + rawName);
                else
                    return val;
            }
            return val;
        }

        #endregion

        /// <summary>
        /// Fixed and Path both let a component be read from and counted in the path, and
        /// FixedNoPath removes it from the default folder layout. File is not named by these
        /// methods, so such a component is written in the default layout but never read from
        /// folders or counted by TotalPathVariables.
        /// </summary>
        public enum SourceLocation { Fixed, FixedNoPath, Path, File }
    }
}
