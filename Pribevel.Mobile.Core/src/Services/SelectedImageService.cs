/*
 * Holds the editable state of one locally stored image and its imagery record, loads that state
 * from the local store and writes edits back. LoadImageAsync sets ImageId, and ResetAsync fetches
 * the image with its workspace, dataset, collection, imagery type and image type. UpdateProperties
 * then copies the imagery fields and the surveyed-location attribute group into editable
 * properties. The selected-collection and selected-survey-station services push new choices in
 * through the two UpdateImageFrom methods, which can trigger SaveAsync. SaveAsync checks the
 * CanSave flags, upserts the image, and rewrites and saves the imagery only when ImageryChanged or
 * a forced update asks for it.
 */
using Pribevel.Mobile.Core.Models;
using Pribevel.Mobile.Core.Services;
using Pribevel.Store;
using Pribevel.Store.Extensions;
using Pribevel.Store.Mapping;
using Pribevel.Store.Metadata;
using Pribevel.Store.Models;
using Pribevel.Utils;
using System;
using System.Threading.Tasks;
using Pribevel.Utils.Attributes;
using Pribevel.Store.Exceptions;

namespace Pribevel.Mobile.Core.Services
{
    public class SelectedImageService : ISelectedImageService
    {
        // ====================================================================
        #region Private Variables
        // --------------------------------------------------------------------

        private readonly IStoreProvider _storeProvider;
        /// <summary>
        /// Shows the store error text when SaveAsync catches a StoreException, before the state is
        /// reloaded.
        /// </summary>
        private readonly IAlertMessage _alertService;
        /// <summary>
        /// Source of a pending workspace, dataset and collection choice;
        /// UpdateImageFromSelectedCollectionAsync reads it and clears it so the same choice is
        /// applied once.
        /// </summary>
        private readonly ISelectedCollectionService _selectedCollectionService;
        /// <summary>
        /// Source of survey station name, coordinates, height, centerline and offset; unlike the
        /// collection service it is read but never cleared here.
        /// </summary>
        private readonly ISelectedSurveyStationService _selectedSurveyStationService;

        // The selected local image
        private LocalImageModel _Image;

        // The input fields for saving the image
        private LocalWorkspaceModel _Workspace;
        private LocalDatasetModel _Dataset;
        private LocalCollectionModel _Collection;
        private LocalImageryTypeModel _ImageryType;
        private LocalImageTypeModel _ImageType;
        private string _ImageryName;
        private double? _StartDepth;
        private double? _EndDepth;
        private double? _X;
        private double? _Y;
        private double? _Z;
        /// <summary>
        /// Backing field for ImageryNameRequired, kept in step by CheckImageryName whenever
        /// ImageryName or the checks are refreshed.
        /// </summary>
        private bool _ShowImageryNameWarning;

        /// <summary>
        /// Editable copies of the surveyed-location attribute group on the imagery;
        /// UpdateProperties fills them from the attributes and SaveAsync writes them back only when
        /// a station name is set.
        /// </summary>
        private string _SurveyStationName;
        private double _SurveyedLocationDistance;
        private double _SurveyedLocationAzimuth;
        private double _SurveyedLocationInclination;
        private double _SurveyedLocationStationEasting;
        private double _SurveyedLocationStationNorthing;
        private double _SurveyedLocationStationElevation;
        private double _SurveyedLocationStationHeight;
        private string _SurveyedLocationCenterline;
        private double _SurveyedLocationStationOffset;
        private double _CameraHeight;
        private double _CameraDistanceToFace;

        // --------------------------------------------------------------------
        #endregion

        // ====================================================================
        #region Public Properties
        // --------------------------------------------------------------------

        public Guid ImageId { get; private set; }

        /// <summary>
        /// Falls back to Guid.Empty while no image, or an image with no imagery, is loaded, so
        /// callers get no null reference.
        /// </summary>
        public Guid ImageryId => _Image?.Imagery?.Id ?? Guid.Empty;

        public LocalWorkspaceModel Workspace
        {
            get => _Workspace;
            set => _Workspace = value;
        }

        public LocalDatasetModel Dataset
        {
            get => _Dataset;
            set => _Dataset = value;
        }

        public LocalCollectionModel Collection
        {
            get => _Collection;
            set => _Collection = value;
        }

        public LocalImageryTypeModel ImageryType
        {
            get => _ImageryType;
            set => _ImageryType = value;
        }

        public LocalImageTypeModel ImageType
        {
            get => _ImageType;
            set => _ImageType = value;
        }

