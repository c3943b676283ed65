/*
 * Holds one camera setting: an identifier, a string value, optional permitted values and a mode.
 * The mode gates writes: while it is NotSupported, the Value setter and Enable ignore input, and
 * any accepted write switches the mode to Specified. Booleans are stored as the strings that
 * bool.ToString produces.
 */
using System;
using System.Collections.Generic;

namespace Pribevel.Cameras
{
    public class CameraSettingValue
    {
        private string val;
        private IEnumerable<string> permittedValues;

        /// <summary>
        /// A single shared instance that CameraSettings returns for unknown keys; writes through
        /// Value are ignored while its mode stays NotSupported.
        /// </summary>
        public static CameraSettingValue NotSupported { get; private set; } = new CameraSettingValue() { Mode = CameraSettingValueMode.NotSupported };

        public static string[] BooleanValues { get; private set; } = new string[2] { true.ToString(), false.ToString() };
        public CameraSettingValueMode Mode { get; set; } = CameraSettingValueMode.NotSupported;

        public CameraSettingValue()
        {
        }

        public CameraSettingValue(string identifier, string value, IEnumerable<string> permittedValues = null, CameraSettingValueMode mode = CameraSettingValueMode.Specified)
        {
            Identifier = identifier;
            val = value;
            Mode = mode;
            this.permittedValues = permittedValues;
        }

        public CameraSettingValue(string identifier, bool value, IEnumerable<string> permittedValues = null, CameraSettingValueMode mode = CameraSettingValueMode.Specified)
        {
            Identifier = identifier;
            // Enable runs before Mode takes the mode argument, so the Specified mode it sets is then
            // replaced by the mode argument.
            Mode = CameraSettingValueMode.Specified;
            // Without Specified set first, the default NotSupported mode would make Enable discard
            // the value.
            Enable(value);
            Mode = mode;
            this.permittedValues = permittedValues;
        }

        public CameraSettingValue(string identifier, List<string> permittedValues, CameraSettingValueMode mode = CameraSettingValueMode.NotSet)
        {
            Identifier = identifier;
            Mode = mode;
            this.permittedValues = permittedValues;
        }

        public string Identifier { get; set; }

        public string Value
        {
            get => val;
            set
            {
                // A value equal to the stored one changes nothing, so the mode is left as it is.
                // For example, a NotSet setting first given "100" becomes Specified with the value
                // "100".
                if((val != null && val.Equals(value)) || Mode == CameraSettingValueMode.NotSupported)
                {
                    return;
                }

                Mode = CameraSettingValueMode.Specified;
                val = value;
            }
        }

        public IEnumerable<string> PermittedValues
        {
            get => permittedValues;
            set => permittedValues = value;
        }

        /// <summary>
        /// Only a Specified value spelled exactly as true.ToString(), that is "True", counts as
        /// true.
        /// </summary>
        public bool IsTrue => Mode == CameraSettingValueMode.Specified && Value == true.ToString();

        public void Enable(bool state)
        {
            if (Mode == CameraSettingValueMode.NotSupported)
            {
                return;
            }

            Value = state.ToString();
        }

        /// <summary>
        /// Copies only the value, through the Value setter, so this instance's mode rules apply and
        /// its identifier and permitted values stay as they are.
        /// </summary>
        internal void ApplyFrom(CameraSettingValue cameraSettingValue)
        {
            Value = cameraSettingValue.Value;
        }
    }
}
