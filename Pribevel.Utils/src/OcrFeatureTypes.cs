/*
 * Defines five OCR feature types, each as a fixed Guid, a lowercase name and a drawing definition
 * for a rectangular cropping boundary. GetFeatureTypeName and GetFeatureTypeId translate between
 * Guid and name, and GetFeatureTypeDefinition maps a Guid to its definition. All three return null
 * for anything outside the five.
 */
using Pribevel.Telemetry;
using System;

namespace Pribevel.Utils
{
    public static class OcrFeatureTypes
    {
        /// <summary>
        /// Each Guid is paired with the name declared after it; a new type has to be added to all
        /// three lookup methods below to be recognised.
        /// </summary>
        public static readonly Guid OcrTruIdent = new Guid("94f3bd66-4dd7-45b8-8f73-d44fbe1bc939");
        public static readonly string OcrTruIdentName = "trueidentity";

        public static readonly Guid OcrCollection = new Guid("98ca5492-1f29-4578-96c6-10376e9152fe");
        public static readonly string OcrCollectionName = "collection";

        public static readonly Guid OcrStartDepth = new Guid("f16688ce-cba5-4533-a71f-a8b70c20e83b");
        public static readonly string OcrStartDepthName = "startdepth";

        public static readonly Guid OcrEndDepth = new Guid("4db6a936-402e-4bdc-a27d-3840f79fcdbb");
        public static readonly string OcrEndDepthName = "enddepth";

        public static readonly Guid OcrboxNumber = new Guid("2223b0ed-972c-4b81-8dcb-4084eefcb5a2");
        public static readonly string OcrboxNumberName = "box";

        #region definitions
        // define boundaries...
        private static readonly FeatureTypeHelper.TypeDefinition OcrTruIdentDefinition = new FeatureTypeHelper.TypeDefinition
        {
            IsCroppingBoundary = true,
            ShowPoints = true,
            LockWidth = false,
            LockHeight = false,
            Shape = FeatureTypeHelper.TypeDefinition.FeatureShape.Rectangle,
            StrokeBrushARGB = (0xff, 0xff, 0x00, 0xff),
            SelectedStrokeBrushARGB = (0xff, 0xff, 0xff, 0x00),
            HighlightStrokeBrushARGB = (0xff, 0xff, 0xff, 0x00),
            FillBrushARGB = (0x00, 0xff, 0xff, 0xff),
            SequenceNo = 4
        };


        /// <summary>
        /// Every definition in this region uses identical settings: a resizable rectangle that is a
        /// cropping boundary with points shown, the same stroke colours, a fill whose alpha byte is
        /// 0x00, and sequence number 4.
        /// </summary>
        private static readonly FeatureTypeHelper.TypeDefinition OcrCollectionDefinition = new FeatureTypeHelper.TypeDefinition
        {
            IsCroppingBoundary = true,
            ShowPoints = true,
            LockWidth = false,
            LockHeight = false,
            Shape = FeatureTypeHelper.TypeDefinition.FeatureShape.Rectangle,
            StrokeBrushARGB = (0xff, 0xff, 0x00, 0xff),
            SelectedStrokeBrushARGB = (0xff, 0xff, 0xff, 0x00),
            HighlightStrokeBrushARGB = (0xff, 0xff, 0xff, 0x00),
            FillBrushARGB = (0x00, 0xff, 0xff, 0xff),
            SequenceNo = 4
        };


        /// <summary>
        /// Configured exactly like the other definitions; GetFeatureTypeDefinition returns it for
        /// OcrStartDepth.
        /// </summary>
        private static readonly FeatureTypeHelper.TypeDefinition OcrStartDepthDefinition = new FeatureTypeHelper.TypeDefinition
        {
            IsCroppingBoundary = true,
            ShowPoints = true,
            LockWidth = false,
            LockHeight = false,
            Shape = FeatureTypeHelper.TypeDefinition.FeatureShape.Rectangle,
            StrokeBrushARGB = (0xff, 0xff, 0x00, 0xff),
            SelectedStrokeBrushARGB = (0xff, 0xff, 0xff, 0x00),
            HighlightStrokeBrushARGB = (0xff, 0xff, 0xff, 0x00),
            FillBrushARGB = (0x00, 0xff, 0xff, 0xff),
            SequenceNo = 4
        };

