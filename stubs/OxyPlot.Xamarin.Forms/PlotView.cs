// Stand-in for OxyPlot.Xamarin.Forms.PlotView: a Xamarin.Forms view that shows an OxyPlot.Core
// PlotModel. There is no native plot control here, so setting the model updates it (axes ranges,
// series data) as the platform view does before it draws.
using global::Xamarin.Forms;

namespace OxyPlot.Xamarin.Forms
{
    public class PlotView : View
    {
        public static readonly BindableProperty ModelProperty = BindableProperty.Create(
            nameof(Model), typeof(PlotModel), typeof(PlotView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((IPlotModel)newValue)?.Update(true));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }
}
