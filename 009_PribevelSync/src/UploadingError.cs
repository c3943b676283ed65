namespace Pribevel.Sync {

	/// <summary>
	/// Values are numbered by position, so new members belong at the end to keep stored or sent
	/// numbers meaning the same thing. Every member but the two feature entries has a readable text
	/// in UploadExtensions.
	/// </summary>
	public enum UploadingError {
		None,
		TargetNotFullySpecified,
		NoCollectionFound,
		NoImageryFound,
		JobCancelled,
		NoUserContext,
		NoWorkspaceFound,
		NoDatasetFound,
		NoImageryTypeFound,
		NoImageTypeFound,
		NoPermissions,
		UnknownFailure,
		ExifFailed,
		ImageryHasOverlap,
		ImageryMissingImages,
		ImageExistsInCloud,
		Deleted,
		NoFeatureDefinitionFound,
		NoFeatureTypeFound,
		NoLabelDefinitionFound,
		NoLabelTypeFound,
		NoImageFound,
		NoImageryDepthsDefined,
		NoImageryNameDefined,
		IllegalFeatureFormat,
		ImageTransferFailed,
		CreateCollectionFailed,
		CreateImageryFailed,
		CreateImageFailed,
		NoReadPermission,
		NoWritePermission,
		CollectionInvalid,
		ImageryInvalid,
		ImageryHasOverlapInCloud,
		ImageryHasGapBefore,
		ImageryHasGapBeforeInCloud,
		ImageryHasGapAfter,
		ImageryHasGapAfterInCloud,
		ImageryMissingBoxNumbers,
		ImageMissingCoreRows,
		ImageMissingCoreBoundary
	}
}
