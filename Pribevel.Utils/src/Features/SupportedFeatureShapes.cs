namespace Pribevel.Utils.Features
{
    /// <summary>
    /// These are the only supported geometries for features.
    /// </summary>
    public static class SupportedFeatureShapes
    {
        public static readonly string Line = "line";
        public static readonly string PolyLine = "polyline";
        public static readonly string Polygon = "polygon";
        public static readonly string Quadrilateral = "quadrilateral";
        public static readonly string Rectangle = "rectangle";
    }
}
