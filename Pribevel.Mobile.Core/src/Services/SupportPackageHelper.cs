/*
 * Builds a zip support package in memory from the profile database, the storage database, app and
 * telemetry logs, a plain-text details report and JSON listings of the data and pictures folders.
 * The package is then either written to a given path or uploaded to the server as multipart form
 * data. Each helper adds one archive entry and handles its own failure by logging it and trying to
 * remove the entry, so one unreadable file does not stop the package. Only the top-level method
 * rethrows, after logging.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Profiles;
using Pribevel.Store;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;
using Pribevel.Utils.Support;
using Xamarin.Essentials;

namespace Pribevel.Mobile.Core.Services
{
    public class SupportPackageHelper : ISupportPackageHelper
    {
        /// <summary>
        /// Set once in the constructor: _profileService supplies the active profile,
        /// _nativePlatform the storage and memory figures, _environmentHelper the pictures folder,
        /// _clientProvider the host and HTTP client.
        /// </summary>
        readonly INativeSupport _nativeSupport;
        readonly IProfileService _profileService;
        readonly IAppConfiguration _configurationService;
        readonly IPribevelClientProvider _clientProvider;
        readonly IStoreProvider _storeProvider;
        readonly INativePlatform _nativePlatform;
        readonly IEnvironmentHelper _environmentHelper;

        /// <summary>
        /// Only stores the dependencies; none is checked for null here.
        /// </summary>
        public SupportPackageHelper(INativeSupport nativeSupport, IAppConfiguration configurationService, IPribevelClientProvider clientProvider, IStoreProvider storeProvider, IProfileService profileService, INativePlatform nativePlatform, IEnvironmentHelper environmentHelper)
        {
            _nativeSupport = nativeSupport;
            _configurationService = configurationService;
            _clientProvider = clientProvider;
            _storeProvider = storeProvider;
            _profileService = profileService;
            _nativePlatform = nativePlatform;
            _environmentHelper = environmentHelper;
        }

        /// <summary>
        /// A blank filename means upload under a generated name; a non-blank one is a local path
        /// that is overwritten, and then nothing is uploaded.
        /// </summary>
        public async Task GenerateSupportPackageAsync(string filename, string description = "", byte[] jpegBytes = null)
        {
            try
            {
                var directAccess = false;
                //This is here so we can goto disk if we have to
                if (string.IsNullOrWhiteSpace(filename))
                {
                    // Gives a name of the form year/month/day-hour:minute:second - package.zip; in
                    // .NET custom formats '/' and ':' become the current culture's separators.
                    // This name is used only as the uploaded file's name, never as a disk path.
                    filename = DateTime.Now.ToString("yyyy/MM/dd'-'HH:mm:ss' - package'") + ".zip";
                }
                else
                {
                    // The delete is needed because the later FileStream uses FileMode.CreateNew,
                    // which throws if the file exists.
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }

                    directAccess = true;
                }

                // log the user's attempt to create a support package
                TelemetryLogger.Instance?
                               .LogEvent("SupportPackage.Generate", new Dictionary<string, string>() { {"filename", filename },
                                                                                                        {"description", description },
                                                                                                        {"jpegBytes.Length", jpegBytes?.Length.ToString()}});

                // The whole archive is built in this stream, so the package must fit in memory
                // before it is saved or sent.
                using (var ms = new MemoryStream())
                {
                    //Create a stream
                    using (var archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    {
                        //1) Profile
                        //Copy the file profilemanager.dat
                        var dbProfilePath = Path.Combine(_configurationService.DataFolder, ProfileManagerInstance<GlobalSettings, UserSettings>.DatabaseFileName);
                        // Entries go under db/; a missing file is skipped by CopyFile without an
                        // entry.
                        CopyFile(archive, "db", dbProfilePath);

                        // Copy Storage DB. 
                        // Since we are not just copying the extension, I will save the name as .db3
                        var databaseFile = "PribevelStorage-" + StoreManagerInstance.BaseName + "-v2.db3";
                        // The name is built from the store's base name, so a base name "X" gives
                        // PribevelStorage-X-v2.db3.
                        var dbStoragePath = Path.Combine(_configurationService.DataFolder, databaseFile);
                        CopyFile(archive, "db", dbStoragePath);


                        // Copy Log Files
                        var logPath = Path.Combine(_configurationService.DataFolder, "logs");
                        // Only top-level files of the app's logs folder are added, under logs/.
                        CopyLogFolder(archive, logPath);

                        // Telemetry logs also go under logs/, so a file sharing a name with an app
                        // log gives two entries with the same path.
                        CopyTelemetryLogFiles(archive);

                        // These three entries sit at the archive root and are generated from live
                        // state, not copied from files.
                        WriteDetails(archive, "", "details.txt", description);
                        WriteFileDetails(archive, "", "datadirectory.json", _configurationService.DataFolder);
                        WriteFileDetails(archive, "", "imagedirectory.json", _environmentHelper.DirectoryPictures);

                        //Close the archive
                    }
                    // The archive was opened with leaveOpen true, so disposing it writes the zip's
                    // central directory but keeps ms open; rewinding makes the copy or upload read
                    // from the start.
                    ms.Seek(0, SeekOrigin.Begin);
                    if (directAccess)
                    {
                        // CreateNew depends on the earlier delete; if a file appears in between,
                        // this throws, and the outer catch logs and rethrows.
                        using (var fs = new FileStream(filename, FileMode.CreateNew))
                        {
                            ms.CopyTo(fs);
                        }

                    }
                    else
                    {
                        using (var content = new MultipartFormDataContent())
                        {
                            //This content type is required for the stream
                            content.Headers.ContentType.MediaType = "multipart/form-data";

                            //Create a stream object
                            var streamContent = new StreamContent(ms);

                            // The description goes in a form field named message and the zip in a
                            // field named file, carrying the generated name.
                            content.Add(new StringContent(description), "message");
                            content.Add(streamContent, "file", filename);

                            //Now try and put it up on the server
                            var serverUrl = new UriBuilder(_clientProvider.Client.Host);
                            // The segment is appended to whatever path the host already has, with
                            // no separator added.
                            serverUrl.Path += "integrate/2/support/package";
                            // The using block disposes the HttpClient returned by Direct once this
                            // request ends.
                            using (var client = _clientProvider.Client.Direct)
                            {
                                client.DefaultRequestHeaders.Accept.Clear();
                                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("multipart/form-data"));
                                // Allows five minutes for the upload; if it runs longer, PostAsync
                                // throws, and the outer catch logs and rethrows.
                                client.Timeout = new TimeSpan(0, 5, 0);
                                var response = await client.PostAsync(serverUrl.ToString(), content);
                                // A failed status is only logged; the method still completes
                                // normally, so the caller sees no error.
                                if (!response.IsSuccessStatusCode)
                                {
                                    TelemetryLogger.Instance?.LogError("SupportPackageUpload.Failed", "Code:" + response.StatusCode);
                                }
                            }
                        }
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                // Any failure that reaches here, such as a disk write or network error, is logged
                // and then rethrown to the caller.
                TelemetryLogger.Instance?.LogException(ex, new Dictionary<string, string>() {{ "Info", "Could not create support package" } });
                throw;
            }
        }

        /// <summary>
        /// Any error while listing the folder, such as the folder being missing, is swallowed, and
        /// the package is built without these logs.
        /// </summary>
        private void CopyLogFolder(ZipArchive archive, string logFolder)
        {
            try
            {
                var logFiles = Directory.GetFiles(logFolder);
                foreach (var file in logFiles)
                {
                    CopyFile(archive, "logs", file);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Adds the file as folder/name, or at the root when folder is blank; a file that does not
        /// exist is skipped. FileShare.ReadWrite lets it read files another writer still has open,
        /// such as a live log or database.
        /// </summary>
        private void CopyFile(ZipArchive archive, string folder, string filePath)
        {
            if (File.Exists(filePath))
            {
                var filename = Path.GetFileName(filePath);
                // The entry exists before the copy starts, so a failed copy would leave a partial
                // entry; the catch below tries to remove it.
                var entry = (!string.IsNullOrWhiteSpace(folder) ? archive.CreateEntry(folder + "/" + filename) : archive.CreateEntry(filename));

                try
                {
                    //open entry we created 
                    using (var fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var entryStream = entry.Open())
                    {
                        fileStream.CopyTo(entryStream);
                    }
                }
                catch (Exception ex)
                {
                    // The path is logged so the support package's gap can be traced.
                    TelemetryLogger.Instance?.LogException(ex, new Dictionary<string, string>() { { "Info", "Could not copy file to support package archive" }, { "FilePath", filePath } });


                    try
                    {
                        // Any error from removing the entry is ignored, and the package goes on as
                        // it stands.
                        entry.Delete();
                    }
                    catch
                    {
                        //assuming the package will just not include this file, for whatever reason
                    }
                }
            }
        }

        /// <summary>
        /// Copies the telemetry log files.
        /// </summary>
        /// <param name="archive">Archive.</param>
        private void CopyTelemetryLogFiles(ZipArchive archive)
        {
            try
            {
                // Directory.Exists returns false for null, so a missing logger or log manager just
                // skips this step.
                if (Directory.Exists(TelemetryLogger.Instance?.LogEventManager?.LogDirectory))
                {
                    // The directory is read again rather than cached; the outer catch covers it
                    // vanishing between the two calls.
                    var logFiles = Directory.GetFiles(TelemetryLogger.Instance?.LogEventManager?.LogDirectory);
                    foreach (var file in logFiles)
                    {
                        CopyFile(archive, "logs", file);
                    }
                }
            }
            catch (Exception ex)
            {
            }

        }


        /// <summary>
        /// Writes a text report: UTC time, app version, user, connection state, the active profile
        /// as JSON, the caller's description, device identity, and storage and memory figures.
        /// </summary>
        private void WriteDetails(ZipArchive archive, string folder, string fileName, string contents)
        {
            var entry = (!string.IsNullOrWhiteSpace(folder) ? archive.CreateEntry(folder + "/" + fileName) : archive.CreateEntry(fileName));
            try
            {
                using (var entryStream = entry.Open())
                using (var writer = new StreamWriter(entryStream))
                {
                    // UTC comes first; local time is written later under DateTime, so the two can
                    // be compared.
                    writer.WriteLine(string.Format("Time (UTC): {0}", DateTime.UtcNow));
                    writer.WriteLine();
                    writer.WriteLine("Pribevel Mobile " + Assembly.GetExecutingAssembly().GetName().Version);
                    try
                    {
                        writer.WriteLine("Username: " + _clientProvider?.Client?.UserName);
                        // Only whether a token exists is recorded: asterisks when one is set,
                        // otherwise an empty value.
                        writer.WriteLine(string.Format("API Token: {0}", _clientProvider?.Client?.ApiToken != null ? "********" : ""));
                    }
                    catch
                    {
                        // If reading the client throws, empty lines are written under the same
                        // labels so the report keeps its layout.
                        writer.WriteLine("Username:");
                        writer.WriteLine("API Token:");
                    }


                    // If _nativeSupport is null, the value is printed as empty.
                    writer.WriteLine(string.Format("Online: {0}", _nativeSupport?.IsOnline));
                    writer.WriteLine("DateTime: " + DateTime.Now.ToString("yyyy/MM/dd'-'HH:mm:ss"));
                    var profile = _profileService.ActiveProfile;
                    // The whole active profile is written as one line of JSON.
                    writer.WriteLine("Profile: " + JsonHelper.TrySerialize(_profileService.ActiveProfile));
                    writer.WriteLine();

                    writer.WriteLine("Details:");
                    writer.WriteLine();
                    writer.WriteLine(contents);
                    writer.WriteLine();

                    writer.WriteLine(string.Format("Platform: {0}", DeviceInfo.Platform));
                    writer.WriteLine("Device: " + DeviceInfo.Model);
                    writer.WriteLine("Manufacturer: " + DeviceInfo.Manufacturer);
                    writer.WriteLine("Device Name: " + DeviceInfo.Name);
                    writer.WriteLine("Os Version: " + DeviceInfo.VersionString);

                    writer.WriteLine();
                    // Values are printed as the platform returns them, with no unit conversion.
                    writer.WriteLine(string.Format("Total Storage: {0}", _nativePlatform.TotalStorage));
                    writer.WriteLine(string.Format("Avaliable Storage: {0}", _nativePlatform.RemainingStorage));
                    writer.WriteLine(string.Format("Total Memory: {0}", _nativePlatform.TotalRam));
                    writer.WriteLine(string.Format("Free Memory: {0}", _nativePlatform.FreeRam));
                    writer.WriteLine(string.Format("Used Memory: {0}", _nativePlatform.UsedRam));
                }
            }
            catch (Exception ex)
            {
                // A failure on any line is logged and the whole details entry is removed if
                // possible; a failure in that removal is ignored.
                TelemetryLogger.Instance?.LogException(ex, new Dictionary<string, string>() { { "Info", "Could not write details to support package archive" } });
                try
                {
                    entry.Delete();
                }
                catch
                {
                    //And assume that we just cant add the file at all
                }
            }
        }

        /// <summary>
        /// Writes a JSON list of file records (full path, size in bytes, UTC creation time) for
        /// filefolder's top-level files and all files in its subfolders at any depth.
        /// </summary>
        private void WriteFileDetails(ZipArchive archive, string folder, string fileName, string filefolder)
        {
            var entry = (!string.IsNullOrWhiteSpace(folder) ? archive.CreateEntry(folder + "/" + fileName) : archive.CreateEntry(fileName));
            try
            {
                var fileInfo = new List<SimpleFileInfo>();
                // A missing folder leaves the list empty, and the serialised empty list is
                // written.
                if (Directory.Exists(filefolder))
                {
                    var di = new DirectoryInfo(filefolder);
                    var files = di.GetFiles();
                    // CreationDate is formatted with the current culture, so its layout differs
                    // between devices.
                    fileInfo.AddRange(files.Select(f => new SimpleFileInfo()
                    { FileName = f.FullName, FileSizeBytes = f.Length, CreationDate = f.CreationTimeUtc.ToString() }));

                    // Now get sub-directories
                    // Get sub-directories count
                    // 31-08-2021 We need to exclude the override directory since we are using AppCenter to get app versions
                    foreach (var dir in di.GetDirectories())
                    {
                        var subFiles = dir.GetFiles("*", SearchOption.AllDirectories);
                        // The exclusion only applies to files found in subfolders and tests the
                        // full path, so a match anywhere in it, even in filefolder's own path,
                        // drops the file.
                        fileInfo.AddRange(subFiles.Where(f => !f.FullName.Contains("__override__") && !f.FullName.Contains("__tools__"))
                                                                    .Select(f => new SimpleFileInfo()
                                                                    {
                                                                        FileName = f.FullName,
                                                                        FileSizeBytes = f.Length,
                                                                        CreationDate = f.CreationTimeUtc.ToString()
                                                                    }));
                    }
                }


                var contents = JsonHelper.TrySerialize(fileInfo);
                using (var entryStream = entry.Open())
                using (var writer = new StreamWriter(entryStream))
                {
                    writer.WriteLine(contents);
                }
            }
            catch (Exception ex)
            {
                TelemetryLogger.Instance?.LogException(ex, new Dictionary<string, string>() { { "Info", "Could not write details to support package archive" } });
                try
                {
                    entry.Delete();
                }
                catch
                {
                    //And assume that we just cant add the file at all
                }
            }
        }


        /// <summary>
        /// Returns a size in kilobytes followed by "KB". Below 1024 bytes it gives "0KB" for zero
        /// and "1KB" otherwise. Above that, 1,048,576 is divided by 1024 to give 1024, formatted
        /// "n" as "1,024.00", and ".00" is stripped to give "1,024KB". With booleanFormatOnly set,
        /// the value is formatted without dividing.
        /// </summary>
        private string FormatSize(long lSize, bool booleanFormatOnly)
        {
            // A new NumberFormatInfo uses fixed invariant symbols, comma for grouping and dot for
            // decimals, whatever the device culture.
            NumberFormatInfo nfi = new NumberFormatInfo();
            string formattedSize;
            if (lSize < 1024)
            {
                if (lSize == 0)
                {
                    formattedSize = "0";
                }
                else
                {
                    formattedSize = "1";
                }

            }
            else
            {
                long size = 0;
                if (!booleanFormatOnly)
                {
                    size = lSize / 1024;
                }
                else
                {
                    size = lSize;
                }

                formattedSize = size.ToString("n", nfi);
                formattedSize = formattedSize.Replace(".00", "");
            }
            return formattedSize + "KB";
        }

        /// <summary>
        /// 将速度格式化成动态显示速度值 
        /// </summary>
        /// <returns>The speed.</returns>
        /// <param name="lSpeed">speed（long）</param>
        private string FormatSpeed(long lSpeed)
        {
            // Values under 1000 get an MHz suffix. From 1000 up they are divided by 1000 as a
            // float, so 2400 gives "2.4GHz".
            NumberFormatInfo nfi = new NumberFormatInfo();
            string formattedSpeed;
            if (lSpeed < 1000)
            {
                formattedSpeed = lSpeed.ToString(nfi) + "MHz";
            }
            else
            {
                formattedSpeed = (lSpeed / (float)1000).ToString(nfi) + "GHz";
            }
            return formattedSpeed;
        }

        /// <summary>
        /// One record in the directory listing JSON; CreationDate is stored as already-formatted
        /// text.
        /// </summary>
        private class SimpleFileInfo
        {
            public string FileName { get; set; }
            public long FileSizeBytes { get; set; }
            public string CreationDate { get; set; }
        }
    }
}
