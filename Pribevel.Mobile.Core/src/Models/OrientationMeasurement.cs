/*
 * Stores the four components of a quaternion and, once in the constructor, derives three Euler
 * angles in degrees from them. The components have private setters, and nothing else in the class
 * changes them, so the angles always match the components they were computed from.
 */
using System;

namespace Pribevel.Mobile.Core.Models
{

    public class OrientationMeasurement
    {
        public float X { get; private set; }
        public float Y { get; private set; }
        public float Z { get; private set; }
        public float W { get; private set; }

        public double EulerX { get; private set; }
        public double EulerY { get; private set; }
        public double EulerZ { get; private set; }

        public OrientationMeasurement(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;

            CalcEuler();
        }

        void CalcEuler()
        {
            var x = X;
            var y = Y;
            var z = Z;
            var w = W;
            double sqw = w * w;
            double sqy = y * y;
            double sqz = z * z;

            // The angles are computed in radians as floats and then converted to degrees: pitch
            // goes to EulerX, heading to EulerY, roll to EulerZ. For x=0, y=0, z=0, w=1, heading
            // is atan2(0, -1) = 180°, while pitch and roll are 0. If the components are not of
            // unit length, the Asin argument can leave [-1, 1], and pitch becomes NaN.
            var heading = (float)Math.Atan2(2f * x * w + 2f * y * z, 1 - 2 * (sqz + sqw));
            var pitch = (float)Math.Asin(2f * (x * z - w * y));
            var roll = (float)Math.Atan2(2 * x * y + 2 * z * w, 1 - 2 * (sqy + sqz));
            EulerX = pitch * 180 / Math.PI;
            EulerY = heading * 180 / Math.PI;
            EulerZ = roll * 180 / Math.PI;
        }
    }
}
