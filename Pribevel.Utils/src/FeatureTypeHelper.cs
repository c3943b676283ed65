namespace Pribevel.Utils
{
    /// <summary>
    /// How a drawn feature type is shown and edited.
    /// </summary>
    public static class FeatureTypeHelper
    {
        public class TypeDefinition
        {
            /// <summary>
            /// The same shapes as SupportedFeatureShapes.
            /// </summary>
            public enum FeatureShape
            {
                Line,
                PolyLine,
                Polygon,
                Quadrilateral,
                Rectangle
            }

            public bool IsCroppingBoundary { get; set; }

            public bool ShowPoints { get; set; }

            public bool LockWidth { get; set; }

            public bool LockHeight { get; set; }

            public FeatureShape Shape { get; set; }

            /// <summary>
            /// Colours as (alpha, red, green, blue).
            /// </summary>
            public (byte A, byte R, byte G, byte B) StrokeBrushARGB { get; set; }

            public (byte A, byte R, byte G, byte B) SelectedStrokeBrushARGB { get; set; }

            public (byte A, byte R, byte G, byte B) HighlightStrokeBrushARGB { get; set; }

            public (byte A, byte R, byte G, byte B) FillBrushARGB { get; set; }

            public int SequenceNo { get; set; }
        }
    }
}
