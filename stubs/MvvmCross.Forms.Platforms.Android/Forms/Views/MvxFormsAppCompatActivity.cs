// Stand-in for MvvmCross.Forms' Forms activities: MvxEventSourceFormsAppCompatActivity raises an event for
// each activity result; MvxFormsAppCompatActivity shows the process' setup's Forms application.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Base;
using MvvmCross.Forms.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Views.Base;

namespace MvvmCross.Forms.Platforms.Android.Views.Base
{
    public class MvxEventSourceFormsAppCompatActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public event EventHandler<MvxValueEventArgs<MvxActivityResultParameters>> ActivityResultCalled;

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            ActivityResultCalled?.Invoke(this, new MvxValueEventArgs<MvxActivityResultParameters>(new MvxActivityResultParameters(requestCode, resultCode, data)));
            base.OnActivityResult(requestCode, resultCode, data);
        }
    }
}

namespace MvvmCross.Forms.Platforms.Android.Views
{
    public class MvxFormsAppCompatActivity : Base.MvxEventSourceFormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Xamarin.Forms.Platform.Android.Forms.Init(this, bundle);
            // Unlike MvvmCross, whose Forms activity creates and initialises the setup itself when
            // needed, this stub throws unless the splash screen has already initialised it.
            var setup = MvxFormsAndroidSetup.Instance
                ?? throw new InvalidOperationException("The setup has not run: start the app from its splash screen.");
            LoadApplication(setup.FormsApplication);
        }
    }
}
