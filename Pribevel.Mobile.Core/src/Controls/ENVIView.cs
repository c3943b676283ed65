/*
 * Shows a multiband image as an OxyPlot chart that can be zoomed and panned. Setting the bindable
 * Multiband property clears the view and builds a plot model for the new image asynchronously. The
 * result is dropped if the property has changed meanwhile. Otherwise the axes get zoom, pan and
 * limit settings, and the plot fills the view. Any failure leaves the view blank.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Pribevel.Imaging;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Controls
{

    public class ENVIView : ContentView
    {
        public static readonly BindableProperty MultibandProperty = BindableProperty.Create(
            "Multiband", typeof(IMultibandImage), typeof(ENVIView), default(IMultibandImage),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var display = (ENVIView)bindable;
                display.OnMultibandChanged((IMultibandImage)oldValue, (IMultibandImage)newValue);
            });

        public ENVIView()
        {

        }

        public IMultibandImage Multiband
        {
            get { return (IMultibandImage)GetValue(MultibandProperty); }
            set { SetValue(MultibandProperty, value); }
        }

        private async void OnMultibandChanged(IMultibandImage currentDrawable, IMultibandImage newDrawable)
        {
            // Cleared first so the previous plot is gone while the new model builds; a null image
            // leaves the view empty.
            Content = null;
            try
            {
                await UpdateMultiband(newDrawable);
            }
            catch (Exception)
            {
                // Swallow for now
            }
        }


        async Task UpdateMultiband(IMultibandImage newDrawable)
        {
            if (newDrawable == null)
                return;

            PlotModel model = null;
            try
            {
                model = await ImageDisplay.MakePlotModel(newDrawable);
            }
            catch (Exception)
            {
                // Swallow for now
            }

            // Guards against out-of-order completions: if A is set, then B, and A's model finishes
            // last, Multiband is already B, so A's model is dropped.
            if (model == null || !ReferenceEquals(Multiband, newDrawable))
                return;

            // We don't want to see all the datapoints, allow some zoom
            model.Axes[0].IsZoomEnabled = true;
            model.Axes[0].IsPanEnabled = true;

            // The X limits come from the first series' points, so panning cannot go past the data;
            // an empty point list makes Min throw, which lands in the catch of OnMultibandChanged
            // and leaves the view blank.
            double minX = ((LineSeries)model.Series[0]).Points.Min(x => x.X);
            double maxX = ((LineSeries)model.Series[0]).Points.Max(x => x.X);
            model.Axes[0].AbsoluteMaximum = maxX;
            model.Axes[0].AbsoluteMinimum = minX;

            model.Axes[1].IsZoomEnabled = true;
            model.Axes[1].IsPanEnabled = true;
            // The vertical axis cannot be panned below zero.
            model.Axes[1].AbsoluteMinimum = 0;

            var plotView = new PlotView
            {
                Model = model,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                // Slight offset the plot from the multiband band number buttons
                Margin = new Thickness(0, 0, 0, 80)
            };

            Content = plotView;
        }
    }
}
