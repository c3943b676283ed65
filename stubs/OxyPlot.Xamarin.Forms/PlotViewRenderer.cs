// Stand-in for OxyPlot.Xamarin.Forms.Platform.Android.PlotViewRenderer: the Android host calls Init
// before any page with a plot is built. With no native plot control there is nothing to register:
// PlotView updates its model itself.
namespace OxyPlot.Xamarin.Forms.Platform.Android
{
    public static class PlotViewRenderer
    {
        public static void Init()
        {
        }
    }
}
