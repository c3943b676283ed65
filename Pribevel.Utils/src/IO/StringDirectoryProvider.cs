/*
 * Wraps a fixed directory path, rejecting null or whitespace and trimming it, so "  data " becomes
 * "data"; Create makes it and any missing parents.
 */
using System;
using System.IO;

namespace Pribevel.Utils.IO
{
    public class StringDirectoryProvider : IDirectoryProvider
    {
        public string Directory { get; }

        public StringDirectoryProvider(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new ArgumentException("Directory cannot be null or whitespace");
            }

            Directory = directory.Trim();
        }

        public void Create()
        {
            System.IO.Directory.CreateDirectory(Directory);
        }
    }
}
