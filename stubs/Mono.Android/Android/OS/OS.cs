// Stand-in for Android.OS (Mono.Android): bundles, the build version, the storage folder names and
// StatFs over the machine's drive.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    public class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;

    }

    public enum BuildVersionCodes
    {
        M = 23,
        N = 24,
        NMr1 = 25,
        P = 28,
        R = 30,
        S = 31,
        Tiramisu = 33
    }

    public static class Build
    {
        /// <summary>
        /// Manufacturer and Model are fixed strings here, unlike Android, which reports the
        /// device's own maker and model.
        /// </summary>
        public static string Manufacturer => "Stand-in";

        public static string Model => "Headless";

        public static class VERSION
        {
            /// <summary>
            /// The API level the binding targets (Android 13).
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;

            public static string Release => "13";
        }
    }

    public static class Environment
    {
        public static string DirectoryPictures => "Pictures";
        public static string DirectoryDownloads => "Download";
    }

    /// <summary>
    /// Block figures of the drive that holds the path, in 4096-byte blocks.
    /// </summary>
    public class StatFs : Java.Lang.Object
    {
        /// <summary>
        /// The block size is fixed at 4096 here, whereas Android reports the file system's own
        /// block size. Each count is a byte figure of the drive divided by it, rounded down.
        /// </summary>
        const long Block = 4096;
        readonly DriveInfo drive;

        public StatFs(string path)
        {
            var full = System.IO.Path.GetFullPath(path);
            DriveInfo best = null;
            foreach (var candidate in DriveInfo.GetDrives())
            {
                try
                {
                    if (candidate.IsReady && full.StartsWith(candidate.RootDirectory.FullName, StringComparison.Ordinal)
                        && (best == null || candidate.RootDirectory.FullName.Length > best.RootDirectory.FullName.Length))
                        best = candidate;
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            drive = best ?? new DriveInfo(System.IO.Path.GetPathRoot(full));
        }

        public long BlockSizeLong => Block;
        public long BlockCountLong => drive.TotalSize / Block;
        public long AvailableBlocksLong => drive.AvailableFreeSpace / Block;
        public long FreeBlocksLong => drive.TotalFreeSpace / Block;

        public int BlockSize => (int)Block;
        public int BlockCount => (int)Math.Min(int.MaxValue, BlockCountLong);
        public int AvailableBlocks => (int)Math.Min(int.MaxValue, AvailableBlocksLong);
        public int FreeBlocks => (int)Math.Min(int.MaxValue, FreeBlocksLong);
    }
}
