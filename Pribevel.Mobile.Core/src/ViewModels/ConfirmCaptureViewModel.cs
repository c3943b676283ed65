/*
 * Shows a captured image and returns true or false to the screen that opened it, depending on
 * whether the user accepts or rejects the capture. Prepare must supply the parameter before
 * IsFieldMode or ImageData is read.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class ConfirmCaptureViewModelParameter
    {
        public bool IsFieldMode { get; set; }
        public byte[] ImageData { get; set; }
    }

    public class ConfirmCaptureViewModel : MvxViewModel<ConfirmCaptureViewModelParameter, bool>
    {
        private ConfirmCaptureViewModelParameter _parameter;
        private readonly IMvxNavigationService _navigationService;

        public bool IsFieldMode => _parameter.IsFieldMode;

        /// <summary>
        /// Each read builds a new ImageSource. Its factory wraps the same byte array in a fresh
        /// MemoryStream on every call, so the image can be loaded more than once.
        /// </summary>
        public Xamarin.Forms.ImageSource ImageData => Xamarin.Forms.ImageSource.FromStream(() => new MemoryStream(_parameter.ImageData));

        /// <summary>
        /// These are expression-bodied, so each read of either property returns a new command
        /// instance.
        /// </summary>
        public IMvxAsyncCommand AcceptCommand => new MvxAsyncCommand(AcceptCapture);
        public IMvxAsyncCommand RejectCommand => new MvxAsyncCommand(RejectCapture);

        public ConfirmCaptureViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(ConfirmCaptureViewModelParameter parameter)
        {
            _parameter = parameter;
        }

        public async Task AcceptCapture()
        {
            await _navigationService.Close(this, true);
        }

        public async Task RejectCapture()
        {
            await _navigationService.Close(this, false);
        }
    }
}
