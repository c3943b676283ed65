/*
 * A string-keyed dictionary of setting values. Its indexer returns the shared NotSupported value
 * for an unknown key instead of throwing, and its setter will not overwrite a NotSupported entry.
 */
using System.Collections.Generic;

namespace Pribevel.Cameras
{
    public class CameraSettings : Dictionary<string, CameraSettingValue>
    {
        public new CameraSettingValue this[string setting]
        {
            get => ContainsKey(setting) ? base[setting] : CameraSettingValue.NotSupported;
            protected set
            {
                if (ContainsKey(setting) && base[setting].Mode == CameraSettingValueMode.NotSupported)
                {
                    return;
                }

                base[setting] = value;
            }
        }

        /// <summary>
        /// Only keys present in both are updated; keys found only in other are ignored.
        /// </summary>
        public void ApplyFrom(CameraSettings other)
        {
            foreach (string key in other.Keys)
            {
                if (ContainsKey(key))
                {
                    this[key].ApplyFrom(other[key]);
                }
            }
        }

        /// <summary>
        /// Each value is rebuilt with the same identifier, value and mode, but the permitted-values
        /// sequence is shared by reference.
        /// </summary>
        public CameraSettings Clone()
        {
            CameraSettings newSettings = new CameraSettings();
            foreach(var kvp in this)
            {
                newSettings.Add(kvp.Key, new CameraSettingValue(kvp.Value.Identifier, kvp.Value.Value, kvp.Value.PermittedValues, kvp.Value.Mode));
            }

            return newSettings;
        }
    }
}
