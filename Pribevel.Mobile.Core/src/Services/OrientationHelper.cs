using Acr.UserDialogs;
using Pribevel.Mobile.Core.Models;
using Pribevel.Telemetry;
using System;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Services
{
    /// <summary>
    /// Holds the state of one measurement in instance fields. A second call resets that state, so
    /// one instance serves one measurement at a time.
    /// </summary>
    public class OrientationHelper
    {
        /// <summary>
        /// Blocks the calling thread, polling every 20 ms until the callback runs, then returns an
        /// already completed task.
        /// </summary>
        public Task<OrientationMeasurement> GetAverageOrientationAsync(int readings)
        {
            handover = new CountdownEvent(1);
            OrientationMeasurement result = null;
            GetAverageOrientation(readings, x =>
            {
                result = x;
                handover.Signal();
            });
            while ( handover.CurrentCount == 1 )
            {
                Task.Delay(20).Wait();
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Gets the average orientation of the device as a Quaternion
        /// </summary>
        /// <param name="readings">The number of readings needed to validate the average orientation. This returns 
        /// digest of these readings arithmetic mean</param>
        public void GetAverageOrientation(int readings, Action<OrientationMeasurement> callback)
        {
            try
            {
                // Resets the running sum and count for a new measurement.
                numReadings = readings;
                cumulative = new Vector4(0);
                amount = 0;
                readingResult = callback;
                first = null;
                // If the sensor is already monitoring, no handler is added; the existing
                // subscription feeds the new state.
                if ( !OrientationSensor.IsMonitoring )
                {
                    OrientationSensor.ReadingChanged += OrientationSensor_ReadingChanged;
                    
                    OrientationSensor.Start(SensorSpeed.UI);
                }
            }
            catch ( FeatureNotSupportedException fnsEx )
            {
                // Falls back to the accelerometer. The callback gets null only if that also fails.
                OrientationSensor.ReadingChanged -= OrientationSensor_ReadingChanged;
                TelemetryLogger.Instance.LogException(fnsEx);
                if ( OrientationSensor.IsMonitoring )
                {
                    try
                    {
                        OrientationSensor.Stop();
                    }
                    catch { }
                }
                if ( !TryAccelerometer() )
                {
                    callback(null);
                }
            }
            catch ( Exception e )
            {
                OrientationSensor.ReadingChanged -= OrientationSensor_ReadingChanged;
                TelemetryLogger.Instance.LogException(e);
                // Other errors report null at once, with no fallback.
                callback(null);
                if ( OrientationSensor.IsMonitoring )
                {
                    try
                    {
                        OrientationSensor.Stop();
                    }
                    catch { }
                }
            }
        }

        CountdownEvent handover;
        Action<OrientationMeasurement> readingResult;
        int numReadings;
        Vector4 cumulative;
        Quaternion? first;
        int amount;



        /// <summary>
        /// Averages readings until numReadings is reached, delivers the result once, then stops the
        /// sensor and unsubscribes.
        /// </summary>
        void OrientationSensor_ReadingChanged(object sender, OrientationSensorChangedEventArgs e)
        {
            var quart = e.Reading.Orientation;
            var eulr = new OrientationMeasurement(quart.X, quart.Y, quart.Z, quart.W);

            //// If we have a result handler start averaging until we've read the number of values requested.
            if ( readingResult != null )
            {
                if ( !first.HasValue)
                {
                    // The first reading is the reference that decides which readings get their
                    // sign flipped.
                    first = quart;
                }
                ++amount;
                var res = AverageQuaternion(ref cumulative, quart, first.Value, amount);
                // numReadings must be at least 1, or the count never matches and no result is
                // delivered.
                if (amount != numReadings)
                {
                    return;
                }
                // The callback is copied and the field cleared, so readings that arrive before
                // unsubscribing cannot deliver again. The callback runs on the thread pool, not
                // the sensor thread.
                Action<OrientationMeasurement> taskrun = readingResult;
                Task.Run(() => taskrun(new OrientationMeasurement(res.X, res.Y, res.Z, res.W)));
                readingResult = null;
            }

            // Also reached for a reading with no pending callback, which just stops the sensor.
            try
            {
                if ( OrientationSensor.IsMonitoring )
                {
                    OrientationSensor.Stop();
                }
                OrientationSensor.ReadingChanged -= OrientationSensor_ReadingChanged;
            }
            catch ( Exception ) { }
        }

        // Get an average (mean) from more then two quaternions (with two, slerp would be better).
        // Note: this only works if all the quaternions are relatively close together.
        //Example: 
        //-Valid var Q0+Q1+Q2+Q3+Q4+Q5 for example Q0={x:0,y:0,z:0.1,w:1} Q1={x:0,y:0,z:0.2,w:0.7}  Q2={x:0,y:0,z:0.3,w:-0.5}...
        //-Invalid var for example Q0={x:0,y:1,z:0,w:0} Q1={x:1,y:0,z:0,w:0} Q2={x:0,y:0,z:1,w:0} because this exapmple does not work on 2D rotations quaternions
        // Qavg = normalize(Q[0] + Q[1] + Q[2] + Q[3] ...)
        // !!! This will only work on very similar rotations (slerp might be better?)
        public static Quaternion AverageQuaternion(ref Vector4 cumulative, Quaternion newRotation, Quaternion firstRotation, int addAmount)
        {
            float w = 0.0f;
            float x = 0.0f;
            float y = 0.0f;
            float z = 0.0f;

            // Before we add the new rotation to the average (mean), we have to check whether the quaternion has to be inverted. Because
            // q and -q are the same rotation, but cannot be averaged, we have to make sure they are all the same.
            if ( !AreQuaternionsClose(newRotation, firstRotation) )
            {
                newRotation = InverseSignQuaternion(newRotation);
            }

            // Average the values
            float addDet = 1f / addAmount;
            cumulative.W += newRotation.W;
            w = cumulative.W * addDet;
            cumulative.X += newRotation.X;
            x = cumulative.X * addDet;
            cumulative.Y += newRotation.Y;
            y = cumulative.Y * addDet;
            cumulative.Z += newRotation.Z;
            z = cumulative.Z * addDet;

            //// note: if speed is an issue, you can skip the normalization step
            return NormalizeQuaternion(x, y, z, w);
        }

        public static Quaternion NormalizeQuaternion(float x, float y, float z, float w)
        {
            // A zero-length input gives an infinite factor and NaN components. Example: (0,0,0,2)
            // becomes (0,0,0,1).
            float lengthD = 1.0f / (float)System.Math.Sqrt(w * w + x * x + y * y + z * z);
            w *= lengthD;
            x *= lengthD;
            y *= lengthD;
            z *= lengthD;

            return new Quaternion(x, y, z, w);
        }

        // Changes the sign of the quaternion components. This is not the same as the inverse.
        public static Quaternion InverseSignQuaternion(Quaternion q)
        {
            return new Quaternion(-q.X, -q.Y, -q.Z, -q.W);
        }

        // Returns true is the two rotations are not too far apart. This is needed because the
        // Averaging method does not work for rotations more then 90 degrees apart.
        // This means that averaging rotations that came from repeated of values
        // (like gyro and accelerometer values) can generate incorrect results
        // if care is not taken to ensure the current rotation does not drift
        // too far from the starting rotation (or the inverse).
        public static bool AreQuaternionsClose(Quaternion q1, Quaternion q2)
        {
            float dot = Quaternion.Dot(q1, q2);
            // A dot product of exactly zero still counts as close.
            if ( dot < 0f )
            {
                return false;
            }

            return true;
        }



        /// <summary>
        /// Reuses the callback, target count and running sum set by GetAverageOrientation, and
        /// resets only the count and the first reading. Returns false on any failure.
        /// </summary>
        bool TryAccelerometer()
        {
            try
            {
                amount = 0;
                first = null;
                if ( !OrientationSensor.IsMonitoring )
                {
                    Accelerometer.ReadingChanged += Accelerometer_ReadingChanged;

                    Accelerometer.Start(SensorSpeed.UI);
                }
            }
            catch ( FeatureNotSupportedException fnsEx )
            {
                TelemetryLogger.Instance.LogException(fnsEx);
                if ( Accelerometer.IsMonitoring )
                {
                    try
                    {
                        Accelerometer.Stop();
                    }
                    catch { }
                }
                return false;
            }
            catch  ( Exception e )
            {
                TelemetryLogger.Instance.LogException(e);
                if ( Accelerometer.IsMonitoring )
                {
                    try
                    {
                        Accelerometer.Stop();
                    }
                    catch { }
                }
                return false;
            }
            return true;
        }

        private void Accelerometer_ReadingChanged(object sender, AccelerometerChangedEventArgs e)
        {
            var acceleration = e.Reading.Acceleration;

            //compute angles (realtive to plane)
            //https://www.digikey.com/en/articles/using-tilt-measurement-to-determine-smartphone-orientation
            double roll = (double)System.Math.Atan(-acceleration.X / System.Math.Sqrt(System.Math.Pow(acceleration.Y, 2) + System.Math.Pow(acceleration.Z, 2)));
            double pitch = (double)System.Math.Atan(acceleration.Y / System.Math.Sqrt(System.Math.Pow(-acceleration.X, 2) + System.Math.Pow(acceleration.Z, 2)));
            // Yaw is passed as 0, so rotation about the vertical axis is not captured.
            Quaternion q = ToQ(0, roll, pitch);//Y, P, R
            var eulr = new OrientationMeasurement(q.X, q.Y, q.Z, q.W);

            //// If we have a result handler start averaging until we've read the number of values requested.
            if ( readingResult != null )
            {
                if ( !first.HasValue)
                {
                    first = q;
                }
                ++amount;
                var res = AverageQuaternion(ref cumulative, q, first.Value, amount);
                if ( amount != numReadings )
                {
                    return;
                }
                Action<OrientationMeasurement> taskrun = readingResult;
                Task.Run(() => taskrun(new OrientationMeasurement(res.X, res.Y, res.Z, res.W)));
                readingResult = null;
            }

            try
            {
                if ( Accelerometer.IsMonitoring )
                {
                    Accelerometer.Stop();
                }
                Accelerometer.ReadingChanged -= Accelerometer_ReadingChanged;
            }
            catch ( Exception ) { }
        }

        /// <summary>
        /// Angles are in radians. All zeros give Quaternion(0,0,0,1), the identity.
        /// </summary>
        public static Quaternion ToQ(double yaw, double pitch, double roll)
        {
            double w = System.Math.Sin(roll / 2) * System.Math.Cos(pitch / 2) * System.Math.Cos(yaw / 2) - System.Math.Cos(roll / 2) * System.Math.Sin(pitch / 2) * System.Math.Sin(yaw / 2);
            double x = System.Math.Cos(roll / 2) * System.Math.Sin(pitch / 2) * System.Math.Cos(yaw / 2) + System.Math.Sin(roll / 2) * System.Math.Cos(pitch / 2) * System.Math.Sin(yaw / 2);
            double y = System.Math.Cos(roll / 2) * System.Math.Cos(pitch / 2) * System.Math.Sin(yaw / 2) - System.Math.Sin(roll / 2) * System.Math.Sin(pitch / 2) * System.Math.Cos(yaw / 2);
            double z = System.Math.Cos(roll / 2) * System.Math.Cos(pitch / 2) * System.Math.Cos(yaw / 2) + System.Math.Sin(roll / 2) * System.Math.Sin(pitch / 2) * System.Math.Sin(yaw / 2);
            return new Quaternion((float)w, (float)x, (float)y, (float)z);
        }
    }
}
