/*
 * Turns Camera2 device properties into named camera setting entries. The constructor first records
 * sensor size, focal length and view angles from camera "0", then adds AutoFocus, FStop,
 * LensFocusDistance and NativeAspect entries with a default value and a list of allowed values.
 * The FStop and LensFocusDistance lists are static, so they are read once per process from the
 * first camera id before the constructor uses them. All values are stored as strings made by
 * ToString, so their number format follows the current culture.
 */
using Android.Content;
using Android.Hardware.Camera2;
using Pribevel.Cameras;
using System.Linq;
using Android.Util;
using System;
using System.Collections.Generic;
using CameraManager = Android.Hardware.Camera2.CameraManager;

namespace Pribevel.Mobile.Droid.Cameras {
    internal class InternalCameraNoPromptSettings : CameraSettings {
        internal class InternalCameraNoPromptBooleanSetting {
            /// <summary>
            /// Each permitted value pairs the display string in val with its typed value in code;
            /// only the strings reach the setting entries.
            /// </summary>
            public List<PermittedValueBoolean> PermittedValues = new List<PermittedValueBoolean>();
        }
        internal class PermittedValueBoolean {
            public string val;
            public bool code;
        }
        /// <summary>
        /// The list order matters because the constructor takes the first entry as the default, so
        /// AutoFocus defaults to true.
        /// </summary>
        public static InternalCameraNoPromptBooleanSetting AutoFocus = new InternalCameraNoPromptBooleanSetting() {
            PermittedValues = new List<PermittedValueBoolean>() {
                new PermittedValueBoolean(){ val = true.ToString(), code = true },
                new PermittedValueBoolean(){ val = false.ToString(), code = false }
            }
        };

        internal class InternalCameraNoPromptFloatSetting {
            public List<PermittedValueFloat> PermittedValues = new List<PermittedValueFloat>();
        }
        internal class PermittedValueFloat {
            public string val;
            public float code;
        }
        public static InternalCameraNoPromptFloatSetting FStop = new InternalCameraNoPromptFloatSetting() {
            PermittedValues = LoadFStopValues()
        };
        public static InternalCameraNoPromptFloatSetting LensFocusDistance = new InternalCameraNoPromptFloatSetting() {
            PermittedValues = LoadLenseFocusDistanceValues()
        };

        public InternalCameraNoPromptSettings() : base() {
            AddHorizontalViewAngle();

            // FirstOrDefault yields null only when a list is empty, for example when no camera id
            // is found. In that case the literal fallback applies: "2.2" for FStop and "0" for
            // focus distance.
            var defaultAutoFocus = AutoFocus.PermittedValues.Select(x => x.val).FirstOrDefault() ?? true.ToString();
            var defaultFStop = FStop.PermittedValues.Select(x => x.val).FirstOrDefault() ?? "2.2";
            var defaultLensFocusDistance = LensFocusDistance.PermittedValues.Select(x => x.val).FirstOrDefault() ?? "0";


            // Each entry carries its name, its default, its allowed strings and Auto mode.
            this[$"AutoFocus"] = new CameraSettingValue("AutoFocus", defaultAutoFocus, AutoFocus.PermittedValues.Select(v => v.val).ToList(), CameraSettingValueMode.Auto);
            this[$"FStop"] = new CameraSettingValue("FStop", defaultFStop, FStop.PermittedValues.Select(v => v.val).ToList(), CameraSettingValueMode.Auto);
            this[$"LensFocusDistance"] = new CameraSettingValue("LensFocusDistance", defaultLensFocusDistance, LensFocusDistance.PermittedValues.Select(v => v.val).ToList(), CameraSettingValueMode.Auto);
            // NativeAspect is fixed at "4:3" and has no alternatives.
            this[$"NativeAspect"] = new CameraSettingValue("NativeAspect", "4:3", new List<string>() { }, CameraSettingValueMode.Auto);
        }


