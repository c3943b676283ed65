// Stand-in for Android.Hardware.Camera2 (Mono.Android): one back camera, id "0", whose still captures are
// the next image of the device's images folder (ActivityHost.ImagesFolder), delivered as JPEG to the
// ImageReader surfaces the request targets. Preview targets get nothing (there is no screen to show it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using Android.Views;

namespace Android.Hardware.Camera2
{
    public enum LensFacing
    {
        Front = 0,
        Back = 1,
        External = 2
    }

    public enum CameraTemplate
    {
        Preview = 1,
        StillCapture = 2,
        Record = 3
    }

    public enum CameraError
    {
        CameraDevice = 4,
        CameraService = 5
    }

    public enum ControlAFMode
    {
        Off = 0,
        Auto = 1,
        ContinuousPicture = 4
    }

    public enum ControlAEMode
    {
        Off = 0,
        On = 1,
        OnAutoFlash = 2
    }

    public enum ControlAFState
    {
        FocusedLocked = 4
    }

    public enum FlashMode
    {
        Off = 0,
        Single = 1,
        Torch = 2
    }

    public class CameraAccessException : Java.Lang.Throwable
    {
        public CameraAccessException(string message) : base(message)
        {
        }
    }

    public class CameraManager : Java.Lang.Object
    {
        internal static readonly CameraManager Instance = new CameraManager();

        public string[] GetCameraIdList() => new[] { "0" };

        public CameraCharacteristics GetCameraCharacteristics(string cameraId)
        {
            if (cameraId != "0")
                throw new ArgumentException("No camera with id " + cameraId);
            return CameraCharacteristics.BackCamera;
        }

