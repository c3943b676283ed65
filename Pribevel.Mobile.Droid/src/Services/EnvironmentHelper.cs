/*
 * Resolves the app-specific external Pictures and Downloads directory paths once, at construction.
 */
using Pribevel.Mobile.Core.Services;

[assembly: Xamarin.Forms.Dependency(typeof(Pribevel.Mobile.Droid.Services.EnvironmentHelper))]
namespace Pribevel.Mobile.Droid.Services;

public class EnvironmentHelper : IEnvironmentHelper
{
    public EnvironmentHelper()
    {
        // GetExternalFilesDir returns null when shared storage is unavailable, leaving the
        // property null.
        DirectoryPictures = Android.App.Application.Context.GetExternalFilesDir(
                Android.OS.Environment.DirectoryPictures)
            ?.Path;
        DirectoryDownloads = Android.App.Application.Context.GetExternalFilesDir(
                Android.OS.Environment.DirectoryDownloads)
            ?.Path;
    }

    public string DirectoryPictures { get; }
    public string DirectoryDownloads { get; }
}
