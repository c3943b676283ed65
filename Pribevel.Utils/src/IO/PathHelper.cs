/*
 * Tests whether a path string is rejected by the DirectoryInfo or FileInfo constructor, returning
 * true only when that constructor throws ArgumentException. Null or empty input returns false
 * without any check.
 */
using System;
using System.IO;

namespace Pribevel.Utils.IO
{
    public static class PathHelper
    {
        public static bool DirectoryHasInvalidChars(string path)
        {
            var hasInvalidChars = false;

            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    // Pass the filepath to DirectoryInfo
                    new DirectoryInfo(path);
                }
                catch (ArgumentException)
                {
                    // Only ArgumentException counts as invalid characters; any other exception
                    // from the constructor reaches the caller.
                    hasInvalidChars = true;
                }
            }

            return hasInvalidChars;
        }

        public static bool FilePathHasInvalidChars(string path)
        {
            var hasInvalidChars = false;

            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    // Pass the filepath to FileInfo
                    new FileInfo(path);
                }
                catch (ArgumentException)
                {
                    hasInvalidChars = true;
                }
            }

            return hasInvalidChars;
        }
    }
}
