using Pribevel.Shared.IO.Classes;
using Pribevel.Store.Mapping;
using Pribevel.Store.Models;
using Pribevel.Utils;
using System;
using System.Threading.Tasks;

namespace Pribevel.Store.DB.Models
{
    internal class ImageryQueryModel
    {
        public Guid? WorkspaceId { get; set; }

        public Guid? DatasetId { get; set; }

        public Guid? CollectionId { get; set; }

        public Guid? ImageryTypeId { get; set; }

        public string ImageryName { get; set; }

        public double? StartDepth { get; set; }

        public double? EndDepth { get; set; }

        public double? X { get; set; }

        public double? Y { get; set; }

        public double? Z { get; set; }

        public bool CheckImageryName { get; set; }

        public bool CheckStartDepth { get; set; }

        public bool CheckEndDepth { get; set; }

        public bool CheckX { get; set; }

        public bool CheckY { get; set; }

        public bool CheckZ { get; set; }

        /// <summary>
        /// Builds match criteria from the target's imagery type. Trace imagery compares depths,
        /// point imagery compares the name. Example: a trace with StartDepth 5 and no name checks
        /// StartDepth only. X, Y and Z are never checked.
        /// </summary>
        internal static async Task<ImageryQueryModel> Build(SQLiteStoreDatabase db, Guid userId, bool filterByActiveUser, ImageryTarget target)
        {
            bool checkDepths = false;
            bool checkCoords = false;

            var imageryTypeTarget = await db.GetImageryTypeByIdAsync(userId, filterByActiveUser, target.ImageryTypeTargetId);

            // An unknown imagery type leaves both flags false, so only the Id fields apply.
            // Types are stored with the local vocabulary (point, trace, none), read through ToModel.
            var geometryType = imageryTypeTarget.ToModel()?.GeometryType;
            if (geometryType == LocalImageryTypeModel.GeometryTypes.trace)
            {
                checkDepths = true;
            }
            if (geometryType == LocalImageryTypeModel.GeometryTypes.point)
            {
                checkCoords = true;
            }

            var result = new ImageryQueryModel()
            {
                WorkspaceId = target.WorkspaceTargetId,
                DatasetId = target.DatasetTargetId,
                CollectionId = target.CollectionTargetId,
                ImageryTypeId = target.ImageryTypeTargetId,

                ImageryName = target.ImageryName
                    , StartDepth = target.StartDepth
                    , EndDepth = target.EndDepth
                    , X = target.X
                    , Y = target.Y
                    , Z = target.Z,

                CheckImageryName = !string.IsNullOrWhiteSpace(target.ImageryName) &&
                    ((checkDepths == true && !target.StartDepth.HasValue && !target.EndDepth.HasValue) || checkCoords == true),
                CheckStartDepth = checkDepths == true && target.StartDepth.HasValue,
                CheckEndDepth = checkDepths == true && target.EndDepth.HasValue,
                CheckX = false,
                CheckY = false,
                CheckZ = false
            };

            return result;
        }
    }
}
