/*
 * Snapshot of a sensor event: its name, a local-time timestamp, the camera name, a status, and
 * copied sensor name/type pairs, so it keeps no reference to camera or sensor objects. The three
 * constructors differ in the input they take and in how they handle null.
 */
using System;
using System.Collections.Generic;

namespace Pribevel.Cameras
{
    public class CameraSensorEvent
    {
        public CameraSensorEventName EventName { get; }
        public DateTime TimeStamp { get; }
        public string CameraName { get; }
        public List<CameraSensorEventSensor> Sensors { get; }
        public CameraSensorStatus Status { get; }


        /// <summary>
        /// Both camera and sensor are dereferenced, so neither may be null; the event always gets
        /// exactly one sensor entry.
        /// </summary>
        public CameraSensorEvent(CameraSensorEventName eventName, ICamera camera, ICameraSensor sensor, CameraSensorStatus status)
        {
            EventName = eventName;
            TimeStamp = DateTime.Now;
            CameraName = camera.Name;
            Sensors = new List<CameraSensorEventSensor>();
            Sensors.Add(new CameraSensorEventSensor { Name = sensor.Name, SensorType = sensor.SensorType });
            Status = status;
        }

        /// <summary>
        /// A null camera gives a null CameraName, and null sensors give an empty list.
        /// </summary>
        public CameraSensorEvent(CameraSensorEventName eventName, ICamera camera, IEnumerable<ICameraSensor> sensors, CameraSensorStatus status)
        {
            EventName = eventName;
            TimeStamp = DateTime.Now;
            CameraName = camera?.Name;
            Sensors = new List<CameraSensorEventSensor>();
            if (sensors != null)
            {
                foreach (ICameraSensor sensor in sensors)
                {
                    Sensors.Add(new CameraSensorEventSensor { Name = sensor.Name, SensorType = sensor.SensorType });
                }
            }

            Status = status;
        }

        /// <summary>
        /// Always adds one sensor entry, even when the name and type strings are null.
        /// </summary>
        public CameraSensorEvent(CameraSensorEventName eventName, string cameraname, string sensorname, string sensorType, CameraSensorStatus status)
        {
            EventName = eventName;
            TimeStamp = DateTime.Now;
            CameraName = cameraname;
            Sensors = new List<CameraSensorEventSensor>();
            Sensors.Add(new CameraSensorEventSensor { Name = sensorname, SensorType = sensorType });
            Status = status;
        }

        public class CameraSensorEventSensor
        {
            public string Name { get; set; }
            public string SensorType { get; set; }
        }
    }
}
