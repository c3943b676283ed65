/*
 * Page that turns a list selection into a survey-station choice: when an item is selected, its
 * station Id is handed to the view model's SelectSurveyStationCommand.
 */
using Pribevel.Mobile.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
    [MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentation(Title="Select Survey Station")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyStationsPage : Controls.BaseContentPage<SurveyStationsViewModel>
    {
        public SurveyStationsPage()
        {
            InitializeComponent();
        }

        void listView_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            // Items of any other type, or whose station or Id is null, are ignored, so the command
            // only ever receives a non-null Id.
            if (e.SelectedItem is ViewModels.SelectableSurveyStationViewModel surveyStation && surveyStation.SurveyStation?.Id != null)
            {
                ViewModel.SelectSurveyStationCommand.Execute((e.SelectedItem as ViewModels.SelectableSurveyStationViewModel)?.SurveyStation?.Id);
            }
        }
    }
}
