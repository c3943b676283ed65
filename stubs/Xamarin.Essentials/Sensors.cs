// Stand-in for Xamarin.Essentials' OrientationSensor, Accelerometer and Compass: once started, each
// raises ReadingChanged at the interval of the sensor speed with the reading its setting gives:
// PRIBEVEL_ORIENTATION="x,y,z,w" (default identity), PRIBEVEL_ACCELERATION="x,y,z" in g (default
// lying flat: 0,0,1), PRIBEVEL_COMPASS="degrees from magnetic north" (default 0).
using System;
using System.Numerics;
using System.Threading;

namespace Xamarin.Essentials
{
    public enum SensorSpeed
    {
        Default = 0,
        UI = 1,
        Game = 2,
        Fastest = 3
    }

    /// <summary>
    /// Nothing in this stub throws this; Xamarin.Essentials throws it from a sensor's Start on
    /// devices that lack that sensor.
    /// </summary>
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Raises the readings of one sensor on a timer while it is started.
    /// </summary>
    sealed class SensorTimer
    {
        readonly Action tick;
        Timer timer;

        public SensorTimer(Action tick) => this.tick = tick;

        public bool IsRunning => timer != null;

        /// <summary>
        /// Starting a sensor that is already running does not throw here. Xamarin.Essentials throws
        /// InvalidOperationException when Start is called on a sensor that is already monitoring.
        /// </summary>
        public void Start(SensorSpeed speed)
        {
            var interval = speed == SensorSpeed.Fastest ? 5 : speed == SensorSpeed.Game ? 20 : speed == SensorSpeed.UI ? 60 : 200;
            timer = new Timer(_ => tick(), null, 0, interval);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    public readonly struct OrientationSensorData
    {
        public OrientationSensorData(Quaternion orientation) => Orientation = orientation;

        public Quaternion Orientation { get; }
    }

    public class OrientationSensorChangedEventArgs : EventArgs
    {
        public OrientationSensorChangedEventArgs(OrientationSensorData reading) => Reading = reading;

        public OrientationSensorData Reading { get; }
    }

    public static class OrientationSensor
    {
        static readonly SensorTimer sensor = new SensorTimer(() =>
        {
            var q = DeviceSettings.Numbers("PRIBEVEL_ORIENTATION", 0, 0, 0, 1);
            var reading = new OrientationSensorData(new Quaternion((float)q[0], (float)q[1], (float)q[2], (float)q[3]));
            ReadingChanged?.Invoke(null, new OrientationSensorChangedEventArgs(reading));
        });

        public static event EventHandler<OrientationSensorChangedEventArgs> ReadingChanged;

        public static bool IsMonitoring => sensor.IsRunning;

        public static void Start(SensorSpeed sensorSpeed) => sensor.Start(sensorSpeed);

        public static void Stop() => sensor.Stop();
    }

    public readonly struct AccelerometerData
    {
        public AccelerometerData(Vector3 acceleration) => Acceleration = acceleration;

        public Vector3 Acceleration { get; }
    }

    public class AccelerometerChangedEventArgs : EventArgs
    {
        public AccelerometerChangedEventArgs(AccelerometerData reading) => Reading = reading;

        public AccelerometerData Reading { get; }
    }

    public static class Accelerometer
    {
        static readonly SensorTimer sensor = new SensorTimer(() =>
        {
            var a = DeviceSettings.Numbers("PRIBEVEL_ACCELERATION", 0, 0, 1);
            var reading = new AccelerometerData(new Vector3((float)a[0], (float)a[1], (float)a[2]));
            ReadingChanged?.Invoke(null, new AccelerometerChangedEventArgs(reading));
        });

        public static event EventHandler<AccelerometerChangedEventArgs> ReadingChanged;

        public static bool IsMonitoring => sensor.IsRunning;

        public static void Start(SensorSpeed sensorSpeed) => sensor.Start(sensorSpeed);

        public static void Stop() => sensor.Stop();
    }

    public readonly struct CompassData
    {
        public CompassData(double headingMagneticNorth) => HeadingMagneticNorth = headingMagneticNorth;

        public double HeadingMagneticNorth { get; }
    }

    public class CompassChangedEventArgs : EventArgs
    {
        public CompassChangedEventArgs(CompassData reading) => Reading = reading;

        public CompassData Reading { get; }
    }

    public static class Compass
    {
        static readonly SensorTimer sensor = new SensorTimer(() =>
        {
            var reading = new CompassData(DeviceSettings.Numbers("PRIBEVEL_COMPASS", 0)[0]);
            ReadingChanged?.Invoke(null, new CompassChangedEventArgs(reading));
        });

        public static event EventHandler<CompassChangedEventArgs> ReadingChanged;

        public static bool IsMonitoring => sensor.IsRunning;

        public static void Start(SensorSpeed sensorSpeed) => sensor.Start(sensorSpeed);

        public static void Stop() => sensor.Stop();
    }
}
