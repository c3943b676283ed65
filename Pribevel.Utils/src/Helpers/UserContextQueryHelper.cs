/*
 * Flattens a user context's workspaces, datasets, imagery types and image types into
 * case-insensitive dictionaries once, at construction, so image type ids can later be looked up by
 * name. A lookup first finds the dataset by workspace and dataset name, then finds the image type
 * by imagery type and image type name, with each pair joined into one key by ToKey.
 */
using Pribevel.Shared.IO;
using System;
using System.Collections.Generic;
using Pribevel.Shared.IO.Interfaces;
using Pribevel.Shared.IO.Classes;

namespace Pribevel.Utils.Helpers
{
    public class UserContextException : Exception
    {
        public UserContextException() : base("Cloud access appears incorrect, check workspace permissions")
        {
        }
    }

    public class UserContextQueryHelper
    {
        private class DatasetData
        {
            /// <summary>
            /// Imagery types are keyed by their name alone; image types are keyed by
            /// "imageryType_imageType". Both ignore case.
            /// </summary>
            public Dictionary<string, Guid> ImageryTypes { get; } = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, Guid> ImageTypes { get; } = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        }

        private readonly UserContext _userContext = null;
        /// <summary>
        /// Keyed by "workspace_dataset" ignoring case, so workspace "Main" with dataset "Roads"
        /// gives "Main_Roads".
        /// </summary>
        private readonly Dictionary<String, DatasetData> _datasetLookups = new Dictionary<string, DatasetData>(StringComparer.OrdinalIgnoreCase);

        public UserContextQueryHelper(UserContext userContext)
        {
            _userContext = userContext;

            Initialize();
        }

        private void Initialize()
        {
            try
            {
                foreach(Workspace workspace in _userContext.Workspaces)
                {
                    foreach(IDataset dataset in workspace.Datasets)
                    {
                        var datasetData = new DatasetData();
                        foreach(IImageryType imageryType in dataset.ImageryTypes)
                        {
                            datasetData.ImageryTypes.AddIfNotExists(imageryType.Name, imageryType.Id);
                        
                            foreach(IImageType imageType in imageryType.ImageTypes)
                            {
                                datasetData.ImageTypes.AddIfNotExists(ToKey(imageryType.Name, imageType.Name), imageType.Id);
                            }
                        }

                        _datasetLookups.AddIfNotExists(ToKey(workspace.Name, dataset.Name), datasetData);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while walking the context, such as a null collection, is replaced by
                // UserContextException, and the original exception is not kept.
                throw new UserContextException();
            }
        }

        public bool TryGetImageTypeId(string workspace, string dataset, string imageryType, string imageType, out Guid imageTypeId )
        {
            if(_datasetLookups.TryGetValue(ToKey(workspace, dataset), out DatasetData datasetData))
            {
                return datasetData.ImageTypes.TryGetValue(ToKey(imageryType, imageType), out imageTypeId);
            }

            // An unknown workspace and dataset pair yields Guid.Empty and false; an unknown image
            // type gets its out value from TryGetValue instead.
            imageTypeId = Guid.Empty;
            return false;
        }

        public (Guid, string)[] GetImageTypes(string workspace, string dataset, string imageryType, IEnumerable<string> imageTypes)
        {
            var results = new List<(Guid, string)>();
            foreach(var imageType in imageTypes)
            {
                // Names with no match are dropped silently, so the result can be shorter than the
                // input; the order follows the input.
                if(TryGetImageTypeId(workspace, dataset, imageryType, imageType, out Guid id))
                {
                    results.Add((id, imageType));
                }
            }
            return results.ToArray();
        }

        private static string ToKey(string value1, string value2)
        {
            return $"{value1}_{value2}";
        }
    }
}
