using System;
using Pribevel.Store.Models;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// One row in the survey station list; Selected starts from the given test.
    /// </summary>
    public class SelectableSurveyStationViewModel : MvxNotifyPropertyChanged
    {
        public LocalSurveyStationModel SurveyStation { get; }

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        public SelectableSurveyStationViewModel(LocalSurveyStationModel surveyStation, Func<bool> isSelected)
        {
            SurveyStation = surveyStation;
            _selected = isSelected();
        }
    }
}