        private static List<PermittedValueFloat> LoadFStopValues() {
            var result = new List<PermittedValueFloat>();
            var manager = (CameraManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.CameraService);
            // Only the first id in the device's list is queried. If there is no camera id, the
            // method returns an empty list.
            var cameraId = manager?.GetCameraIdList().FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(cameraId)) {
                var characteristics = manager?.GetCameraCharacteristics(cameraId);
                var apertures = characteristics?.Get(CameraCharacteristics.LensInfoAvailableApertures);
                if (apertures != null) {
                    // The apertures come back as a Java array object, so its length and float
                    // elements are read through Java reflection.
                    int legth = Java.Lang.Reflect.Array.GetLength(apertures);
                    for (int i = 0; i < legth; i++) {
                        var aperture = Java.Lang.Reflect.Array.GetFloat(apertures, i);
                        result.Add(new PermittedValueFloat() {
                            val = aperture.ToString(),
                            code = aperture
                        });
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Lists focus distances in 0.5 steps between the minimum focus distance and the hyperfocal
        /// distance, in the units Camera2 reports. The list is empty if either value is missing.
        /// </summary>
        private static List<PermittedValueFloat> LoadLenseFocusDistanceValues() {
            var result = new List<PermittedValueFloat>();
            var manager = (CameraManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.CameraService);
            var cameraId = manager?.GetCameraIdList().FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(cameraId)) {
                var characteristics = manager?.GetCameraCharacteristics(cameraId);
                if (characteristics != null) {
                    var hyperfocalDistance = characteristics?.Get(CameraCharacteristics.LensInfoHyperfocalDistance);
                    var minimumFocusDistance = characteristics?.Get(CameraCharacteristics.LensInfoMinimumFocusDistance);
                    if (hyperfocalDistance != null && minimumFocusDistance != null) {
                        var hd = (float)hyperfocalDistance;
                        var mfd = (float)minimumFocusDistance;

                        // Min and Max are used because the code does not assume which of the two
                        // values is larger.
                        var min = Math.Min(mfd, hd);
                        var max = Math.Max(mfd, hd);

                        var step = .5f; // 0.5 metra

                        // Round in direction hd
                        var start = Convert.ToSingle((min < step) ? (Math.Floor((min / step)) * step) + step : Math.Floor((min / step)) * step);
                        // With min 0.3 and max 4.2, start is floor(0.6)*0.5+0.5 = 0.5 and end is
                        // floor(8.4)*0.5 = 4.0, which gives eight values. If both values are below
                        // 0.5, start is 0.5 and end is 0, so no values are added.
                        var end = Convert.ToSingle(Math.Floor((max / step)) * step);

                        // Because 0.5 is exact in binary floating point, repeated addition does
                        // not drift.
                        for (var value = start; value <= end; value += step) {
                            result.Add(new PermittedValueFloat() {
                                val = value.ToString(),
                                code = value
                            });
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method reads camera "0" directly rather than the first listed id, and it assumes
        /// that the sensor size and focal lengths are present.
        /// </summary>
        private void AddHorizontalViewAngle() {
            var manager = (CameraManager)Android.App.Application.Context.GetSystemService(Context.CameraService);
            var characteristic = manager.GetCameraCharacteristics("0");
            characteristic.Get(CameraCharacteristics.LensFacing);
            var focalLengths = (float[])characteristic.Get(CameraCharacteristics.LensInfoAvailableFocalLengths);
            var sizeF = (SizeF)characteristic.Get(CameraCharacteristics.SensorInfoPhysicalSize);
            float w = sizeF.Width;
            float h = sizeF.Height;
            this["SensorWidth"] = new CameraSettingValue("SensorWidth", w.ToString(), new List<string>() { }, CameraSettingValueMode.Auto);
            this["SensorHeight"] = new CameraSettingValue("SensorHeight", h.ToString(), new List<string>() { }, CameraSettingValueMode.Auto);
            // Only the first available focal length is used, both here and in the angle
            // calculation.
            this["FocalLength"] = new CameraSettingValue("FocalLength", focalLengths[0].ToString(), new List<string>() { }, CameraSettingValueMode.Auto);


            // The angle of view is 2·atan(size / (2·focal length)), converted from radians to
            // degrees. For example, width 4.8 and focal length 4.0 give 2·atan(0.6) ≈ 1.081 rad ≈
            // 61.9°.
            double dbHAOV = 2 * Math.Atan(w / (focalLengths[0] * 2));
            double dbVAOV = 2 * Math.Atan(h / (focalLengths[0] * 2));
            dbHAOV = dbHAOV * 180 / Math.PI;
            dbVAOV = dbVAOV * 180 / Math.PI;
            this["HAOV"] = new CameraSettingValue("HAOV", dbHAOV.ToString(), new List<string>() { }, CameraSettingValueMode.Auto);
            this["VAOV"] = new CameraSettingValue("VAOV", dbVAOV.ToString(), new List<string>() { }, CameraSettingValueMode.Auto);
        }

    }
}