        /// <summary>
        /// Returned for OcrEndDepth, with the same settings as the other definitions.
        /// </summary>
        private static readonly FeatureTypeHelper.TypeDefinition OcrEndDepthDefinition = new FeatureTypeHelper.TypeDefinition
        {
            IsCroppingBoundary = true,
            ShowPoints = true,
            LockWidth = false,
            LockHeight = false,
            Shape = FeatureTypeHelper.TypeDefinition.FeatureShape.Rectangle,
            StrokeBrushARGB = (0xff, 0xff, 0x00, 0xff),
            SelectedStrokeBrushARGB = (0xff, 0xff, 0xff, 0x00),
            HighlightStrokeBrushARGB = (0xff, 0xff, 0xff, 0x00),
            FillBrushARGB = (0x00, 0xff, 0xff, 0xff),
            SequenceNo = 4
        };

        /// <summary>
        /// Returned for OcrboxNumber, although the field is named without the Ocr prefix.
        /// </summary>
        private static readonly FeatureTypeHelper.TypeDefinition BoxNumberDefinition = new FeatureTypeHelper.TypeDefinition
        {
            IsCroppingBoundary = true,
            ShowPoints = true,
            LockWidth = false,
            LockHeight = false,
            Shape = FeatureTypeHelper.TypeDefinition.FeatureShape.Rectangle,
            StrokeBrushARGB = (0xff, 0xff, 0x00, 0xff),
            SelectedStrokeBrushARGB = (0xff, 0xff, 0xff, 0x00),
            HighlightStrokeBrushARGB = (0xff, 0xff, 0xff, 0x00),
            FillBrushARGB = (0x00, 0xff, 0xff, 0xff),
            SequenceNo = 4
        };
        #endregion

        /// <summary>
        /// Compares against each Guid in turn; Guid.Empty and any unknown id give null.
        /// </summary>
        public static string GetFeatureTypeName(Guid featureTypeId)
        {
            if (featureTypeId == OcrTruIdent)
                return OcrTruIdentName;

            if (featureTypeId == OcrCollection)
                return OcrCollectionName;

            if (featureTypeId == OcrStartDepth)
                return OcrStartDepthName;

            if (featureTypeId == OcrEndDepth)
                return OcrEndDepthName;

            if (featureTypeId == OcrboxNumber)
                return OcrboxNumberName;

            return null;
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality, so "StartDepth" or " box" gives null, as
        /// does a null name.
        /// </summary>
        public static Guid? GetFeatureTypeId(string featureTypeName)
        {
            if (featureTypeName == OcrTruIdentName)
                return OcrTruIdent;

            if (featureTypeName == OcrCollectionName)
                return OcrCollection;

            if (featureTypeName == OcrStartDepthName)
                return OcrStartDepth;

            if (featureTypeName == OcrEndDepthName)
                return OcrEndDepth;

            if (featureTypeName == OcrboxNumberName)
                return OcrboxNumber;

            return null;
        }


        /// <summary>
        /// Returns the static definition held in this class for the id, and null for an unknown id.
        /// </summary>
        public static FeatureTypeHelper.TypeDefinition GetFeatureTypeDefinition(Guid featureTypeId)
        {
            if (featureTypeId == OcrTruIdent)
                return OcrTruIdentDefinition;

            if (featureTypeId == OcrCollection)
                return OcrCollectionDefinition;

            if (featureTypeId == OcrStartDepth)
                return OcrStartDepthDefinition;

            if (featureTypeId == OcrEndDepth)
                return OcrEndDepthDefinition;

            if (featureTypeId == OcrboxNumber)
                return BoxNumberDefinition;

            return null;
        }
    }
}
