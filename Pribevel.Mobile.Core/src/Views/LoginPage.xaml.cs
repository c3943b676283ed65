/*
 * Login page that runs the view model's support command once the image name is tapped enough times
 * in quick succession. The tap handler keeps a counter and the time of the last tap between calls.
 */
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Forms.Presenters.Attributes;

namespace Pribevel.Mobile.Core.Views
{
    [MvxContentPagePresentation(NoHistory = true, Title = "Login Page")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : BaseContentPage<LoginViewModel>
    {
        private int _clickCount = 0;
        /// <summary>
        /// Starting at MinValue makes the first tap always fall outside the window, so it begins a
        /// fresh count.
        /// </summary>
        private DateTime _lastpress = DateTime.MinValue;
        /// <summary>
        /// Each gap is measured from the previous tap, not from the first tap of the run.
        /// </summary>
        private readonly int _withinMs = 1500;
        private readonly int _neededClicks = 5;

        public LoginPage()
        {
            InitializeComponent();
        }

        public void OnImageNameTapped(object sender, EventArgs args)
        {
            try
            {
                // With five needed clicks, taps one to five raise the count to 5, and the sixth
                // tap within the window runs the command.
                if (DateTime.Now - _lastpress > TimeSpan.FromMilliseconds(_withinMs))
                {
                    this._lastpress = DateTime.Now;
                    _clickCount = 1;
                }
                else
                {
                    this._lastpress = DateTime.Now;

                    if (this._clickCount < this._neededClicks)
                    {
                        this._clickCount += 1;
                    }
                    else
                    {
                        // Resetting to zero means the next quick tap starts counting again from 1.
                        this._clickCount = 0;
                        this.ViewModel.SendSupportCommand.Execute();
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
