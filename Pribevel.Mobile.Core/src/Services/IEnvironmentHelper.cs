using System;

namespace Pribevel.Mobile.Core.Services
{
    /// <summary>
    /// Per-platform storage paths. Callers should not assume the two directories differ, since
    /// outside Android both resolve to MyPictures.
    /// </summary>
    public interface IEnvironmentHelper
    {
        /// <summary>
        /// Return the Android-specific public external Pictures directory (on iOS and Windows, this is the user's MyPictures directory)
        /// See https://developer.android.com/reference/android/os/Environment.html#DIRECTORY_PICTURES for mapping to a private Pictures directory
        /// </summary>
        string DirectoryPictures { get; }

        /// <summary>
        /// Return the Android-specific external public directory (on iOS and Windows, this is the user's MyPictures directory)
        /// See https://developer.android.com/reference/android/os/Environment.html#DIRECTORY_DOWNLOADS for mapping to a private Downloads directory
        /// </summary>
        string DirectoryDownloads { get; }
    }
}
