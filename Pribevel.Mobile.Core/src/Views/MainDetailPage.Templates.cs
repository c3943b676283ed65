/*
 * Builds, in code, the item templates for two lists on the main detail page: a centered name row
 * for image types, and a richer row for images with a thumbnail, text details and action buttons.
 * Both templates bind to each list item as their binding context and look up named styles through
 * FindStyle, which checks page resources before application resources.
 */
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
    public partial class MainDetailPage: BaseContentPage<MainDetailViewModel>
    {
        /// <summary>
        /// Builds one image-type row: a single label showing the item's Name, where tapping
        /// anywhere on the grid selects that type.
        /// </summary>
        internal object CreateImageTypeTemplate()
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 20, 0, 0),
                Padding = new Thickness(0),
                RowSpacing = 0
            };

            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The row's own binding context is the list item, so the command is taken from the
            // list view's binding context (the page's view model), while the parameter is bound to
            // the item's Id.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ChangeImageTypeCommand", source: listViewImageType));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Id"));
            grid.GestureRecognizers.Add(tapGesture);

            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding("Name"));
            label.Style = FindStyle("listItemLabelLightCenter");
            label.HeightRequest = 50;
            grid.Children.Add(label);

            return grid;
        }

        /// <summary>
        /// Builds one row of the image list: the thumbnail, names, depths and upload status, with
        /// buttons for the item's Edit, Delete and Retake actions; tapping the row views the image.
        /// </summary>
        internal object CreateImageItemTemplate()
        {
            var grid = new Grid
            {
                Padding = new Thickness(5),
                ColumnSpacing = 5,
                Style = FindStyle("collectionItemGrid")
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // When the item's Selected becomes true, the grid switches to the selected style; once
            // it is false again, the trigger no longer applies and the grid returns to its base
            // item style.
            var selectedTrigger = new DataTrigger(typeof(Grid)) { Binding = new Binding("Selected"), Value = true };
            selectedTrigger.Setters.Add(new Setter { Property = StyleProperty, Value = FindStyle("collectionGridSelected") });
            grid.Triggers.Add(selectedTrigger);

            var tapView = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapView.SetBinding(TapGestureRecognizer.CommandProperty, "ViewCommand");
            grid.GestureRecognizers.Add(tapView);

            // With no column set, the thumbnail sits in column 0, the fixed 80-unit column, so it
            // fills an 80 by 80 cell, cropped by AspectFill.
            var thumbnail = new SfImage { HeightRequest = 80, Aspect = Aspect.AspectFill };
            thumbnail.SetBinding(Image.SourceProperty, "ImageData");
            grid.Children.Add(thumbnail);

            var details = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(details, 1);
            // One label is added per binding, stacked in this order; the depth bindings format as,
            // for example, "Start 12".
            foreach (var binding in new[]
            {
                new Binding("ImageryName"),
                new Binding("ImageTypeName"),
                new Binding("StartDepth", stringFormat: "Start {0}"),
                new Binding("EndDepth", stringFormat: "End {0}"),
                new Binding("Status"),
            })
            {
                var label = new Label { Style = FindStyle("listItemLabel") };
                label.SetBinding(Label.TextProperty, binding);
                details.Children.Add(label);
            }
            grid.Children.Add(details);

            var actions = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(actions, 2);
            foreach (var action in new[] { ("Edit", "EditCommand"), ("Delete", "DeleteCommand"), ("Retake", "RetakeCommand") })
            {
                var button = new Button { Text = action.Item1 };
                // Each button binds to a command on the list item, not on the page's view model.
                button.SetBinding(Button.CommandProperty, action.Item2);
                actions.Children.Add(button);
            }
            grid.Children.Add(actions);

            return grid;
        }

        /// <summary>
        /// Returns null if the key is missing at both levels or the found value is not a Style,
        /// leaving the control on its default style.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var pageValue))
                return pageValue as Style;

            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out var appValue))
                return appValue as Style;

            return null;
        }
    }
}
