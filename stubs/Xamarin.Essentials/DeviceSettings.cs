// Stand-in for Xamarin.Essentials: reads the settings that play the device (GPS fix, sensors,
// network, display) from environment variables that the start program is given.
using System;
using System.Globalization;
using System.Linq;

namespace Xamarin.Essentials
{
    static class DeviceSettings
    {
        public static string Get(string name) => Environment.GetEnvironmentVariable(name);

        /// <summary>
        /// Reads a comma separated list of numbers, or returns the default when the variable is not set.
        /// </summary>
        public static double[] Numbers(string name, params double[] defaultValues)
        {
            var value = Get(name);
            if (string.IsNullOrWhiteSpace(value))
                return defaultValues;
            return value.Split(',').Select(x => double.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
        }

        public static TEnum Enum<TEnum>(string name, TEnum defaultValue) where TEnum : struct
        {
            var value = Get(name);
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;
            return (TEnum)System.Enum.Parse(typeof(TEnum), value.Trim(), true);
        }
    }
}
