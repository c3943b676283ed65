/*
 * Describes how an image maps to physical scale: ruler length, aspect ratio, fields of view, an
 * offset, a list of reference points and an orientation held as a quaternion.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Numerics;
using System.Xml.Serialization;

namespace Pribevel.Store.Metadata
{
    public class ImageScaleMetadata
    {
        public class Reference
        {
            public double X { get; set; }
            public double Y { get; set; }

            /// <summary>
            /// WX and WY are left out of JSON, so after a round trip only X and Y survive and WX
            /// and WY come back as 0.
            /// </summary>
            [JsonIgnore]
            public double WX { get; set; }
            [JsonIgnore]
            public double WY { get; set; }
        }
        public double RulerLength { get; set; }
        public double AspectRatio { get; set; }
        public CustomQuaternion Orientation { get; set; }
        public double HorizontalFOV { get; set; }      
        public double VerticalFOV { get; set; }
        public double Offset { get; set; }
        public List<Reference> References { get; set; } = new List<Reference>();

        public class CustomQuaternion
        {
            /// <summary>
            /// Kept as a field, not a property, so the X, Y, Z and W setters change the stored
            /// struct in place. It is excluded from JSON, which carries those four float properties
            /// instead.
            /// </summary>
            [JsonIgnore]
            public Quaternion quaternion;

            public CustomQuaternion()
            {

            }

            public CustomQuaternion(float x, float y, float z, float w)
            {
                X = x;
                Y = y;
                Z = z;
                W = w;
            }
            public float X { get { return quaternion.X; } set { quaternion.X = value; } }
            public float Y { get { return quaternion.Y; } set { quaternion.Y = value; } }
            public float Z { get { return quaternion.Z; } set { quaternion.Z = value; } }
            public float W { get { return quaternion.W; } set { quaternion.W = value; } }
        }
    }
}
