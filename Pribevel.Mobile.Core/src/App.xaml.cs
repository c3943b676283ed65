/*
 * Loads the application's XAML when it is built, and turns on the experimental RadioButton flag
 * each time the app starts.
 */
using Xamarin.Forms;

namespace Pribevel.Mobile.Core
{
    public partial class App : global::Xamarin.Forms.Application
    {
        public App()
        {
            InitializeComponent();
        }

        protected override void OnStart()
        {
            EnableExperimentalFeatures();
        }
        protected override void OnSleep()
        {
        }
        protected override void OnResume()
        {
        }

        private static void EnableExperimentalFeatures()
        {
            // Xamarin.Forms allows experimental controls such as RadioButton only after their flag
            // is set here.
            Device.SetFlags(new[] {
                "RadioButton_Experimental",
            });
        }
    }
}
