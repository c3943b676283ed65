/*
 * Builds display strings for the labels that show the selected workspace, dataset, imagery type,
 * image type, collection and survey station. The Select variants return a prompt to choose when
 * anything is missing. The other methods put a placeholder in place of each missing part and keep
 * the parts that are present.
 */
using System;
using Pribevel.Cameras;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Store.Models;
using Pribevel.Utils;

namespace Pribevel.Mobile.Core.Helper
{
    public static class MessageHelper
    {
        public static string GetSelectDatasetMessage(
            LocalWorkspaceModel workspace,
            LocalDatasetModel dataset)
        {
            // Both must be set, so a single null gives the prompt rather than a partial label.
            if (workspace == null || dataset == null)
            {
                return "Choose Workspace and Dataset";
            }
            return $"{workspace.Name} / {dataset.Name}";
        }

        public static string GetSelectImageryTypeMessage
            (LocalImageryTypeModel imageryType, LocalImageTypeModel imageType)
        {
            if (imageryType == null || imageType == null)
            {
                return "Choose Imagery Type and Image Type";
            }
            return $"{imageryType.Name} / {imageType.Name}";
        }

        public static string GetImageryTypeName(string imageryType, string imageType)
        {
            // Each side is replaced on its own; for example, ("Core", null) gives "Core / No Image
            // Type".
            return $"{imageryType ?? "No Imagery Type"} / {imageType ?? "No Image Type"}";
        }

        public static string GetWorkspaceAndDatasetMessage(LocalWorkspaceModel workspace,
            LocalDatasetModel dataset)
        {
            // A null model and a null name both fall back to the placeholder.
            return $"{workspace?.Name ?? "No Workspace"} / {dataset?.Name ?? "No Dataset"}";
        }

        public static string GetImageryTypeMessage(LocalImageryTypeModel imageryType, LocalImageTypeModel imageType)
            => GetImageryTypeName(imageryType?.Name, imageType?.Name);

        public static string GetCollectionMessage(string collection)
        {
            // Empty counts as missing here, but a whitespace-only name is returned unchanged.
            if (string.IsNullOrEmpty(collection))
            {
                return "No Collection";
            }
            return collection;
        }

        public static string GetSelectCollectionMessage(string collection)
        {
            if (string.IsNullOrEmpty(collection))
            {
                return "Choose Collection";
            }
            return collection;
        }

        public static string GetSelectSurveyStationMessage(string stationName)
        {
            // Unlike the collection checks, a whitespace-only name also counts as missing.
            if (string.IsNullOrWhiteSpace(stationName))
            {
                return "Choose Survey Station";
            }
            return stationName;
        }
    }
}
