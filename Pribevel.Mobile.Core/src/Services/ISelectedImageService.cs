/*
 * Declares the state and operations for the single image being edited: the store models it belongs
 * to, imagery name and depths, coordinates, survey station values and read-only flags, plus load,
 * reset, save and metadata calls. In this document the calculator screen writes the survey fields,
 * calls SaveAsync after a pause in typing and then rereads X, Y and Z. After the station list
 * closes it also passes true to UpdateImageFromSelectedSurveyStationAsync.
 */
using System;
using System.Threading.Tasks;
using Pribevel.Store.Metadata;
using Pribevel.Store.Models;
using Pribevel.Utils;

namespace Pribevel.Mobile.Core.Services
{
    /// <summary>
    /// Editable field values of one local image and its imagery, written to the store by
    /// SaveAsync.
    /// </summary>
    public interface ISelectedImageService
    {
        Guid ImageId { get; }
        Guid ImageryId { get; }

        LocalWorkspaceModel Workspace { get; set; }
        LocalDatasetModel Dataset { get; set; }
        LocalCollectionModel Collection { get; set; }
        LocalImageryTypeModel ImageryType { get; set; }
        LocalImageTypeModel ImageType { get; set; }
        string ImageryName { get; set; }
        double? StartDepth { get; set; }
        double? EndDepth { get; set; }
        /// <summary>
        /// Coordinates are nullable, unlike the survey values below, so an image can lack them; the
        /// calculator screen only reads them.
        /// </summary>
        double? X { get; set; }
        double? Y { get; set; }
        double? Z { get; set; }

        bool CanSaveImage { get; }
        bool CanSaveImagery { get; }
        bool ImageryChanged { get; }
        bool DepthFieldsRequired { get; }
        bool ImageryNameRequired { get; }

        /// <summary>
        /// Survey inputs that the calculator screen binds to; unlike X, Y and Z they are
        /// non-nullable doubles.
        /// </summary>
        string SurveyStationName { get; set; }
        double SurveyedLocationDistance { get; set; }
        double SurveyedLocationAzimuth { get; set; }
        double SurveyedLocationInclination { get; set; }
        double SurveyedLocationStationEasting { get; set; }
        double SurveyedLocationStationNorthing { get; set; }
        double SurveyedLocationStationElevation { get; set; }
        double SurveyedLocationStationHeight { get; set; }
        string SurveyedLocationCenterline { get; set; }
        double SurveyedLocationStationOffset { get; set; }
        double CameraHeight { get; set; }
        double CameraDistanceToFace { get; set; }
        bool ShowAzimuthWarning { get; }
        bool ShowInclinationWarning { get; }

        Task LoadImageAsync(Guid imageId);
        /// <summary>
        /// Clears the selection, leaving every field at its default.
        /// </summary>
        Task LoadImageAsync();
        Task ResetAsync();
        /// <summary>
        /// The calculator screen calls this with the default of false.
        /// </summary>
        Task SaveAsync(bool forceUpdate = false);
        void UpdateChecks();
        Task UpdateImageFromSelectedCollectionAsync(bool checkSave = false);
        Task UpdateImageFromSelectedSurveyStationAsync(bool checkSave = false);
        ImageryTarget BuildImageryTarget(Guid? imageTypeId = null);
        Task<T> GetMetaDataAsync<T>(IMetadataSerializer<T> serializer);
        Task UpdateMetaDataAsync<T>(T metadata, IMetadataSerializer<T> serializer, bool cascadeToChildren);
        Task RemoveMetaDataAsync<T>(IMetadataSerializer<T> serializer, bool cascadeToChildren);
    }
}
