/*
 * Hosts the Forms pages and connects Android to the event service: OnCreate resolves the service
 * and subscribes to orientation requests, key presses publish volume messages, and OnDestroy
 * unsubscribes. When no event service is registered the field stays null and every publish or
 * unsubscribe is skipped.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Utils;
using MvvmCross;
using MvvmCross.Forms.Platforms.Android.Views;
using Plugin.CurrentActivity;

namespace Pribevel.Mobile.Droid
{
    /// <summary>
    /// The Forms activity SplashScreen starts: it shows the app's pages, turns the volume keys into
    /// VolumeUpMessage/VolumeDownMessage (the camera screens shoot on them) and turns the screen as a
    /// RequestOrientationMessage asks.
    /// </summary>
    [Activity(Label = "Pribevel Mobile", Icon = "@drawable/icon", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : MvxFormsAppCompatActivity
    {
        IEventService _eventService;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            CrossCurrentActivity.Current.Init(this, bundle);

            if (Mvx.IoCProvider.TryResolve(out _eventService))
            {
                _eventService.Subscribe<RequestOrientationMessage>(this, OnRequestOrientation);
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            switch (keyCode)
            {
                case Keycode.VolumeUp:
                    _eventService?.Publish(new VolumeUpMessage(this));
                    // Returning true consumes the key, so the system volume does not change, even
                    // when no event service is there to publish to.
                    return true;
                case Keycode.VolumeDown:
                    _eventService?.Publish(new VolumeDownMessage(this));
                    return true;
                default:
                    return base.OnKeyDown(keyCode, e);
            }
        }

        void OnRequestOrientation(RequestOrientationMessage message)
        {
            // Any option other than Portrait or Landscape leaves Unspecified, handing the choice
            // back to the system.
            var orientation = ScreenOrientation.Unspecified;
            switch (message.Orientation)
            {
                case RequestOrientationMessage.OrientationOption.Portrait:
                    orientation = ScreenOrientation.Portrait;
                    break;
                case RequestOrientationMessage.OrientationOption.Landscape:
                    orientation = ScreenOrientation.Landscape;
                    break;
            }
            // Assigned on the UI thread, since the message may be delivered on another thread.
            RunOnUiThread(() => RequestedOrientation = orientation);
        }

        protected override void OnDestroy()
        {
            // Unsubscribing before base teardown stops orientation messages reaching a destroyed
            // activity.
            _eventService?.Unsubscribe(this);
            base.OnDestroy();
        }
    }
}
