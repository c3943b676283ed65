/*
 * Describes how a named imagery target is laid out on disk: the root directory, the order of
 * folder tokens, the file-name token expression and the separator between file-name parts. It also
 * records where each name component is taken from. PathTargetConverter reads these settings both
 * to build a path and to parse one back.
 */
using Pribevel.Telemetry;
using System.IO;
using static Pribevel.Utils.PathTargetConverter;

namespace Pribevel.Utils
{
    public class NamedTargetPathRule
    {
        /// <summary>
        /// Counts the five name components whose location is Fixed or Path, giving 0 to 5;
        /// ImageryNameLocation is not counted. With every location at its default of Path the
        /// result is 5.
        /// </summary>
        public int TotalPathVariables()
        {
            int totalNote = 0;

            if (WorkspaceLocation == SourceLocation.Fixed || WorkspaceLocation == SourceLocation.Path)
                totalNote++;

            if (DatasetLocation == SourceLocation.Fixed || DatasetLocation == SourceLocation.Path)
                totalNote++;

            if (CollectionLocation == SourceLocation.Fixed || CollectionLocation == SourceLocation.Path)
                totalNote++;

            if (ImageryTypeLocation == SourceLocation.Fixed || ImageryTypeLocation == SourceLocation.Path)
                totalNote++;

            if (ImageTypeLocation == SourceLocation.Fixed || ImageTypeLocation == SourceLocation.Path)
                totalNote++;


            return totalNote;
        }

        #region properties

        public SourceLocation WorkspaceLocation { get; set; } = SourceLocation.Path;
        public SourceLocation DatasetLocation { get; set; } = SourceLocation.Path;
        public SourceLocation CollectionLocation { get; set; } = SourceLocation.Path;
        public SourceLocation ImageryTypeLocation { get; set; } = SourceLocation.Path;
        public SourceLocation ImageTypeLocation { get; set; } = SourceLocation.Path;
        public SourceLocation ImageryNameLocation { get; set; } = SourceLocation.Path;

        public string StartDirectory { get; set; } = "";
        /// <summary>
        /// Joins file-name tokens when writing; when reading, every character of it acts as a split
        /// character.
        /// </summary>
        public string FileSeperator { get; set; } = "_";
        public string FolderStructure { get; set; } = "w\\d\\c\\it\\t"; // each represent a folder name with the \\ as path seperator
        public string Extension { get; set; } = "";
        /// <summary>
        /// Tokens are always split on '_', whatever FileSeperator holds. With the defaults,
        /// collection "C1", start depth 10.5, no end depth and image type "Core" give
        /// "C1_10.5_Na_Core".
        /// </summary>
        public string FileExp { get; set; } = "c_sd_ed_t";

        #endregion
    }
}
