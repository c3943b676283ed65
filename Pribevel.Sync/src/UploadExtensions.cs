/*
 * Turns upload statuses and upload errors into display text. Status descriptions cover only eleven
 * members and give an empty string for the rest. Error descriptions instead fall back to the
 * member's own name, so an error code without a case still shows some text.
 */
namespace Pribevel.Sync {

	public static class UploadExtensions {

		#region Public Functions

		/// <summary>
		/// Matches on the exact enum value, so Completed reads "Uploaded" while the separate
		/// Uploaded member gets no text at all.
		/// </summary>
		public static string GetDescription(this UploadingStatus item) {
			// Some statuses share text: Invalid and AncestorInvalid both read "Invalid", and Valid
			// and ValidationErrorSuppressed both read "Awaiting upload". The returned text
			// therefore cannot be mapped back to a single status.
			switch ( item ) {
				case UploadingStatus.Remote:
					return "Packaged for Upload";
				case UploadingStatus.Pending:
					return "Pending";
				case UploadingStatus.Started:
					return "Started";
				case UploadingStatus.Syncing:
					return "Uploading";
				case UploadingStatus.Failed:
					return "Failed";
				case UploadingStatus.Completed:
					return "Uploaded";
				case UploadingStatus.AncestorInvalid:
					return "Invalid";
				case UploadingStatus.Invalid:
					return "Invalid";
				case UploadingStatus.Mirrored:
					return "Downloaded";
				case UploadingStatus.Valid:
					return "Awaiting upload";
				case UploadingStatus.ValidationErrorSuppressed:
					return "Awaiting upload";
				// Reached by every member declared from Complete onward, such as Uploaded, Error
				// or WaitingForUpload, and by any undefined cast value. All of these display as an
				// empty string.
				default:
					return string.Empty;
			}
		}

		public static string GetDescription(this UploadingError item) {
			switch ( item ) {
				// No error yields empty text, so a status without an error shows no error
				// description.
				case UploadingError.None:
					return string.Empty;
				case UploadingError.TargetNotFullySpecified:
					return "Target Not Fully Specified";
				case UploadingError.NoCollectionFound:
					return "No Collection Found";
				case UploadingError.NoImageryFound:
					return "No Imagery Found";
				case UploadingError.JobCancelled:
					return "Job Cancelled";
				case UploadingError.NoUserContext:
					return "No User Context";
				case UploadingError.NoWorkspaceFound:
					return "No Workspace Found";
				case UploadingError.NoDatasetFound:
					return "No Dataset Found";
				case UploadingError.NoImageryTypeFound:
					return "No Imagery Type Found";
				case UploadingError.NoImageTypeFound:
					return "No Image Type Found";
				case UploadingError.NoPermissions:
					return "No Permissions";
				case UploadingError.UnknownFailure:
					return "Unknown Failure";
				case UploadingError.ExifFailed:
					return "Image Metadata Upload Failed";
				case UploadingError.Deleted:
					return "Item has been deleted";
				case UploadingError.ImageExistsInCloud:
					return "Image Exists in the Cloud";
				case UploadingError.ImageMissingCoreBoundary:
					return "Imagery is missing core boundary";
				case UploadingError.ImageMissingCoreRows:
					return "Imagery is missing core rows";
				case UploadingError.ImageryMissingImages:
					return "Imagery is missing images";
				case UploadingError.CollectionInvalid:
					return "Collection is invalid";
				case UploadingError.CreateCollectionFailed:
					return "Create collection in cloud failed";
				case UploadingError.CreateImageFailed:
					return "Create image in cloud failed";
				case UploadingError.CreateImageryFailed:
					return "Create imagery in cloud failed";
				case UploadingError.IllegalFeatureFormat:
					return "Illegal fetaure format";
				case UploadingError.ImageryHasGapAfter:
					return "Imagery has gap after";
				case UploadingError.ImageryHasGapAfterInCloud:
					return "Imagery has gap after in cloud";
				case UploadingError.ImageryHasGapBefore:
					return "Imagery has gap before";
				case UploadingError.ImageryHasGapBeforeInCloud:
					return "Imagery has gap before in cloud";
				case UploadingError.ImageryHasOverlap:
					return "Imagery has overlap";
				case UploadingError.ImageryHasOverlapInCloud:
					return "Imagery has overlap in cloud";
				case UploadingError.ImageryInvalid:
					return "Imagery invalid";
				case UploadingError.ImageryMissingBoxNumbers:
					return "Imagery missing box numbers";
				case UploadingError.ImageTransferFailed:
					return "Image transfer failed";
				case UploadingError.NoImageFound:
					return "No image found";
				case UploadingError.NoImageryDepthsDefined:
					return "No imagery depths defined";
				case UploadingError.NoImageryNameDefined:
					return "No imagery name defined";
				case UploadingError.NoLabelDefinitionFound:
					return "No label definitions found";
				case UploadingError.NoLabelTypeFound:
					return "No label type found";
				case UploadingError.NoReadPermission:
					return "No read permission";
				case UploadingError.NoWritePermission:
					return "No write permissions";
				// Members without a case fall back to ToString, which gives the member name
				// exactly as declared, with no spaces inserted between its words.
				default:
					return item.ToString();
			}
		}

		#endregion
	}
}
