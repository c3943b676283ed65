using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail, NoHistory = true)]
    public partial class MainDetailPage: BaseContentPage<MainDetailViewModel>
    {
        /// <summary>
        /// Builds one row per image type; called once for each row the list creates.
        /// </summary>
        internal object LoadImageTypeTemplate()
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 20, 0, 0),
                Padding = new Thickness(0),
                RowSpacing = 0
            };

            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The command lives on the page's view model, not on the list item, so the binding
            // reaches back through listViewImageType's BindingContext; an item's own context is
            // the image type itself.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ChangeImageTypeCommand", source: listViewImageType));
            // Relative to the item's context, so each row passes its own Id.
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
        /// Page resources win over application resources; returns null if neither holds the key or
        /// the value isn't a Style.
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
