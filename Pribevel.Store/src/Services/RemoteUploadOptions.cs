/*
 * Settings for uploading selected collections, built in one of two ways: to a named target in a
 * directory, optionally as an archive file, or straight into a supplied stream, which always sets
 * archive mode. The collection ids are copied to an array when the object is built, so later
 * changes to the source sequence are not seen.
 */
using Pribevel.Utils;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace Pribevel.Store.Services
{
	public class RemoteUploadOptions
	{
		public RemoteUploadOptions(string targetDirectory, string targetName, IEnumerable<Guid> collections, bool includeMirroredAndUploadedImages = false, bool setRemoteUploadingStatus = true, bool createArchiveFile = false)
		{
			TargetDirectory = Ensure.String.IsNotNullOrWhiteSpace(targetDirectory);
			TargetName = Ensure.String.IsNotNullOrWhiteSpace(targetName);

			// Enumerating a null collections sequence throws here.
			Collections = collections.ToArray();

			IncludeMirroredAndUploadedImages = includeMirroredAndUploadedImages;
			SetRemoteUploadingStatus = setRemoteUploadingStatus;
			CreateArchiveFile = createArchiveFile;
			ArchiveStream = null;
		}

		/// <summary>
		/// In this form TargetDirectory and TargetName stay null.
		/// </summary>
		public RemoteUploadOptions(IEnumerable<Guid> collections, Stream archiveStream, bool includeMirroredAndUploadedImages = false, bool setRemoteUploadingStatus = true)
		{
			Collections = collections.ToArray();

			IncludeMirroredAndUploadedImages = includeMirroredAndUploadedImages;
			SetRemoteUploadingStatus = setRemoteUploadingStatus;
			CreateArchiveFile = true;
			ArchiveStream = archiveStream;
		}

		public string TargetDirectory { get; }
		public string TargetName { get; }
		public Guid[] Collections { get; }
		public bool IncludeMirroredAndUploadedImages { get; }
		public bool SetRemoteUploadingStatus { get; } = true;
		public bool CreateArchiveFile { get; }
		public Stream ArchiveStream { get; }
	}
}
