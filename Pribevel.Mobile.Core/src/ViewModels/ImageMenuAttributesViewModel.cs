using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// View model for the attributes side menu, which shows its header only.
    /// </summary>
    public class ImageMenuAttributesViewModel : MvxNavigationViewModel<ImageMenuAttributesViewModelConfig>
    {
        public ImageMenuAttributesViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService)
            : base(logProvider, navigationService)
        {
        }

        public override void Prepare(ImageMenuAttributesViewModelConfig parameter)
        {
        }
    }
}
