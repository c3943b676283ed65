/*
 * Provides network state through Xamarin.Essentials Connectivity, file deletion and JPEG thumbnail
 * creation. CreateThumbnailFile places the thumbnail in the given directory under the source's
 * file name and leaves decoding and scaling to GenerateThumbnail. The online-timer, forced-offline
 * toggle and tombstone members throw NotSupportedException.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Pribevel.Mobile.Core.Helper;
using Pribevel.Utils;
using Pribevel.Utils.IO;
using Xamarin.Essentials;
using Application = Android.App.Application;
using Debug = System.Diagnostics.Debug;

[assembly: Xamarin.Forms.Dependency(typeof(Pribevel.Mobile.Droid.Services.AndroidNativeSupport))]
namespace Pribevel.Mobile.Droid.Services
{
    public class AndroidNativeSupport : INativeSupport
    {
        /// <summary>
        /// Online means Essentials reports full internet access; IsOnlineWithWifi also needs WiFi
        /// among the active connection profiles.
        /// </summary>
        public bool IsOnline => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public bool IsOnlineWithWifi => IsOnline
                                        && Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);

        public bool ForceOffline { get; set; }

        public void DeleteFile(string filePath)
        {
            if (System.IO.File.Exists(filePath))
                System.IO.File.Delete(filePath);
        }

        /// <summary>
        /// Creates a thumbnail file for a stored image - note that it looks at the existing file if file exists
        /// </summary>
        /// <param name="thumbNailDirectory"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public async Task<string> CreateThumbnailFile(string thumbNailDirectory, string filename)
        {
            try
            {
                var fi = new FileInfo(filename);

                Directory.CreateDirectory(thumbNailDirectory);

                // Thumbnails keep the source's file name, so sources with equal names from
                // different folders share one path; GenerateThumbnail opens it with
                // FileMode.Create, replacing any existing file.
                var thumbFile = Path.Combine(thumbNailDirectory, fi.Name);

                var targetWidth = 1024;
                var targetHeight = 1024;


                await GenerateThumbnail(filename, thumbFile, targetWidth, targetHeight);

                return thumbFile;
            }
            catch
            {
                // Any failure, such as a missing source, a decode error or an I/O error, is
                // reported as null instead of an exception.
                return null;
            }
        }

        public Task<bool> IsOnlineAsync()
        {
            return Task.FromResult(IsOnline);
        }

        // Good sample code for decoding bitmaps
        // https://developer.android.com/training/displaying-bitmaps/load-bitmap
        static async Task GenerateThumbnail(string srcPath, string destPath, int reqWidth = 1024, int reqHeight = 1024)
        {
            using (var ms = new FileStream(destPath, FileMode.Create))
            {
                // The loaded bitmap may still be larger than the requested size; the check below
                // scales it down to fit.
                using (var bitmap = await ImageHelper.LoadScaledDownBitmapForDisplayAsync(srcPath, reqWidth, reqHeight))
                {
                    int newWidth = bitmap.Width;
                      int newHeight = bitmap.Height;

                    var needToResize = false;
                    if (newWidth > reqWidth || newHeight > reqHeight)
                    {
                        needToResize = true;
                        // The longer side becomes the limit and the other keeps the ratio:
                        // 1600×1200 gives fw = 0.75 and 1024×768, while 1200×1600 gives 768×1024;
                        // squares take the else branch.
                        if (newWidth > newHeight)
                        {
                            var fw = ((double) newHeight)/((double) newWidth);
                            newWidth = reqWidth;
                            newHeight = Convert.ToInt32(fw * reqWidth);
                        }
                        else
                        {
                            newWidth = Convert.ToInt32(((double) newWidth) / ((double) newHeight) * reqHeight);
                            newHeight = reqHeight;
                        }
                    }

                    if (needToResize)
                    {
                        using (var scaledBitmap = Android.Graphics.Bitmap.CreateScaledBitmap(bitmap, newWidth, newHeight, true))
                        {
                            // Both branches write JPEG at quality 70 into the destination file.
                            await scaledBitmap.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, 70, ms);
                            scaledBitmap.Recycle();
                        }
                    }
                    else
                    {
                        await bitmap.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, 70, ms);
                    }
                    bitmap.Recycle();
                }
                ms.Seek(0, SeekOrigin.Begin);
            }
        }
        
        /// <summary>
        /// Online polling is not offered on Android; this and the next three members throw
        /// NotSupportedException on every call.
        /// </summary>
        public Task StartOnlineTimerAsync()
        {
            throw new NotSupportedException();
        }

        public Task StopOnlineTimerAsync()
        {
            throw new NotSupportedException();
        }

        public void ToggleForceOffline()
        {
            throw new NotSupportedException();
        }

        public long EmptyTombstone()
        {
            throw new NotSupportedException();
        }
    }
}