        public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler handler)
        {
            GetCameraCharacteristics(cameraId);
            var device = new CameraDevice(cameraId);
            (handler ?? new Handler(Looper.MainLooper)).Post(() => callback.OnOpened(device));
        }
    }

    /// <summary>
    /// The device's back camera: a 1/2.55" sensor (5.6 x 4.2 mm) behind a 4.25 mm f/1.8 lens, focusing from
    /// 10 cm (10 diopters) with its hyperfocal distance at 0.2 diopters (5 m).
    /// </summary>
    public class CameraCharacteristics : Java.Lang.Object
    {
        static readonly Lazy<CameraCharacteristics> backCamera = new Lazy<CameraCharacteristics>(() => new CameraCharacteristics(new Dictionary<string, Java.Lang.Object>
        {
            [LensFacing.Name] = (int)Camera2.LensFacing.Back,
            [LensInfoAvailableApertures.Name] = new[] { 1.8f },
            [LensInfoAvailableFocalLengths.Name] = new[] { 4.25f },
            [LensInfoHyperfocalDistance.Name] = 0.2f,
            [LensInfoMinimumFocusDistance.Name] = 10f,
            [SensorInfoPhysicalSize.Name] = new Android.Util.SizeF(5.6f, 4.2f),
            [SensorOrientation.Name] = 90,
            [FlashInfoAvailable.Name] = true,
            [ScalerStreamConfigurationMap.Name] = new Params.StreamConfigurationMap(),
        }));

        internal static CameraCharacteristics BackCamera => backCamera.Value;

        readonly Dictionary<string, Java.Lang.Object> values;

        CameraCharacteristics(Dictionary<string, Java.Lang.Object> values)
        {
            this.values = values;
        }

        public static Key LensFacing { get; } = new Key("android.lens.facing");
        public static Key LensInfoAvailableApertures { get; } = new Key("android.lens.info.availableApertures");
        public static Key LensInfoAvailableFocalLengths { get; } = new Key("android.lens.info.availableFocalLengths");
        public static Key LensInfoHyperfocalDistance { get; } = new Key("android.lens.info.hyperfocalDistance");
        public static Key LensInfoMinimumFocusDistance { get; } = new Key("android.lens.info.minimumFocusDistance");
        public static Key SensorInfoPhysicalSize { get; } = new Key("android.sensor.info.physicalSize");
        public static Key SensorOrientation { get; } = new Key("android.sensor.orientation");
        public static Key FlashInfoAvailable { get; } = new Key("android.flash.info.available");
        public static Key ScalerStreamConfigurationMap { get; } = new Key("android.scaler.streamConfigurationMap");

        public Java.Lang.Object Get(Key key) => values.TryGetValue(key.Name, out var value) ? value : null;

        public sealed class Key : Java.Lang.Object
        {
            internal Key(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }
    }

    public class CameraDevice : Java.Lang.Object
    {
        internal CameraDevice(string id)
        {
            Id = id;
        }

        public string Id { get; }

        internal bool Closed { get; private set; }

        public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType) => new CaptureRequest.Builder(templateType);

        public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler)
        {
            var session = new CameraCaptureSession(this, outputs.ToList());
            (handler ?? new Handler(Looper.MainLooper)).Post(() => callback.OnConfigured(session));
        }

        public void Close() => Closed = true;

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnOpened(CameraDevice camera);

            public abstract void OnDisconnected(CameraDevice camera);

            public abstract void OnError(CameraDevice camera, CameraError error);
        }
    }

    public class CameraCaptureSession : Java.Lang.Object
    {
        readonly CameraDevice device;
        readonly List<Surface> outputs;
        int sequence;

        internal CameraCaptureSession(CameraDevice device, List<Surface> outputs)
        {
            this.device = device;
            this.outputs = outputs;
        }

        public CameraDevice Device => device;

        /// <summary>
        /// A still capture reads the device's next image and hands its JPEG to each image-reader target;
        /// with no image to serve the capture fails.
        /// </summary>
        public int Capture(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            var id = ++sequence;
            var post = handler ?? new Handler(Looper.MainLooper);
            if (device.Closed)
                throw new CameraAccessException("The camera is closed.");
            var targets = request.Targets.Where(t => t.Consumer != null && outputs.Contains(t)).ToList();
            if (request.Template != CameraTemplate.StillCapture && targets.Count == 0)
            {
                post.Post(() => listener?.OnCaptureCompleted(this, request, new TotalCaptureResult(request)));
                return id;
            }
            var image = Android.App.ActivityHost.NextImage();
            if (image == null)
            {
                post.Post(() => listener?.OnCaptureFailed(this, request, new CaptureFailure()));
                return id;
            }
            var jpeg = File.ReadAllBytes(image);
            foreach (var target in targets)
                target.Consumer(jpeg);
            post.Post(() => listener?.OnCaptureCompleted(this, request, new TotalCaptureResult(request)));
            return id;
        }

        /// <summary>
        /// A repeating request feeds the preview; frames are not produced here.
        /// </summary>
        public int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, Handler handler) => ++sequence;

        public void Close()
        {
        }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnConfigured(CameraCaptureSession session);

            public abstract void OnConfigureFailed(CameraCaptureSession session);
        }

        public abstract class CaptureCallback : Java.Lang.Object
        {
            public virtual void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
            {
            }

            public virtual void OnCaptureFailed(CameraCaptureSession session, CaptureRequest request, CaptureFailure failure)
            {
            }
        }
    }

    public class CaptureRequest : Java.Lang.Object
    {
        internal CaptureRequest(CameraTemplate template, List<Surface> targets, Dictionary<string, Java.Lang.Object> values)
        {
            Template = template;
            Targets = targets;
            Values = values;
        }

        internal CameraTemplate Template { get; }
        internal List<Surface> Targets { get; }
        internal Dictionary<string, Java.Lang.Object> Values { get; }

        public static Key ControlAfMode { get; } = new Key("android.control.afMode");
        public static Key ControlAeMode { get; } = new Key("android.control.aeMode");
        public static Key FlashMode { get; } = new Key("android.flash.mode");
        public static Key LensAperture { get; } = new Key("android.lens.aperture");
        public static Key LensFocusDistance { get; } = new Key("android.lens.focusDistance");

        public Java.Lang.Object Get(Key key) => Values.TryGetValue(key.Name, out var value) ? value : null;

        public sealed class Key : Java.Lang.Object
        {
            internal Key(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }

        public sealed class Builder : Java.Lang.Object
        {
            readonly CameraTemplate template;
            readonly List<Surface> targets = new List<Surface>();
            readonly Dictionary<string, Java.Lang.Object> values = new Dictionary<string, Java.Lang.Object>();

            internal Builder(CameraTemplate template)
            {
                this.template = template;
            }

            public void AddTarget(Surface outputTarget) => targets.Add(outputTarget);

            public void Set(Key key, Java.Lang.Object value) => values[key.Name] = value;

            public Java.Lang.Object Get(Key key) => values.TryGetValue(key.Name, out var value) ? value : null;

            public CaptureRequest Build() => new CaptureRequest(template, targets.ToList(), new Dictionary<string, Java.Lang.Object>(values));
        }
    }

    public class CaptureResult : Java.Lang.Object
    {
        readonly CaptureRequest request;

        internal CaptureResult(CaptureRequest request)
        {
            this.request = request;
        }

        public static Key ControlAfState { get; } = new Key("android.control.afState");

        public CaptureRequest Request => request;

        /// <summary>
        /// The fixed-focus lens is always focused: the autofocus state reads locked.
        /// </summary>
        public Java.Lang.Object Get(Key key) => key.Name == ControlAfState.Name ? (Java.Lang.Object)(int)ControlAFState.FocusedLocked : null;

        public sealed class Key : Java.Lang.Object
        {
            internal Key(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }
    }

    public class TotalCaptureResult : CaptureResult
    {
        internal TotalCaptureResult(CaptureRequest request) : base(request)
        {
        }
    }

    public class CaptureFailure : Java.Lang.Object
    {
        public int Reason => 0;
    }
}

namespace Android.Hardware.Camera2.Params
{
    public class StreamConfigurationMap : Java.Lang.Object
    {
        public Android.Util.Size[] GetOutputSizes(int format) => new[]
        {
            new Android.Util.Size(4000, 3000),
            new Android.Util.Size(1920, 1440),
            new Android.Util.Size(1280, 960),
            new Android.Util.Size(640, 480)
        };
    }
}
