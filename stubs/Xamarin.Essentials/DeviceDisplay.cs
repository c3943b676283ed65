// Stand-in for Xamarin.Essentials.DeviceDisplay: the screen is PRIBEVEL_DISPLAY="width,height" in
// pixels (default 1080,1920), portrait unless wider than high; it does not rotate.
using System;

namespace Xamarin.Essentials
{
    public enum DisplayOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }

    /// <summary>
    /// Holds only width and orientation, while the Xamarin.Essentials DisplayInfo also carries
    /// height, density and rotation.
    /// </summary>
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, DisplayOrientation orientation)
        {
            Width = width;
            Orientation = orientation;
        }

        public double Width { get; }

        public DisplayOrientation Orientation { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo) => DisplayInfo = displayInfo;

        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }

        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var values = DeviceSettings.Numbers("PRIBEVEL_DISPLAY", 1080, 1920);
                var orientation = values[0] > values[1] ? DisplayOrientation.Landscape : DisplayOrientation.Portrait;
                return new DisplayInfo(values[0], orientation);
            }
        }

        /// <summary>
        /// Never raised in this stub, unlike in Xamarin.Essentials.
        /// </summary>
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
    }
}
