/*
 * Reports storage, Java heap figures and a device id for the core app. Storage properties query
 * the app's external files directory through StatFs on every read; the RAM properties read the
 * process's Java Runtime.
 */
using Android.Provider;
using Pribevel.Mobile.Core.Services;
using Java.Lang;

[assembly: Xamarin.Forms.Dependency(typeof(Pribevel.Mobile.Droid.Services.NativePlatform))]
namespace Pribevel.Mobile.Droid.Services;

public class NativePlatform : INativePlatform
{
    public long RemainingStorage
    {
        get { return GetStorageInformation(
            Android.App.Application.Context.GetExternalFilesDir(null).ToString()).AvailableSpace; }
    }

    public long TotalStorage
    {
        get { return GetStorageInformation(
            Android.App.Application.Context.GetExternalFilesDir(null).ToString()).TotalSpace; }
    }

    /// <summary>
    /// These are the Java runtime's heap figures for this process, not device RAM.
    /// </summary>
    public long TotalRam
    {
        get { return Runtime.GetRuntime().TotalMemory(); }
    }

    public long FreeRam
    {
        get { return Runtime.GetRuntime().FreeMemory(); }
    }

    public long UsedRam
    {
        // Reports heap memory currently in use: allocated heap minus its free portion.
        get { return Runtime.GetRuntime().TotalMemory() - Runtime.GetRuntime().FreeMemory(); }
    }

    //manually get storage information
    internal StorageInfo GetStorageInformation(string path)
    {
        var info = new StorageInfo();
        var statfs = new Android.OS.StatFs(path);
        var blockSize = 0L;
        var totalBlocks = 0L;
        var availableBlocks = 0L;
        var freeBlocks = 0L;
        // API 18 and later give 64-bit counts; older versions widen the int counts to long before
        // multiplying. Each result is in bytes, e.g. 1,000 available blocks of 4,096 bytes give
        // 4,096,000.
        if ((int)Android.OS.Build.VERSION.SdkInt >= 18)
        {
            blockSize = statfs.BlockSizeLong;
            totalBlocks = statfs.BlockCountLong*statfs.BlockSizeLong;
            availableBlocks = statfs.AvailableBlocksLong*statfs.BlockSizeLong;
            freeBlocks = statfs.FreeBlocksLong * statfs.BlockSizeLong;
        }
        else
        {
            totalBlocks = (long)statfs.BlockCount*(long)statfs.BlockSize;
            availableBlocks = (long)statfs.AvailableBlocks*(long)statfs.BlockSize;
            freeBlocks = (long)statfs.FreeBlocks * (long)statfs.BlockSize;
        }
        info.TotalSpace = totalBlocks; 
        info.AvailableSpace = availableBlocks;
        info.FreeSpace = freeBlocks;
        return info;
    }

    /// <summary>
    /// Read once when the instance is built; falls back to "Droid" when no Android ID is returned.
    /// </summary>
    public string DeviceId { get; } =
        Settings.Secure.GetString(Android.App.Application.Context.ContentResolver,
                Settings.Secure.AndroidId) ?? "Droid";

    /// <summary>
    /// Byte totals: available counts space the app may use, free also includes blocks reserved for
    /// the system.
    /// </summary>
    internal class StorageInfo
    {
        public long TotalSpace { get; set; }
        public long AvailableSpace { get; set; }
        public long FreeSpace { get; set; }
    }
}