        /// <summary>
        /// The setter re-runs CheckImageryName, so assigning a blank name while a polygon imagery
        /// type is selected immediately raises ImageryNameRequired.
        /// </summary>
        public string ImageryName
        {
            get => _ImageryName;
            set
            {
                _ImageryName = value;
                CheckImageryName();
            }
        }

        public double? StartDepth
        {
            get => _StartDepth;
            set => _StartDepth = value;
        }

        public double? EndDepth
        {
            get => _EndDepth;
            set => _EndDepth = value;
        }

        public double? X
        {
            get => _X;
            set => _X = value;
        }

        public double? Y
        {
            get => _Y;
            set => _Y = value;
        }

        public double? Z
        {
            get => _Z;
            set => _Z = value;
        }

        // --------------------------------------------------------------------

        public bool CanSaveImage
        {
            // Only the loaded image and a chosen image type are needed to upsert the image itself;
            // the imagery's own requirements are checked by CanSaveImagery.
            get => _Image != null
                && ImageType != null;
        }

        public bool CanSaveImagery
        {
            // Adds the imagery requirements on top of CanSaveImage. For example, a line imagery
            // type with StartDepth 2 and EndDepth null fails, while a polygon type needs no depths
            // but fails with a blank ImageryName because ImageryNameRequired is then true.
            get =>
                CanSaveImage
                && Workspace != null
                && Dataset != null
                && ImageryType != null
                && Collection != null
                && (!DepthFieldsRequired || (StartDepth.HasValue && EndDepth.HasValue))
                && !ImageryNameRequired;
        }

