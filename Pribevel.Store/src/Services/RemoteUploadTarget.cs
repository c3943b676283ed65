/*
 * Writes an export either into a zip archive, on a supplied stream or in a new TargetName.zip file
 * under TargetDirectory, or into the folder TargetDirectory/TargetName. Create must run before
 * GetFileStream or CopyFile, since in archive mode the archive exists only after it. In both
 * modes, names given with a subdirectory land in that subfolder of the package. Dispose closes the
 * archive, which completes the zip.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Pribevel.Utils.IO;

namespace Pribevel.Store.Services
{
    public class RemoteUploadTarget : IDisposable
    {
        private readonly RemoteUploadOptions _options;
        /// <summary>
        /// Null in archive mode; folder paths are built from it only when CreateArchiveFile is
        /// false.
        /// </summary>
        private readonly StringDirectoryProvider _targetDirectory;
        private ZipArchive archive;
        private bool _disposedValue;

        public RemoteUploadTarget(RemoteUploadOptions options)
        {
            _options = options;
            _targetDirectory = _options.CreateArchiveFile
                                ? default
                                : new StringDirectoryProvider(_options.TargetDirectory);
        }

        public void Create()
        {
            if (_options.CreateArchiveFile)
            {
                if (_options.ArchiveStream != null)
                {
                    // The two-argument ZipArchive constructor does not leave the stream open, so
                    // disposing this target also disposes the caller's stream.
                    archive = new ZipArchive(_options.ArchiveStream, ZipArchiveMode.Create);
                }
                else
                {
                    // Refuses to overwrite an existing archive, so each export needs a new
                    // TargetName or a cleared directory.
                    var filePath = Path.Combine(_options.TargetDirectory, _options.TargetName + ".zip");
                    if (File.Exists(filePath))
                    {
                        throw new InvalidOperationException("Remote upload archive already exists.");
                    }

                    // This stream is owned by the archive and closed when the archive is disposed.
                    var fileStream = new FileStream(filePath, FileMode.OpenOrCreate);
                    archive = new ZipArchive(fileStream, ZipArchiveMode.Create);
                }
            }
            else
            {
                // Creates the base directory and then the TargetName folder; a folder that already
                // holds files is rejected so an export never mixes with earlier output.
                _targetDirectory?.Create();
                var targetFolderProvider = new StringDirectoryProvider(Path.Combine(_options.TargetDirectory, _options.TargetName));

                targetFolderProvider.Create();

                if (Directory.EnumerateFiles(targetFolderProvider.Directory).Any())
                {
                    throw new InvalidOperationException("Remote upload folder is not empty.");
                }
            }
        }

        /// <summary>
        /// The caller must dispose the returned stream. In archive mode only one entry can be open
        /// at a time, so it must be closed before another file is added.
        /// </summary>
        public Stream GetFileStream(string fileName, string subDirectoryName = default)
        {
            if (_options.CreateArchiveFile)
            {
                // Zip entry names always use a forward slash, whatever the platform.
                var entryName = string.IsNullOrWhiteSpace(subDirectoryName)
                                    ? fileName
                                    : $"{subDirectoryName}/{fileName}";

                var archiveEntry = archive.CreateEntry(entryName);
                return archiveEntry.Open();
            }
            else
            {
                var fullPath = string.IsNullOrWhiteSpace(subDirectoryName)
                                ? Path.Combine(_targetDirectory?.Directory, _options.TargetName, fileName)
                                : Path.Combine(GetOrCreateSubDirectory(subDirectoryName), fileName);

                // FileMode.Create replaces any existing file with the same name.
                return new FileStream(fullPath, FileMode.Create);
            }
        }

        /// <summary>
        /// Any failure is turned into false instead of an exception, in both modes. In folder mode
        /// an existing destination file is overwritten.
        /// </summary>
        public bool CopyFile(string srcFilePath, string destinationFileName, string subDirectoryName = default)
        {
            if (_options.CreateArchiveFile)
            {
                try
                {
                    var entryName = string.IsNullOrWhiteSpace(subDirectoryName)
                                    ? destinationFileName
                                    : $"{subDirectoryName}/{destinationFileName}";

                    archive.CreateEntryFromFile(srcFilePath, entryName);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                try
                {
                    var destFullPath = string.IsNullOrWhiteSpace(subDirectoryName)
                                        ? Path.Combine(_targetDirectory?.Directory, _options.TargetName, destinationFileName)
                                        : Path.Combine(GetOrCreateSubDirectory(subDirectoryName), destinationFileName);

                    File.Copy(srcFilePath, destFullPath, true);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private string GetOrCreateSubDirectory(string directoryName)
        {
            // Directory.CreateDirectory does nothing when the folder already exists, so repeated
            // calls for "Images" are harmless.
            var directoryPath = Path.Combine(_targetDirectory?.Directory, _options.TargetName, directoryName);
            Directory.CreateDirectory(directoryPath);
            return directoryPath;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Disposing the archive writes the zip's central directory; until then the
                    // archive is not a complete zip.
                    archive?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
