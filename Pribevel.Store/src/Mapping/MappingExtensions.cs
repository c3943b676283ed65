/*
 * Converts between the store's database entities and its in-memory models, and builds the upload
 * payloads sent from those models. Entities keep keys as strings, enum values as their names and
 * attributes, labels, metadata and points as JSON text. Models hold Guids, typed enums and
 * deserialized objects. Most conversions come in ToModel/ToEntity pairs, and the JSON columns go
 * through JsonHelper both ways. The target, attribute and feature builders flatten models into
 * ImageryTarget and ImageryUpdateParameters shapes; no state is kept between calls.
 */
using Pribevel.Shared.IO;
using Pribevel.Shared.IO.Classes;
using Pribevel.Shared.IO.Client;
using Pribevel.Shared.IO.Interfaces;
using Pribevel.Store.Converters;
using Pribevel.Store.DB;
using Pribevel.Store.DB.Entities;
using Pribevel.Store.DB.Models;
using Pribevel.Store.Models;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pribevel.Store.Mapping
{
    /// <summary>
    /// Holds no fields; each method builds its result only from its arguments and the helpers it
    /// calls, so the methods need no setup or call order.
    /// </summary>
    public static class MappingExtensions
    {
        /// <summary>
        /// Like most ToModel methods here, this returns null for a null entity and turns the string
        /// key into a Guid with ToGuid.
        /// </summary>
        internal static LocalWorkspaceModel ToModel(this LocalWorkspace src)
        {
            if (src == null) return null;

            return new LocalWorkspaceModel
            {
                Id = src.Id.ToGuid(),
                Name = src.Name,
                Readonly = src.Readonly,
            };
        }

        internal static LocalDatasetModel ToModel(this LocalDataset src)
        {
            if (src == null) return null;

            return new LocalDatasetModel
            {
                Id = src.Id.ToGuid(),
                Name = src.Name,
                WorkspaceId = src.WorkspaceId.ToGuid()
            };
        }

        #region ImageryTypeModel

        /// <summary>
        /// The entity stores the content and geometry types as text, and the model enums are
        /// matched after lower-casing. A value written as "Point" is therefore read back as the
        /// point member.
        /// </summary>
        internal static LocalImageryTypeModel ToModel(this LocalImageryType src)
        {
            if (src == null) return null;

            // The TryParse results are ignored, so an unrecognised name leaves the out value at
            // the enum's default (zero) member rather than failing. A null ContentType or
            // GeometryType makes ToString throw before TryParse runs.
            Enum.TryParse(src.ContentType.ToString().ToLowerInvariant(), out LocalImageryTypeModel.ContentTypes contentTypes);
            Enum.TryParse(src.GeometryType.ToString().ToLowerInvariant(), out LocalImageryTypeModel.GeometryTypes geometryTypes);

            return new LocalImageryTypeModel
            {
                Id = src.Id.ToGuid(),
                Name = src.Name,
                ContentType = contentTypes,
                GeometryType = geometryTypes,
                DatasetId = src.DatasetId.ToGuid(),
            };
        }

        /// <summary>
        /// Keys here come from Guid.ToString, the hyphenated "D" format, and the enum members are
        /// written by name. That is the form the ToModel above lower-cases and parses back.
        /// </summary>
        internal static LocalImageryType ToEntity(this LocalImageryTypeModel src)
        {
            if (src == null) return null;

            return new LocalImageryType
            {
                Id = src.Id.ToString(),
                Name = src.Name,
                ContentType = src.ContentType.ToString(),
                GeometryType = src.GeometryType.ToString(),
                DatasetId = src.DatasetId.ToString(),
            };
        }

        #endregion ImageryTypeModel

        internal static LocalImageTypeModel ToModel(this LocalImageType src)
        {
            if (src == null) return null;

            return new LocalImageTypeModel
            {
                Id = src.Id.ToGuid(),
                Name = src.Name,
                ImageryTypeId = src.ImageryTypeId.ToGuid()
            };
        }

        /// <summary>
        /// Collection rows keep upload state as enum names and attributes and labels as JSON, so
        /// each is parsed with a fallback rather than trusted.
        /// </summary>
        internal static LocalCollectionModel ToModel(this LocalCollection src)
        {
            if (src == null) return null;

            // Enum.TryParse fails on null, empty or unknown text, and the code then substitutes
            // Pending and None. A row with no upload state is thus read as still waiting to upload
            // with no error.
            if (!Enum.TryParse(src.UploadStatus, out ImageUploadingStatus uploadStatus)) uploadStatus = ImageUploadingStatus.Pending;
            if (!Enum.TryParse(src.UploadError, out ImageUploadingError uploadError)) uploadError = ImageUploadingError.None;

            // Each factory lambda builds a fresh empty object every time it is called, so models
            // that fall back to an empty default never share one instance.
            var attributeValues = JsonHelper.TryDeserialize(src.AttributeValues, () => new LocalAttributes());
            var labelValues = JsonHelper.TryDeserialize(src.LabelValues, () => new LocalLabels());

            return new LocalCollectionModel
            {
                Id = src.Id.ToGuid(),
                DatasetId = src.DatasetId.ToGuid(),
                Name = src.Name,
                AttributeValues = attributeValues,
                LabelValues = labelValues,
                UploadStatus = uploadStatus,
                UploadError = uploadError,
            };
        }

        /// <summary>
        /// This does the same as the collection mapping, plus the imagery's ids, name, depth range,
        /// coordinates and capture date, which are copied across unchanged.
        /// </summary>
        internal static LocalImageryModel ToModel(this LocalImagery src)
        {
            if (src == null) return null;

            // Unparseable status text falls back to Pending, and unparseable error text falls back
            // to None, as in the collection mapping.
            if (!Enum.TryParse(src.UploadStatus, out ImageUploadingStatus uploadStatus)) uploadStatus = ImageUploadingStatus.Pending;
            if (!Enum.TryParse(src.UploadError, out ImageUploadingError uploadError)) uploadError = ImageUploadingError.None;

            var attributeValues = JsonHelper.TryDeserialize(src.AttributeValues, () => new LocalAttributes());
            var labelValues = JsonHelper.TryDeserialize(src.LabelValues, () => new LocalLabels());

            return new LocalImageryModel
            {
                Id = src.Id.ToGuid(),
                WorkspaceId = src.WorkspaceId.ToGuid(),
                DatasetId = src.DatasetId.ToGuid(),
                CollectionId = src.CollectionId.ToGuid(),
                ImageryTypeId = src.ImageryTypeId.ToGuid(),
                ImageryName = src.ImageryName,
                StartDepth = src.StartDepth,
                EndDepth = src.EndDepth,
                X = src.X,
                Y = src.Y,
                Z = src.Z,
                AttributeValues = attributeValues,
                LabelValues = labelValues,
                ImageryDateUtc = src.ImageryDateUtc,
                UploadError =uploadError,
                UploadStatus = uploadStatus,
            };
        }

        /// <summary>
        /// DBImageModel is a flattened image-and-imagery row whose ids and upload states are
        /// already typed. Only its three JSON columns need deserializing, and the imagery half is
        /// rebuilt as a nested LocalImageryModel.
        /// </summary>
        internal static LocalImageModel ToModel(this DBImageModel src)
        {
            if (src == null) return null;

            var attributeValues = JsonHelper.TryDeserialize(src.AttributeValues, () => new LocalAttributes());
            var labelValues = JsonHelper.TryDeserialize(src.LabelValues, () => new LocalLabels());
            // Metadata has its own empty fallback, so MetaDataValues on the result is built from
            // the column or from the factory.
            var metaData = JsonHelper.TryDeserialize(src.MetaDataValues, () => new LocalImageMetaData());

            return new LocalImageModel
            {
                ImageId = src.ImageId,
                Imagery = new LocalImageryModel
                {
                    Id = src.ImageryId,
                    WorkspaceId = src.WorkspaceId,
                    DatasetId = src.DatasetId,
                    ImageryTypeId = src.ImageryTypeId,
                    CollectionId = src.CollectionId,
                    ImageryName = src.ImageryName,
                    StartDepth = src.StartDepth,
                    EndDepth = src.EndDepth,
                    X = src.X,
                    Y = src.Y,
                    Z = src.Z,
                    AttributeValues = attributeValues,
                    LabelValues = labelValues,
                    ImageryDateUtc = src.ImageryDateUtc,
                    UploadStatus = src.ImageryUploadStatus,
                    UploadError = src.ImageryUploadError
                },
                ImageTypeId = src.ImageTypeId,
                Filename = src.Filename,
                ThumbnailFilename = src.ThumbnailFilename,
                MimeType = src.MimeType,
                SensorType = src.SensorType,
                CaptureTimestampUtc = src.CaptureTimestampUtc,
                UploadStatus = src.UploadStatus,
                UploadError = src.UploadError,
                ParentId = src.ParentId,
                MetaDataValues = metaData,
            };
        }

        /// <summary>
        /// This is the reverse of the collection ToModel: the enums are written by name, which the
        /// TryParse calls there read back, and attributes and labels go back to JSON text.
        /// </summary>
        internal static LocalCollection ToEntity(this LocalCollectionModel src)
        {
            if (src == null) return null;

            return new LocalCollection
            {
                Id = src.Id.ToKey(),
                DatasetId = src.DatasetId.ToKey(),
                Name = src.Name,
                AttributeValues = JsonHelper.TrySerialize(src.AttributeValues),
                LabelValues = JsonHelper.TrySerialize(src.LabelValues),
                UploadError = src.UploadError.ToString(),
                UploadStatus = src.UploadStatus.ToString(),
            };
        }

        /// <summary>
        /// The reverse of the imagery ToModel. Every Guid goes through ToKey, and the same fields
        /// are copied in the other direction.
        /// </summary>
        internal static LocalImagery ToEntity(this LocalImageryModel src)
        {
            if (src == null) return null;

            return new LocalImagery
            {
                Id = src.Id.ToKey(),
                WorkspaceId = src.WorkspaceId.ToKey(),
                DatasetId = src.DatasetId.ToKey(),
                CollectionId = src.CollectionId.ToKey(),
                ImageryTypeId = src.ImageryTypeId.ToKey(),
                ImageryName = src.ImageryName,
                StartDepth = src.StartDepth,
                EndDepth = src.EndDepth,
                X = src.X,
                Y = src.Y,
                Z = src.Z,
                AttributeValues = JsonHelper.TrySerialize(src.AttributeValues),
                LabelValues = JsonHelper.TrySerialize(src.LabelValues),
                ImageryDateUtc = src.ImageryDateUtc,
                UploadError = src.UploadError.ToString(),
                UploadStatus = src.UploadStatus.ToString(),
            };
        }

        /// <summary>
        /// Only the nested Imagery's Id is kept, as ImageryId, so Imagery must not be null or this
        /// throws. A null SensorType is stored as "RGB". Metadata is serialized back to JSON.
        /// </summary>
        internal static LocalImage ToEntity(this LocalImageModel src)
        {
            if (src == null) return null;

            return new LocalImage
            {
                Id = src.ImageId.ToKey(),
                ImageryId = src.Imagery.Id.ToKey(),
                ImageTypeId = src.ImageTypeId.ToKey(),
                Filename = src.Filename,
                ThumbnailFilename = src.ThumbnailFilename,
                MimeType = src.MimeType,
                SensorType = src.SensorType ?? "RGB",
                CaptureTimestampUtc = src.CaptureTimestampUtc,
                UploadStatus = src.UploadStatus.ToString(),
                UploadError = src.UploadError.ToString(),
                ParentId = src.ParentId.ToKey(),
                MetaDataValues = JsonHelper.TrySerialize(src.MetaDataValues),
            };
        }

        /// <summary>
        /// Unlike the LocalImageModel overload, MetaDataValues is copied as the raw JSON string,
        /// because DBImageModel already holds it as text. The "RGB" default for a missing sensor
        /// type is applied in the same way.
        /// </summary>
        internal static LocalImage ToEntity(this DBImageModel src)
        {
            if (src == null) return null;

            return new LocalImage
            {
                Id = src.ImageId.ToKey(),
                ImageryId = src.ImageryId.ToKey(),
                ImageTypeId = src.ImageTypeId.ToKey(),
                Filename = src.Filename,
                ThumbnailFilename = src.ThumbnailFilename,
                MimeType = src.MimeType,
                SensorType = src.SensorType ?? "RGB",
                CaptureTimestampUtc = src.CaptureTimestampUtc,
                UploadStatus = src.UploadStatus.ToString(),
                UploadError = src.UploadError.ToString(),
                ParentId = src.ParentId.ToKey(),
                MetaDataValues = src.MetaDataValues
            };
        }

        /// <summary>
        /// A null result from ToKey for RefImageryId is stored as an empty string, so rows written
        /// here never hold null in that column. Points are stored through Serialize.
        /// </summary>
        internal static LocalFeature ToEntity(this LocalFeatureModel src)
        {
            if (src == null) return null;

            return new LocalFeature
            {
                Id = src.Id.ToKey(),
                ImageryId = src.ImageryId.ToKey(),
                FeatureTypeId = src.FeatureTypeId.ToKey(),
                ImageTypeId = src.ImageTypeId.ToKey(),
                RefImageryId = src.RefImageryId.ToKey() ?? string.Empty,
                PointsJson = Serialize(src.Points),
            };
        }

        /// <summary>
        /// When RefImageryId is null, the entity passed in is itself changed to take ImageryId
        /// before mapping, so the caller's object stays changed. Only null triggers this; an empty
        /// string written by ToEntity is passed to ToGuid as it is.
        /// </summary>
        internal static LocalFeatureModel ToModel(this LocalFeature src)
        {
            if (src == null) return null;

            // migration from old schema
            if (src.RefImageryId == null) src.RefImageryId = src.ImageryId;

            return new LocalFeatureModel
            {
                Id = src.Id.ToGuid(),
                ImageryId = src.ImageryId.ToGuid(),
                FeatureTypeId = src.FeatureTypeId.ToGuid(),
                ImageTypeId = src.ImageTypeId.ToGuid(),
                RefImageryId = src.RefImageryId.ToGuid(),
                Points = Deserialize(src.PointsJson),
            };
        }

        #region FeatureType

        /// <summary>
        /// Feature types carry two ids: Id is the row key, and FeatureTypeId is the value that
        /// ToFeatureDefinitions matches features against. Both, with the names, shape and colour,
        /// are copied across unchanged.
        /// </summary>
        internal static LocalFeatureTypeModel ToModel(this LocalFeatureType src)
        {
            if (src == null) return null;

            return new LocalFeatureTypeModel
            {
                Id = src.Id.ToGuid(),
                FeatureTypeId = src.FeatureTypeId.ToGuid(),
                DefinitionName = src.DefinitionName,
                FeatureName = src.FeatureName,
                Shape = src.Shape,
                Colour = src.Colour
            };
        }

        internal static LocalFeatureType ToEntity(this LocalFeatureTypeModel src)
        {
            if (src == null) return null;

            return new LocalFeatureType
            {
                Id = src.Id.ToKey(),
                FeatureTypeId = src.FeatureTypeId.ToKey(),
                DefinitionName = src.DefinitionName,
                FeatureName = src.FeatureName,
                Shape = src.Shape,
                Colour = src.Colour
            };
        }

        #endregion FeatureType

        /// <summary>
        /// Points are stored as a JSON list, and Deserialize below reads them back.
        /// </summary>
        internal static string Serialize(List<IPoint> points)
        {
            return JsonHelper.TrySerialize(points);
        }

        /// <summary>
        /// IPoint is an interface, which Json.NET cannot instantiate on its own, so PointsConverter
        /// is passed to build the concrete points. Unreadable text falls back to an empty list.
        /// </summary>
        internal static List<IPoint> Deserialize(string jsonText)
        {
            return JsonHelper.TryDeserialize(jsonText, () => new List<IPoint>(), new PointsConverter());
        }

        /// <summary>
        /// Assigns the reference, so the image and the caller then share one imagery object, and
        /// later changes through either are seen by both. A null on either side leaves the image
        /// unchanged.
        /// </summary>
        internal static void UpdateFromImagery(this LocalImageModel destImage, LocalImageryModel srcImagery)
        {
            if (destImage == null || srcImagery == null) return;

            destImage.Imagery = srcImagery;
        }

        /// <summary>
        /// A null srcImage, or a null field on it, is filled with placeholders: "unspecified.blob"
        /// for both file names, "application/octet-stream" for the MIME type and "RGB" for the
        /// sensor. A null destImage is ignored.
        /// </summary>
        internal static void UpdateFromMultibandImage(this LocalImage destImage, Pribevel.Imaging.IMultibandImage srcImage)
        {
            if (destImage == null) return;

            destImage.Filename = srcImage?.Filename ?? "unspecified.blob";
            destImage.ThumbnailFilename = srcImage?.ThumbnailFilename ?? "unspecified.blob";
            destImage.MimeType = srcImage?.MimeType ?? "application/octet-stream";
            destImage.SensorType = srcImage?.SensorType ?? "RGB";
        }

        /// <summary>
        /// This passes the image's own ImageTypeId with its imagery, so imageModel and its Imagery
        /// must both be non-null.
        /// </summary>
        internal static ImageryTarget BuildImageryTarget(this LocalImageModel imageModel)
        {
            return BuildImageryTarget(imageModel.Imagery, imageModel.ImageTypeId);
        }

        /// <summary>
        /// When no imageTypeId is given, ImageTypeTargetId becomes Guid.Empty; the rest of the
        /// target is copied from the imagery's ids, name, depths and coordinates.
        /// </summary>
        public static ImageryTarget BuildImageryTarget(this LocalImageryModel imageryModel, Guid? imageTypeId = null)
        {
            return new ImageryTarget
            {
                WorkspaceTargetId = imageryModel.WorkspaceId,
                DatasetTargetId = imageryModel.DatasetId,
                ImageryTypeTargetId = imageryModel.ImageryTypeId,
                ImageTypeTargetId = imageTypeId ?? Guid.Empty,
                CollectionTargetId = imageryModel.CollectionId,
                ImageryName = imageryModel.ImageryName,
                StartDepth = imageryModel.StartDepth,
                EndDepth = imageryModel.EndDepth,
                X = imageryModel.X,
                Y = imageryModel.Y,
                Z = imageryModel.Z,
            };
        }

        /// <summary>
        /// This is the entity counterpart, so the string keys go through ToGuid while the other
        /// fields are copied as in the model overload.
        /// </summary>
        internal static ImageryTarget BuildImageryTarget(this LocalImagery imageryModel, Guid? imageTypeId = null)
        {
            return new ImageryTarget
            {
                WorkspaceTargetId = imageryModel.WorkspaceId.ToGuid(),
                DatasetTargetId = imageryModel.DatasetId.ToGuid(),
                ImageryTypeTargetId = imageryModel.ImageryTypeId.ToGuid(),
                ImageTypeTargetId = imageTypeId ?? Guid.Empty,
                CollectionTargetId = imageryModel.CollectionId.ToGuid(),
                ImageryName = imageryModel.ImageryName,
                StartDepth = imageryModel.StartDepth,
                EndDepth = imageryModel.EndDepth,
                X = imageryModel.X,
                Y = imageryModel.Y,
                Z = imageryModel.Z,
            };
        }

        /// <summary>
        /// There is no null check here, unlike most ToModel methods, so a null definition throws.
        /// </summary>
        internal static LocalAttributeDefinitionModel ToModel(this LocalAttributeDefinition src)
        {
            return new LocalAttributeDefinitionModel
            {
                Id = src.Id.ToGuid(),
                ImageryTypeId = src.ImageryTypeId.ToGuid(),
                Name = src.Name,
            };
        }

        internal static LocalAttributeTypeModel ToModel(this LocalAttributeType src)
        {
            // Enum.Parse is case-sensitive and throws for a null, empty or unknown DataType. A row
            // with an unexpected type name stops the mapping instead of falling back to a default.
            var dataType = (AttributeType.ValueType)Enum.Parse(typeof(AttributeType.ValueType), src.DataType);

            return new LocalAttributeTypeModel
            {
                Id = src.Id.ToGuid(),
                AttributeDefinitionId = src.AttributeDefinitionId.ToGuid(),
                Name = src.Name,
                DataType = dataType,
            };
        }

        /// <summary>
        /// Survey stations map one to one in both directions, with only the Id and WorkspaceId
        /// changing between Guid and key form.
        /// </summary>
        internal static LocalSurveyStationModel ToModel(this LocalSurveyStation src)
        {
            if (src == null) return null;

            return new LocalSurveyStationModel
            {
                Id = src.Id.ToGuid(),
                WorkspaceId = src.WorkspaceId.ToGuid(),
                Name = src.Name,
                Category = src.Category,
                X = src.X,
                Y = src.Y,
                Z = src.Z,
            };
        }

        internal static LocalSurveyStation ToEntity(this LocalSurveyStationModel src)
        {
            if (src == null) return null;

            return new LocalSurveyStation
            {
                Id = src.Id.ToKey(),
                WorkspaceId = src.WorkspaceId.ToKey(),
                Name = src.Name,
                Category = src.Category,
                X = src.X,
                Y = src.Y,
                Z = src.Z,
            };
        }

        /// <summary>
        /// This gives the same fields as BuildImageryTarget without an image type, except that
        /// ImageTypeTargetId is never assigned and keeps the ImageryTarget's own default.
        /// </summary>
        internal static ImageryTarget ToTarget(this LocalImageryModel src)
        {
            return new ImageryTarget
            {
                WorkspaceTargetId = src.WorkspaceId,
                DatasetTargetId = src.DatasetId,
                CollectionTargetId = src.CollectionId,
                ImageryTypeTargetId = src.ImageryTypeId,
                ImageryName = src.ImageryName,
                X = src.X,
                Y = src.Y,
                Z = src.Z,
                StartDepth = src.StartDepth,
                EndDepth = src.EndDepth
            };
        }

        /// <summary>
        /// Only the id, dataset id and name are carried into the target; the content and geometry
        /// types are not set here.
        /// </summary>
        internal static ImageryTypeTarget ToTarget(this LocalImageryTypeModel src)
        {
            return new ImageryTypeTarget
            {
                Id = src.Id,
                DataSetId = src.DatasetId,
                Name = src.Name
            };
        }

        /// <summary>
        /// Each IAttribute becomes one entry keyed by its name, with its attribute pairs copied
        /// into a new dictionary. A null sequence throws at the foreach, and the Add call sees
        /// every name, duplicates included.
        /// </summary>
        internal static LocalAttributes Map(this IEnumerable<IAttribute> src)
        {
            var result = new LocalAttributes();

            foreach (var attribute in src)
            {
                var item = new LocalAttributes.LocalAttributeValues
                {
                    Values = attribute.attributes.ToDictionary(x => x.Key, x => x.Value)
                };

                result.Definitions.Add(attribute.name, item);
            }

            return result;
        }

        /// <summary>
        /// Only point and trace have counterparts; every other value, none included, maps to none.
        /// </summary>
        public static Pribevel.Shared.IO.Classes.ImageryType.GeometryTypes Convert(
            this LocalImageryTypeModel.GeometryTypes src)
        {
            switch (src)
            {
                case LocalImageryTypeModel.GeometryTypes.point:
                    return Pribevel.Shared.IO.Classes.ImageryType.GeometryTypes.point;

                case LocalImageryTypeModel.GeometryTypes.trace:
                    return Pribevel.Shared.IO.Classes.ImageryType.GeometryTypes.trace;

                default:
                    return Pribevel.Shared.IO.Classes.ImageryType.GeometryTypes.none;
            }
        }

        /// <summary>
        /// This is the reverse of the method above with the same rule: point and trace map across,
        /// and everything else becomes none.
        /// </summary>
        public static LocalImageryTypeModel.GeometryTypes Convert(
            this Pribevel.Shared.IO.Classes.ImageryType.GeometryTypes src)
        {
            switch (src)
            {
                case Pribevel.Shared.IO.Classes.ImageryType.GeometryTypes.point:
                    return LocalImageryTypeModel.GeometryTypes.point;

                case Pribevel.Shared.IO.Classes.ImageryType.GeometryTypes.trace:
                    return LocalImageryTypeModel.GeometryTypes.trace;

                default:
                    return LocalImageryTypeModel.GeometryTypes.none;
            }
        }

        /// <summary>
        /// Video, coretray and downhole map by name, and every other value, image included, becomes
        /// image.
        /// </summary>
        public static LocalImageryTypeModel.ContentTypes Convert(
            this Pribevel.Shared.IO.Classes.ImageryType.ContentTypes src)
        {
            switch (src)
            {
                case Pribevel.Shared.IO.Classes.ImageryType.ContentTypes.video:
                    return LocalImageryTypeModel.ContentTypes.video;

                case Pribevel.Shared.IO.Classes.ImageryType.ContentTypes.coretray:
                    return LocalImageryTypeModel.ContentTypes.coretray;

                case Pribevel.Shared.IO.Classes.ImageryType.ContentTypes.downhole:
                    return LocalImageryTypeModel.ContentTypes.downhole;

                default:
                    return LocalImageryTypeModel.ContentTypes.image;
            }
        }

        /// <summary>
        /// A null LocalAttributes or Definitions gives an empty list. Example: Definitions {"Geo":
        /// {"rock": "granite"}, "Empty": {}} yields one AttributeDefinition named "Geo" with rock =
        /// granite, because "Empty" has no values.
        /// </summary>
        public static List<ImageryUpdateParameters.AttributeDefinition> ToAttributeDefinitions(
            this LocalAttributes src)
        {
            var list = new List<IAttribute>();

            if (src != null && src.Definitions != null)
            {
                foreach (var definition in src.Definitions)
                {
                    var instance = new Pribevel.Shared.IO.Classes.Attribute
                    {
                        name = definition.Key,
                    };

                    foreach (var attribute in definition.Value.Values)
                    {
                        instance.attributes.Add(attribute.Key, attribute.Value);
                    }

                    // A definition is kept only if it gained at least one value, so empty groups
                    // are never sent.
                    if (instance.attributes.Count > 0)
                    {
                        list.Add(instance);
                    }
                }
            }

            // This filter and the projection copy each kept attribute's pairs into the
            // name/attributeValues shape the update parameters use.
            var result = list
                .Where(x => x.attributes.Count > 0)
                .Select(x => new ImageryUpdateParameters.AttributeDefinition
                {
                    name = x.name,
                    attributeValues = x.attributes.ToDictionary(y => y.Key, y => y.Value),
                })
                .ToList();

            return result;
        }

        /// <summary>
        /// Builds a three-level tree: definition name, then feature name, then image type. Example:
        /// two features of type T1 ("Geology"/"Vein") on image type A and one of T2
        /// ("Geology"/"Fault") on B give one "Geology" definition. It holds "Vein" with image A
        /// (two features) and "Fault" with image B (one). A null or empty features gives an empty
        /// array.
        /// </summary>
        public static ImageryUpdateParameters.FeatureDefinition[] ToFeatureDefinitions(
            this IEnumerable<LocalFeatureModel> features,
            IEnumerable<LocalFeatureTypeModel> featureTypes,
            NamedLookup lookups)
        {
            if (features != null && features.Any())
            {
                return features
                    .Select(f =>
                    {
                        // Each feature looks up its type by a linear search over featureTypes,
                        // which must not be null here. A feature with no matching type gets empty
                        // definition and feature names, so all such features group together under
                        // "".
                        var featureType = featureTypes.FirstOrDefault(ft => ft.FeatureTypeId == f.FeatureTypeId);

                        // The tuple carries the two group keys next to the feature itself, which
                        // the nested GroupBy calls read as definition, feature and f.
                        return (
                            definition: featureType?.DefinitionName ?? string.Empty,
                            feature: featureType?.FeatureName ?? string.Empty, f);
                    })
                    .GroupBy(d => d.definition)
                    .Select(fd => new ImageryUpdateParameters.FeatureDefinition()
                    {
                        name = fd.Key,
                        featureTypes = fd
                            .GroupBy(ft => ft.feature)
                            .Select(ft => new ImageryUpdateParameters.FeatureType
                            {
                                name = ft.Key,
                                images = ft.GroupBy(i => i.f.ImageTypeId)
                                    .Select(fi => new ImageryUpdateParameters.Image
                                    {
                                        name = lookups.Get(fi.Key).Text,
                                        features = fi
                                            .Select(f => f.f)
                                            .Where(f => f.Points.Count > 0)
                                            .Select(f => new ImageryUpdateParameters.Feature
                                            {
                                                points = f.Points
                                                    .Select(p => new ImageryUpdateParameters.Point()
                                                    {
                                                        x = p.X,
                                                        y = p.Y,
                                                        pen = p.Pen
                                                    })
                                                    .ToArray()
                                            }).ToArray()
                                    }).ToArray()
                            })
                            .ToArray(),
                    })
                    .ToArray();
            }

            // Returns the shared empty array instead of null, so callers can enumerate the result
            // without a check.
            return Array.Empty<ImageryUpdateParameters.FeatureDefinition>();
        }

        #region JSon helpers

        /// <summary>
        /// These wrappers pass the value to JsonHelper.TrySerialize, the same call the ToEntity
        /// methods use to write attributes and labels.
        /// </summary>
        public static string ToJson(this LocalAttributeDefinition value)
        {
            return JsonHelper.TrySerialize(value);
        }

        public static string ToJson(this LocalAttributes value)
        {
            return JsonHelper.TrySerialize(value);
        }

        public static string ToJson(this LocalLabels value)
        {
            return JsonHelper.TrySerialize(value);
        }

        #endregion JSon helpers
    }
}