        public bool ImageryChanged
        {
            // Assumes an image with imagery plus Workspace, Dataset, Collection and ImageryType
            // are all loaded; SaveAsync reads it only after CanSaveImagery has confirmed that.
            // Missing double attributes count as 0 and a missing centerline as "Center", so a
            // fresh imagery compared with reset defaults reports no change in those fields.
            get => _Image.Imagery.WorkspaceId != Workspace.Id
                || _Image.Imagery.DatasetId != Dataset.Id
                || _Image.Imagery.CollectionId != Collection.Id
                || _Image.Imagery.ImageryTypeId != ImageryType.Id
                || _Image.Imagery.ImageryName != ImageryName
                || _Image.Imagery.StartDepth != StartDepth
                || _Image.Imagery.EndDepth != EndDepth
                || _Image.Imagery.X != X
                || _Image.Imagery.Y != Y
                || _Image.Imagery.Z != Z

                || _Image.Imagery.AttributeValues.GetStringAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationName) != SurveyStationName
                || _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.DistanceName).GetValueOrDefault() != SurveyedLocationDistance
                || _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.AzimuthName).GetValueOrDefault() != SurveyedLocationAzimuth
                || _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.InclinationName).GetValueOrDefault() != SurveyedLocationInclination
                || _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationEastingName).GetValueOrDefault() != SurveyedLocationStationEasting
                || _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationNorthingName).GetValueOrDefault() != SurveyedLocationStationNorthing
                || _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationElevationName).GetValueOrDefault() != SurveyedLocationStationElevation
                || _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationHeightName).GetValueOrDefault() != SurveyedLocationStationHeight
                || !string.Equals(
                        _Image.Imagery.AttributeValues.GetStringAttribute(
                            SurveyedLocationAttributeTypes.DefinitionName,
                            SurveyedLocationAttributeTypes.StationCenterlineName) ?? "Center",
                        SurveyedLocationCenterline,
                        StringComparison.InvariantCultureIgnoreCase)
                || _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationOffsetName).GetValueOrDefault() != SurveyedLocationStationOffset
                || _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.CameraHeightName).GetValueOrDefault() != CameraHeight
                || _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.CameraDistanceToFaceName).GetValueOrDefault() != CameraDistanceToFace;
        }

        /// <summary>
        /// Starts true, so before the first UpdateChecks the depths count as required and
        /// CanSaveImagery needs both depths.
        /// </summary>
        private bool _showStartEndFields = true;

        /// <summary>
        /// Set only by UpdateChecks: true exactly when the selected imagery type has line geometry.
        /// </summary>
        public bool DepthFieldsRequired
        {
            get => _showStartEndFields;
            private set
            {
                _showStartEndFields = value;
            }
        }

        /// <summary>
        /// Set only by CheckImageryName; a true value blocks CanSaveImagery.
        /// </summary>
        public bool ImageryNameRequired
        {
            get => _ShowImageryNameWarning;
            private set
            {
                _ShowImageryNameWarning = value;
            }
        }

        public string SurveyStationName
        {
            get => _SurveyStationName;
            set => _SurveyStationName = value;
        }

        public double SurveyedLocationDistance
        {
            get => _SurveyedLocationDistance;
            set => _SurveyedLocationDistance = value;
        }

        public double SurveyedLocationAzimuth
        {
            get => _SurveyedLocationAzimuth;
            set => _SurveyedLocationAzimuth = value;
        }

        public double SurveyedLocationInclination
        {
            get => _SurveyedLocationInclination;
            set => _SurveyedLocationInclination = value;
        }

        public double SurveyedLocationStationEasting
        {
            get => _SurveyedLocationStationEasting;
            set => _SurveyedLocationStationEasting = value;
        }

        public double SurveyedLocationStationNorthing
        {
            get => _SurveyedLocationStationNorthing;
            set => _SurveyedLocationStationNorthing = value;
        }

        public double SurveyedLocationStationElevation
        {
            get => _SurveyedLocationStationElevation;
            set => _SurveyedLocationStationElevation = value;
        }

        public double SurveyedLocationStationHeight
        {
            get => _SurveyedLocationStationHeight;
            set => _SurveyedLocationStationHeight = value;
        }

        public string SurveyedLocationCenterline
        {
            get => _SurveyedLocationCenterline;
            set => _SurveyedLocationCenterline = value;
        }

        public double SurveyedLocationStationOffset
        {
            get => _SurveyedLocationStationOffset;
            set => _SurveyedLocationStationOffset = value;
        }

        public double CameraHeight
        {
            get => _CameraHeight;
            set => _CameraHeight = value;
        }

        public double CameraDistanceToFace
        {
            get => _CameraDistanceToFace;
            set => _CameraDistanceToFace = value;
        }

        /// <summary>
        /// Valid range is 0 to 360 inclusive: 360 shows no warning, while 360.5 or -0.1 does. This
        /// only flags the value and does not stop SaveAsync.
        /// </summary>
        public bool ShowAzimuthWarning
        {
            get => SurveyedLocationAzimuth < 0
                || SurveyedLocationAzimuth > 360;
        }

        /// <summary>
        /// Valid range is -90 to 90 inclusive: 90 passes, 91 or -90.5 warns. Like the azimuth check
        /// it does not stop a save.
        /// </summary>
        public bool ShowInclinationWarning
        {
            get => SurveyedLocationInclination < -90
                || SurveyedLocationInclination > 90;
        }

        // --------------------------------------------------------------------
        #endregion

        // ====================================================================
        #region Constructor
        // --------------------------------------------------------------------

        public SelectedImageService(
            IStoreProvider storeProvider,
            ISelectedCollectionService selectedCollectionService,
            ISelectedSurveyStationService selectedSurveyStationService,
            IAlertMessage alertService)
        {
            // Stores the injected services only; no image is loaded until LoadImageAsync or
            // ResetAsync runs.
            _storeProvider = storeProvider;
            _selectedCollectionService
                = selectedCollectionService;
            _selectedSurveyStationService
                = selectedSurveyStationService;
            _alertService = alertService;
        }

        // --------------------------------------------------------------------
        #endregion

        // ====================================================================
        #region Public Methods
        // --------------------------------------------------------------------

        public async Task LoadImageAsync(Guid imageId)
        {
            // ImageId must be set before ResetAsync, because ResetAsync decides from it whether to
            // load from the store or clear everything.
            ImageId = imageId;
            await ResetAsync();
        }

        /// <summary>
        /// Loading with Guid.Empty drives ResetAsync into its clearing branch, leaving no image
        /// selected.
        /// </summary>
        public Task LoadImageAsync() => LoadImageAsync(Guid.Empty);

        public async Task ResetAsync()
        {
            // Loads only when an id is set and a store is available; otherwise every selection and
            // survey value is cleared.
            if (!ImageId.IsEmpty() && _storeProvider.Store is not null)
            {
                IStoreManager store = _storeProvider.Store;
                // Each related model is fetched by the id held on the loaded image or its imagery,
                // so the image must be fetched first. The survey fields are not set here because
                // UpdateProperties refills them from the imagery attributes.
                _Image = await store.GetLocalImageByIdAsync(ImageId);
                Workspace = await store.GetLocalWorkspaceByIdAsync(_Image.Imagery.WorkspaceId);
                Dataset = await store.GetLocalDatasetByIdAsync(_Image.Imagery.DatasetId);
                Collection = await store.GetLocalCollectionByIdAsync(_Image.Imagery.CollectionId);
                ImageryType = await store.GetLocalImageryTypeByIdAsync(_Image.Imagery.ImageryTypeId);
                ImageType = await store.GetLocalImageTypeByIdAsync(_Image.ImageTypeId);
            }
            else
            {
                // Clearing _Image makes CanSaveImage false, so SaveAsync does nothing until
                // another image is loaded.
                _Image = null;
                Workspace = null;
                Dataset = null;
                Collection = null;
                ImageryType = null;
                ImageType = null;
                SurveyStationName = null;
                SurveyedLocationDistance = 0;
                SurveyedLocationAzimuth = 0;
                SurveyedLocationInclination = 0;
                SurveyedLocationStationEasting = 0;
                SurveyedLocationStationNorthing = 0;
                SurveyedLocationStationElevation = 0;
                SurveyedLocationStationHeight = 0;
                // "Center" matches the default UpdateProperties and ImageryChanged use when no
                // centerline attribute is stored.
                SurveyedLocationCenterline = "Center";
                SurveyedLocationStationOffset = 0;
                CameraHeight = 0;
                CameraDistanceToFace = 0;
            }

            // Runs in both branches so the name, depth, coordinate and survey properties always
            // reflect the state just loaded or cleared.
            UpdateProperties();
        }

        public async Task SaveAsync(bool forceUpdate = false)
        {
            // Refreshes DepthFieldsRequired and ImageryNameRequired from the current imagery type
            // first, so the clearing step below and CanSaveImagery use up-to-date flags.
            UpdateChecks();

            // For imagery types without line geometry the depths are dropped, so the imagery is
            // stored with null depths rather than stale values left from an earlier line type.
            if (!DepthFieldsRequired)
            {
                StartDepth = null;
                EndDepth = null;
            }

            // When either check fails the method returns without saving and without any alert.
            if (CanSaveImage && CanSaveImagery)
            {
                try
                {
                    // Changing the image type marks the image as waiting for approval with no
                    // error, so it is treated as a fresh upload.
                    if (_Image.ImageTypeId != _ImageType.Id)
                    {
                        _Image.ImageTypeId = _ImageType.Id;
                        _Image.UploadStatus = ImageUploadingStatus.WaitingForApproval;
                        _Image.UploadError = ImageUploadingError.None;
                    }

                    // Save image
                    await _storeProvider.Store.UpdateLocalImageAsync(
                        _Image,
                        MergeStrategies.Upsert);

                    // Save imagery if changed
                    if (ImageryChanged || forceUpdate)
                    {
                        // Copies every editable imagery field back onto the loaded imagery before
                        // any survey handling, so UpdateLocationCoordinates and the store see the
                        // new values.
                        _Image.Imagery.WorkspaceId = Workspace.Id;
                        _Image.Imagery.DatasetId = Dataset.Id;
                        _Image.Imagery.CollectionId = Collection.Id;
                        _Image.Imagery.ImageryTypeId = ImageryType.Id;
                        _Image.Imagery.ImageryName = ImageryName;
                        _Image.Imagery.StartDepth = StartDepth;
                        _Image.Imagery.EndDepth = EndDepth;
                        _Image.Imagery.X = X;
                        _Image.Imagery.Y = Y;
                        _Image.Imagery.Z = Z;

                        // Set or update survey station
                        if (!string.IsNullOrWhiteSpace(this.SurveyStationName))
                        {
                            // Get original values so we can test if they've changed
                            var origStationDistance =
                                _Image.Imagery.AttributeValues.GetDoubleAttribute(
                                    SurveyedLocationAttributeTypes.DefinitionName,
                                    SurveyedLocationAttributeTypes.DistanceName);
                            // The original values are read before the AddAttribute calls below
                            // overwrite them. Each is nullable, so a missing attribute compared
                            // with any number, even 0, counts as modified.
                            var origSurveyedLocationAzimuth =
                                _Image.Imagery.AttributeValues.GetDoubleAttribute(
                                    SurveyedLocationAttributeTypes.DefinitionName,
                                    SurveyedLocationAttributeTypes.AzimuthName);
                            var origSurveyedLocationInclination =
                                _Image.Imagery.AttributeValues.GetDoubleAttribute(
                                    SurveyedLocationAttributeTypes.DefinitionName,
                                    SurveyedLocationAttributeTypes.InclinationName);
                            var origSurveyedLocationStationEasting =
                                _Image.Imagery.AttributeValues.GetDoubleAttribute(
                                    SurveyedLocationAttributeTypes.DefinitionName,
                                    SurveyedLocationAttributeTypes.StationEastingName);
                            var origSurveyedLocationStationNorthing =
                                _Image.Imagery.AttributeValues.GetDoubleAttribute(
                                    SurveyedLocationAttributeTypes.DefinitionName,
                                    SurveyedLocationAttributeTypes.StationNorthingName);
                            var origSurveyedLocationStationElevation =
                                _Image.Imagery.AttributeValues.GetDoubleAttribute(
                                    SurveyedLocationAttributeTypes.DefinitionName,
                                    SurveyedLocationAttributeTypes.StationElevationName);
                            var origSurveyedLocationStationHeight =
                                _Image.Imagery.AttributeValues.GetDoubleAttribute(
                                    SurveyedLocationAttributeTypes.DefinitionName,
                                    SurveyedLocationAttributeTypes.StationHeightName);
                            var origSurveyedLocationCenterline =
                                _Image.Imagery.AttributeValues.GetStringAttribute(
                                    SurveyedLocationAttributeTypes.DefinitionName,
                                    SurveyedLocationAttributeTypes.StationCenterlineName);
                            var origSurveyedLocationStationOffset =
                                _Image.Imagery.AttributeValues.GetDoubleAttribute(
                                    SurveyedLocationAttributeTypes.DefinitionName,
                                    SurveyedLocationAttributeTypes.StationOffsetName);
                            var origSurveyedLocationCameraHeight =
                                _Image.Imagery.AttributeValues.GetDoubleAttribute(
                                    SurveyedLocationAttributeTypes.DefinitionName,
                                    SurveyedLocationAttributeTypes.CameraHeightName);
                            var origSurveyedLocationCameraDistanceToFace =
                                _Image.Imagery.AttributeValues.GetDoubleAttribute(
                                    SurveyedLocationAttributeTypes.DefinitionName,
                                    SurveyedLocationAttributeTypes.CameraDistanceToFaceName);

                            // Update each value
                            _Image.Imagery.AttributeValues.AddAttribute(
                                SurveyedLocationAttributeTypes.DefinitionName,
                                SurveyedLocationAttributeTypes.StationName,
                                SurveyStationName);

                            // Every surveyed-location value is written whether or not it changed;
                            // only the recalculation below depends on a change.
                            _Image.Imagery.AttributeValues.AddAttribute(
                                SurveyedLocationAttributeTypes.DefinitionName,
                                SurveyedLocationAttributeTypes.DistanceName,
                                SurveyedLocationDistance);
                            _Image.Imagery.AttributeValues.AddAttribute(
                                SurveyedLocationAttributeTypes.DefinitionName,
                                SurveyedLocationAttributeTypes.AzimuthName,
                                SurveyedLocationAzimuth);
                            _Image.Imagery.AttributeValues.AddAttribute(
                                SurveyedLocationAttributeTypes.DefinitionName,
                                SurveyedLocationAttributeTypes.InclinationName,
                                SurveyedLocationInclination);
                            _Image.Imagery.AttributeValues.AddAttribute(
                                SurveyedLocationAttributeTypes.DefinitionName,
                                SurveyedLocationAttributeTypes.StationEastingName,
                                SurveyedLocationStationEasting);
                            _Image.Imagery.AttributeValues.AddAttribute(
                                SurveyedLocationAttributeTypes.DefinitionName,
                                SurveyedLocationAttributeTypes.StationNorthingName,
                                SurveyedLocationStationNorthing);
                            _Image.Imagery.AttributeValues.AddAttribute(
                                SurveyedLocationAttributeTypes.DefinitionName,
                                SurveyedLocationAttributeTypes.StationElevationName,
                                SurveyedLocationStationElevation);
                            _Image.Imagery.AttributeValues.AddAttribute(
                                SurveyedLocationAttributeTypes.DefinitionName,
                                SurveyedLocationAttributeTypes.StationHeightName,
                                SurveyedLocationStationHeight);
                            _Image.Imagery.AttributeValues.AddAttribute(
                                SurveyedLocationAttributeTypes.DefinitionName,
                                SurveyedLocationAttributeTypes.StationCenterlineName,
                                SurveyedLocationCenterline);
                            _Image.Imagery.AttributeValues.AddAttribute(
                                SurveyedLocationAttributeTypes.DefinitionName,
                                SurveyedLocationAttributeTypes.StationOffsetName,
                                SurveyedLocationStationOffset);
                            _Image.Imagery.AttributeValues.AddAttribute(
                                SurveyedLocationAttributeTypes.DefinitionName,
                                SurveyedLocationAttributeTypes.CameraHeightName,
                                CameraHeight);
                            _Image.Imagery.AttributeValues.AddAttribute(
                                SurveyedLocationAttributeTypes.DefinitionName,
                                SurveyedLocationAttributeTypes.CameraDistanceToFaceName,
                                CameraDistanceToFace);

                            // Check for modifications
                            if (origStationDistance != SurveyedLocationDistance ||
                                origSurveyedLocationAzimuth != SurveyedLocationAzimuth ||
                                origSurveyedLocationInclination != SurveyedLocationInclination ||
                                origSurveyedLocationStationEasting != SurveyedLocationStationEasting ||
                                origSurveyedLocationStationNorthing != SurveyedLocationStationNorthing ||
                                origSurveyedLocationStationElevation != SurveyedLocationStationElevation ||
                                origSurveyedLocationStationHeight != SurveyedLocationStationHeight ||
                                !string.Equals(
                                origSurveyedLocationCenterline,
                                SurveyedLocationCenterline,
                                StringComparison.CurrentCultureIgnoreCase) ||
                                origSurveyedLocationStationOffset != SurveyedLocationStationOffset ||
                                origSurveyedLocationCameraHeight != CameraHeight ||
                                origSurveyedLocationCameraDistanceToFace != CameraDistanceToFace ||
                                forceUpdate)
                            {
                                // Runs only when a surveyed-location value differs from what was
                                // stored or the save is forced; a changed station name alone does
                                // not trigger it. The centerline comparison here ignores case with
                                // the current culture.
                                _Image.Imagery.UpdateLocationCoordinates();
                            }
                        }
                        // If the survey station is no longer set, remove all of the
                        // definitions from the imagery's attribute values; otherwise
                        // it will still cause the the program to attempt to do a
                        // survey location correction.
                        else if (_Image.Imagery.AttributeValues.Definitions.ContainsKey(
                            SurveyedLocationAttributeTypes.DefinitionName))
                        {
                            // Removing the whole surveyed-location group is what stops later
                            // processing from treating the imagery as survey-corrected once the
                            // station name is blank.
                            _Image.Imagery.AttributeValues.Definitions.Remove(
                                SurveyedLocationAttributeTypes.DefinitionName);
                        }

                        // Reads the coordinates back from the imagery so the editable X, Y and Z
                        // match what is about to be stored, including any change made by
                        // UpdateLocationCoordinates.
                        X = _Image.Imagery.X;
                        Y = _Image.Imagery.Y;
                        Z = _Image.Imagery.Z;

                        // Any imagery rewrite resets its upload state to waiting for approval with
                        // no error, and the imagery is saved only after the image upsert above.
                        _Image.Imagery.UploadStatus = ImageUploadingStatus.WaitingForApproval;
                        _Image.Imagery.UploadError = ImageUploadingError.None;
                        await _storeProvider.Store.UpdateLocalImageryAsync(_Image.Imagery);
                    }
                }
                catch (StoreException exception)
                {
                    // On a store failure the message is shown, the image is reloaded from the
                    // store, and any pending collection and survey station choices are applied
                    // again on top of the reloaded state.
                    _alertService.LongAlert(exception.Message);
                    await ResetAsync();
                    await UpdateImageFromSelectedCollectionAsync();
                    // Refreshes the editable fields from the reloaded imagery before the survey
                    // station values are applied, so that step is not overwritten.
                    UpdateProperties();
                    // Called without checkSave, so it only fills in the station values and cannot
                    // start another save from inside this error handler.
                    await UpdateImageFromSelectedSurveyStationAsync();
                }
            }
        }

        public void UpdateChecks()
        {
            // A null imagery type gives false, because the lifted comparison with null never
            // equals Line.
            DepthFieldsRequired = ImageryType?.GeometryType == LocalImageryTypeModel.GeometryTypes.Line;
            
            // Re-evaluates the imagery name rule as well, since it also depends on the imagery
            // type.
            CheckImageryName();
        }

        private void UpdateProperties()
        {
            // Assigning the name through the property also runs CheckImageryName; UpdateChecks
            // then refreshes both flags before the depths are read.
            ImageryName = _Image?.Imagery?.ImageryName;
            UpdateChecks();

            // Depths are taken from the imagery only when the current imagery type needs them;
            // otherwise they are set to null so CanSaveImagery and SaveAsync see no depth values.
            StartDepth = DepthFieldsRequired ? _Image?.Imagery?.StartDepth : null;
            EndDepth = DepthFieldsRequired ? _Image?.Imagery?.EndDepth : null;

            // These copies overwrite any unsaved edits to X, Y and Z with the values held on the
            // loaded imagery, or null when none is loaded.
            X = _Image?.Imagery?.X;
            Y = _Image?.Imagery?.Y;
            Z = _Image?.Imagery?.Z;

            // Retrieve the survey station values if they exist
            if (_Image?.Imagery?.AttributeValues?.Definitions
                .ContainsKey(SurveyedLocationAttributeTypes.DefinitionName) == true)
            {
                // Missing double attributes become 0 and a missing centerline becomes "Center",
                // matching the defaults used by ResetAsync and ImageryChanged.
                SurveyStationName =
                    _Image.Imagery.AttributeValues.GetStringAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationName);
                SurveyedLocationDistance =
                    _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.DistanceName).GetValueOrDefault();
                SurveyedLocationAzimuth =
                    _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.AzimuthName).GetValueOrDefault();
                SurveyedLocationInclination =
                    _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.InclinationName).GetValueOrDefault();
                SurveyedLocationStationEasting =
                    _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationEastingName).GetValueOrDefault();
                SurveyedLocationStationNorthing =
                    _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationNorthingName).GetValueOrDefault();
                SurveyedLocationStationElevation =
                    _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationElevationName).GetValueOrDefault();
                SurveyedLocationStationHeight =
                    _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationHeightName).GetValueOrDefault();
                SurveyedLocationCenterline =
                    _Image.Imagery.AttributeValues.GetStringAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationCenterlineName) ?? "Center";
                SurveyedLocationStationOffset =
                    _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationOffsetName).GetValueOrDefault();
                CameraHeight =
                    _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.CameraHeightName).GetValueOrDefault();
                CameraDistanceToFace =
                    _Image.Imagery.AttributeValues.GetDoubleAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.CameraDistanceToFaceName).GetValueOrDefault();
            }
            // There is no value for the survey station, so reset all to default
            else
            {
                // Used when no image, no imagery or no surveyed-location group is present, leaving
                // the same defaults as a cleared ResetAsync.
                SurveyStationName = null;
                SurveyedLocationDistance = 0;
                SurveyedLocationAzimuth = 0;
                SurveyedLocationInclination = 0;
                SurveyedLocationStationEasting = 0;
                SurveyedLocationStationNorthing = 0;
                SurveyedLocationStationElevation = 0;
                SurveyedLocationStationHeight = 0;
                SurveyedLocationCenterline = "Center";
                SurveyedLocationStationOffset = 0;
                CameraHeight = 0;
                CameraDistanceToFace = 0;
            }
        }

        private void CheckImageryName()
        {
            // Only polygon imagery types require a name. For example, a polygon type with the name
            // "  " sets the flag, while a line type with an empty name leaves it false.
            if (string.IsNullOrWhiteSpace(ImageryName)
                && ImageryType?.GeometryType == LocalImageryTypeModel.GeometryTypes.Polygon)
            {
                ImageryNameRequired = true;
            }
            else
            {
                ImageryNameRequired = false;
            }
        }

        /// <summary>
        /// Update this services properties using the selected
        /// collection service.
        /// </summary>
        public async Task UpdateImageFromSelectedCollectionAsync(bool checkSave = false)
        {
            // Make sure there is a selected collection
            var selectedCollection =
                _selectedCollectionService.SelectedCollection;

            // With no pending selection the call does nothing, including no save and no property
            // refresh.
            if (selectedCollection != null)
            {
                // Clear the selected collection so it doesn't get set again
                _selectedCollectionService.SelectedCollection = null;

                // Properties used for checking if save is necessary (must
                // be done BEFORE the new values are set)
                bool saveRequired =
                    checkSave
                    && (Workspace?.Id != selectedCollection.Workspace?.Id
                    || Dataset?.Id != selectedCollection.Dataset?.Id
                    || Collection?.Id != selectedCollection.Collection?.Id);

                // Set the new properties
                Workspace = selectedCollection.Workspace;
                // The chosen workspace, dataset and collection replace the current ones, even when
                // the selection carries null for some of them.
                Dataset = selectedCollection.Dataset;
                Collection = selectedCollection.Collection;
                // An imagery type that belongs to another dataset is dropped together with the
                // image type. For example, switching from dataset A to B while an A-type is
                // selected leaves both null, so CanSaveImage fails and the SaveAsync below saves
                // nothing.
                if (ImageryType?.DatasetId != Dataset?.Id)
                {
                    ImageryType = null;
                    ImageType = null;
                }

                // Do the save once the properties have been updated
                if (saveRequired)
                {
                    // Reached only when checkSave was requested and at least one of the three ids
                    // differs from before the assignment.
                    await SaveAsync();
                }

                // Update properties
                UpdateProperties();
            }
        }

        /// <summary>
        /// Update this services properties using the selected
        /// survey station service.
        /// </summary>
        public async Task UpdateImageFromSelectedSurveyStationAsync(bool checkSave = false)
        {
            // Nothing is applied while the station service holds neither a chosen station nor
            // manual values. The values below come from the service's own properties.
            if (string.IsNullOrWhiteSpace(_selectedSurveyStationService.Name))
            {
                // Returning here leaves the current survey values unchanged; a blank name never
                // clears them.
                return;
            }
            // Because this flag starts true and is never changed, checkSave alone decides whether
            // the save below happens.
            bool saveRequired = true;

            // Set the new properties
            SurveyStationName = _selectedSurveyStationService.Name;
            // The service's X, Y and Z are the station's easting, northing and elevation, not the
            // imagery coordinates. Distance, azimuth, inclination and the camera values are left
            // as they are.
            SurveyedLocationStationEasting = _selectedSurveyStationService.X;
            SurveyedLocationStationNorthing = _selectedSurveyStationService.Y;
            SurveyedLocationStationElevation = _selectedSurveyStationService.Z;
            SurveyedLocationStationHeight = _selectedSurveyStationService.Height;

            // The centerline is stored as text, which ImageryChanged and SaveAsync compare
            // ignoring case.
            SurveyedLocationCenterline = _selectedSurveyStationService.CenterLine.ToString();
            SurveyedLocationStationOffset = _selectedSurveyStationService.CenterOffset;

            // Do the save once the properties have been updated
            if (checkSave && saveRequired)
            {
                // SaveAsync writes the station values only if its own checks pass; the following
                // UpdateProperties then reloads every editable field from the imagery as stored.
                await SaveAsync();

                // Update properties
                UpdateProperties();
            }
        }

        // --------------------------------------------------------------------

        public ImageryTarget BuildImageryTarget(Guid? imageTypeId = null)
        {
            // Returns null when no image id is set. An explicit image type id overrides the one
            // stored on the image, so a target can be built for another type of the same imagery.
            if (!ImageId.IsEmpty())
            {
                if (imageTypeId.HasValue)
                {
                    return _Image.Imagery.BuildImageryTarget(imageTypeId.Value);
                }
                else
                {
                    return _Image.Imagery.BuildImageryTarget(_Image.ImageTypeId);
                }
            }
            else
            {
                return null;
            }
        }

        public async Task<T> GetMetaDataAsync<T>(
            IMetadataSerializer<T> serializer)
        {
            // When the serializer's key has no stored values, default(T) is returned, which is
            // null for reference types.
            if (_Image.MetaDataValues.HasMetaData(serializer.DefinitionKey))
            {
                return await _Image.MetaDataValues.DeserializeMetaDataValuesAsync(serializer);
            }
            return default;
        }

        public async Task UpdateMetaDataAsync<T>(
            T metadata,
            IMetadataSerializer<T> serializer,
            bool cascadeToChildren)
        {
            // The selected image is changed only in memory here and reaches the store on a later
            // SaveAsync whose checks pass; children, by contrast, are upserted one at a time
            // inside the loop.
            await _Image.MetaDataValues.SerializeMetaDataValuesAsync(
                serializer,
                metadata);
            // Metadata edits reset the upload state to waiting for approval with no error, for the
            // image and for each child that gets the same metadata.
            _Image.UploadStatus = ImageUploadingStatus.WaitingForApproval;
            _Image.UploadError = ImageUploadingError.None;
            if (cascadeToChildren)
            {
                // Every child receives the same metadata object, serialized with the same
                // serializer as the parent.
                var children = await _storeProvider.Store.GetImageChildrenAsync(_Image.ImageId);
                foreach (var child in children)
                {
                    await child.MetaDataValues.SerializeMetaDataValuesAsync(
                        serializer,
                        metadata);
                    child.UploadStatus = ImageUploadingStatus.WaitingForApproval;
                    child.UploadError = ImageUploadingError.None;
                    await _storeProvider.Store.UpdateLocalImageAsync(
                        child,
                        MergeStrategies.Upsert);
                }
            }
        }

        public async Task RemoveMetaDataAsync<T>(
            IMetadataSerializer<T> serializer,
            bool cascadeToChildren)
        {
            // Like UpdateMetaDataAsync, removal on the selected image stays in memory until a
            // later save, while each child is marked waiting for approval and upserted
            // immediately.
            _Image.MetaDataValues.RemoveMetaDataValues(
                serializer.DefinitionKey);
            _Image.UploadStatus = ImageUploadingStatus.WaitingForApproval;
            _Image.UploadError = ImageUploadingError.None;
            if (cascadeToChildren)
            {
                var children = await _storeProvider.Store.GetImageChildrenAsync(_Image.ImageId);
                foreach (var child in children)
                {
                    child.MetaDataValues.RemoveMetaDataValues(
                        serializer.DefinitionKey);
                    child.UploadStatus = ImageUploadingStatus.WaitingForApproval;
                    child.UploadError = ImageUploadingError.None;
                    await _storeProvider.Store.UpdateLocalImageAsync(
                        child,
                        MergeStrategies.Upsert);
                }
            }
        }

        // --------------------------------------------------------------------
        #endregion
    }
}
