/*
 * Checks that a named imagery target becomes a folder path plus a file name under a rule's start
 * directory, and that the path reads back to the same names and depths. It also checks that a file
 * name or folder path of another shape is returned with its fields left null by default, and
 * throws `ArgumentException` when `throwExc` is true.
 */
using System;
using System.IO;
using Pribevel.Utils;
using Xunit;

namespace Pribevel.Tests.Utils
{
    public class PathTargetConverterTests
    {
        /// <summary>
        /// Shared rule rooted at a "mirror" folder in the temp directory; each test sets its own
        /// folder structure or trailing separator on a copy of this start directory.
        /// </summary>
        private static readonly NamedTargetPathRule Rule = new NamedTargetPathRule { StartDirectory = Path.Combine(Path.GetTempPath(), "mirror") };

        // The same path reads back under the default layout (a blank structure) and under a start
        // folder given with a trailing separator.
        [Theory]
        [InlineData("w\\d\\c\\it\\t", "")]
        [InlineData("", "")]
        [InlineData("w\\d\\c\\it\\t", "/")]
        public void PathBuiltFromATargetReadsBackToTheSameTarget(string folderStructure, string startDirectoryEnd)
        {
            // A blank structure is expected to give the same layout as the explicit "w\d\c\it\t"
            // one, and a trailing "/" on the start folder must not change the built path.
            var rule = new NamedTargetPathRule { StartDirectory = Rule.StartDirectory + startDirectoryEnd, FolderStructure = folderStructure };
            var target = new NamedImageryTarget
            {
                WorkspaceTargetName = "Site",
                DatasetTargetName = "Drilling",
                CollectionTargetName = "HOLE01",
                ImageryTypeTargetName = "Core",
                ImageTypeTargetName = "Dry",
                StartDepth = 10.5,
                EndDepth = 12,
            };

            var path = PathTargetConverter.GetFullPathWithoutExtension(target, rule);
            // Expected layout is the start directory, then one folder for each of workspace,
            // dataset, collection, imagery type and image type, then a file named
            // collection_start_end_type; 10.5 goes through `ToString()` so the expectation follows
            // the current culture, and 12 prints as "12".
            Assert.Equal(Path.Combine(Rule.StartDirectory, "Site", "Drilling", "HOLE01", "Core", "Dry", "HOLE01_" + 10.5.ToString() + "_12_Dry"), path);

            // ".jpg" is appended only here, so reading must drop the extension before parsing the
            // file name.
            var read = PathTargetConverter.ReadFullPath(path + ".jpg", rule);

            Assert.Equal("Site", read.WorkspaceTargetName);
            Assert.Equal("Drilling", read.DatasetTargetName);
            Assert.Equal("HOLE01", read.CollectionTargetName);
            Assert.Equal("Core", read.ImageryTypeTargetName);
            Assert.Equal("Dry", read.ImageTypeTargetName);
            Assert.Equal(10.5, read.StartDepth);
            Assert.Equal(12, read.EndDepth);
        }

        [Fact]
        public void FileNameOfAnotherShapeIsLeftUnreadOrRefused()
        {
            // Three underscore parts instead of four (the end depth is missing), so the name does
            // not match collection_start_end_type.
            var read = PathTargetConverter.ReadFileName("HOLE01_10.5_Dry", Rule);

            Assert.Null(read.CollectionTargetName);
            Assert.Throws<ArgumentException>(() => PathTargetConverter.ReadFileName("HOLE01_10.5_Dry", Rule, throwExc: true));
        }

        [Fact]
        public void FolderPathOfAnotherDepthIsLeftUnreadOrRefused()
        {
            // Only two folders sit below the start directory where the layout needs five.
            var path = Path.Combine(Rule.StartDirectory, "Site", "Drilling", "HOLE01_10.5_12_Dry.jpg");

            Assert.Null(PathTargetConverter.ReadFolderPath(path, Rule).WorkspaceTargetName);
            Assert.Throws<ArgumentException>(() => PathTargetConverter.ReadFolderPath(path, Rule, throwExc: true));
        }
    }
}
