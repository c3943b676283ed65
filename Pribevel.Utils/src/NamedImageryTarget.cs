/*
 * Carries the resolved display names of an imagery target's workspace, dataset, imagery type,
 * image type and collection. It also holds the target's imagery name, depth range and X/Y/Z
 * position as a mutable INamedImageryTarget. Lookup turns an ImageryTarget's ids into names
 * through IImageTargetNameLookup and hands them to Create. The two Create overloads fill an
 * instance from an ImageryTarget or an Imagery plus names supplied by the caller. Copy and Clone
 * both produce a new instance with every field copied, from another INamedImageryTarget or from
 * this one, and PathTargetConverter reads and writes these fields when it maps targets to and from
 * file paths.
 */
using Pribevel.Shared.IO.Classes;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Pribevel.Utils
{
    public class NamedImageryTarget : INamedImageryTarget
    {
        /// <summary>
        /// Awaits the five name lookups one after another, not in parallel, then builds the result
        /// with Create. The target must not be null here, because its ids are read before Create's
        /// null-tolerant copying runs; each name is passed on exactly as the lookup returned it.
        /// </summary>
        public static async Task<INamedImageryTarget> Lookup(ImageryTarget target, IImageTargetNameLookup nameLookup)
        {
            string projectTargetName = await nameLookup.GetWorkspaceNameByIdAsync(target.WorkspaceTargetId);
            string datasetTargetName = await nameLookup.GetDatasetNameByIdAsync(target.DatasetTargetId);
            string imageryTypeTargetName = await nameLookup.GetImageryTypeNameByIdAsync(target.ImageryTypeTargetId);
            string imageTypeTargetName = await nameLookup.GetImageTypeNameByIdAsync(target.ImageTypeTargetId);
            string collectionTargetName = await nameLookup.GetCollectionNameByIdAsync(target.CollectionTargetId);
            return NamedImageryTarget.Create(target, projectTargetName, datasetTargetName, imageryTypeTargetName, imageTypeTargetName, collectionTargetName);
        }

        #region properties
        public string WorkspaceTargetName { get; set; }
        public string DatasetTargetName { get; set; }
        public string ImageryTypeTargetName { get; set; }
        public string ImageTypeTargetName { get; set; }
        public string CollectionTargetName { get; set; }
        public string ImageryName { get; set; }
        /// <summary>
        /// Null means the value is unknown; PathTargetConverter writes such a value as "Na" and
        /// sets it back to null when a file-name part does not parse as a double.
        /// </summary>
        public double? StartDepth { get; set; }
        public double? EndDepth { get; set; }
        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Z { get; set; }


        /// <summary>
        /// A null target is accepted: the names are still set, while the depths, coordinates and
        /// ImageryName stay null.
        /// </summary>
        public static INamedImageryTarget Create(ImageryTarget target, string workspaceName, string datasetName, string imageryTypeName, string imageTypeName, string collectionName)
        {
            return new NamedImageryTarget()
            {
                WorkspaceTargetName = workspaceName,
                DatasetTargetName = datasetName,
                ImageryTypeTargetName = imageryTypeName,
                ImageTypeTargetName = imageTypeName,
                CollectionTargetName = collectionName,
                X = target?.X,
                Y = target?.Y,
                Z = target?.Z,
                StartDepth = target?.StartDepth,
                EndDepth = target?.EndDepth,
                ImageryName = target?.ImageryName
            };
        }
        /// <summary>
        /// Same as the ImageryTarget overload, except that ImageryName comes from the Imagery's
        /// Name property.
        /// </summary>
        public static INamedImageryTarget Create(Imagery target, string workspaceName, string datasetName, string imageryTypeName, string imageTypeName, string collectionName)
        {
            return new NamedImageryTarget()
            {
                WorkspaceTargetName = workspaceName,
                DatasetTargetName = datasetName,
                ImageryTypeTargetName = imageryTypeName,
                ImageTypeTargetName = imageTypeName,
                CollectionTargetName = collectionName,
                X = target?.X,
                Y = target?.Y,
                Z = target?.Z,
                StartDepth = target?.StartDepth,
                EndDepth = target?.EndDepth,
                ImageryName = target?.Name
            };
        }

        /// <summary>
        /// The name fields are read without a null check, so target must not be null.
        /// </summary>
        public static INamedImageryTarget Copy(INamedImageryTarget target)
        {
            return new NamedImageryTarget()
            {

                WorkspaceTargetName = target.WorkspaceTargetName,
                DatasetTargetName = target.DatasetTargetName,
                ImageryTypeTargetName = target.ImageryTypeTargetName,
                ImageTypeTargetName = target.ImageTypeTargetName,
                CollectionTargetName = target.CollectionTargetName,
                X = target?.X,
                Y = target?.Y,
                Z = target?.Z,
                StartDepth = target?.StartDepth,
                EndDepth = target?.EndDepth,
                ImageryName = target?.ImageryName
            };
        }

        #region clone

        /// <summary>
        /// All fields are strings or nullable doubles, so this field-by-field copy shares no
        /// mutable state with the original.
        /// </summary>
        public INamedImageryTarget Clone()
        {
            return new NamedImageryTarget
            {
                WorkspaceTargetName = this.WorkspaceTargetName,
                DatasetTargetName = this.DatasetTargetName,
                ImageryTypeTargetName = this.ImageryTypeTargetName,
                ImageTypeTargetName = this.ImageTypeTargetName,
                CollectionTargetName = this.CollectionTargetName,
                X = this.X,
                Y = this.Y,
                Z = this.Z,
                StartDepth = this.StartDepth,
                EndDepth = this.EndDepth,
                ImageryName = this.ImageryName
            };
        }
        #endregion
        #endregion

    }
}
