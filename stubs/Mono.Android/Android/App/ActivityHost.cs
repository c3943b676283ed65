// Part of the Mono.Android stand-in with no Android counterpart: the host side of the headless device.
// It plays the system: starts activities in Android's lifecycle order on the main looper, answers the
// intents other apps would (camera, gallery, document picker) from the device's folders, and lets a
// console host press keys, touch and tap views, type text and read what is shown.
//
// Settings (environment variables, or set the properties before the first activity starts):
//   PRIBEVEL_DEVICE_IMAGES   folder whose image files the camera and the gallery serve, the next file
//                            (by name, wrapping round) for each capture or pick
//   PRIBEVEL_DEVICE_STORAGE  folder that plays the device's storage (app files, external files, documents);
//                            default: <temp>/pribevel-device
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    public static class ActivityHost
    {
        static readonly List<Activity> activities = new List<Activity>();
        static readonly ConcurrentQueue<string> toasts = new ConcurrentQueue<string>();
        static readonly ConcurrentQueue<Exception> errors = new ConcurrentQueue<Exception>();
        static readonly object imageLock = new object();
        static int nextImage;

        static string imagesFolder = System.Environment.GetEnvironmentVariable("PRIBEVEL_DEVICE_IMAGES");

        /// <summary>
        /// The folder the camera and the gallery serve images from; a new folder starts at its first image.
        /// </summary>
        public static string ImagesFolder
        {
            get => imagesFolder;
            set
            {
                lock (imageLock)
                {
                    imagesFolder = value;
                    nextImage = 0;
                }
            }
        }

        /// <summary>
        /// The folder that plays the device's storage.
        /// </summary>
        public static string StorageFolder { get; set; } = System.Environment.GetEnvironmentVariable("PRIBEVEL_DEVICE_STORAGE")
            ?? Path.Combine(Path.GetTempPath(), "pribevel-device");

        /// <summary>
        /// The activity on top of the stack, the one the user sees.
        /// </summary>
        public static Activity CurrentActivity => Looper.MainLooper.Send(() => activities.LastOrDefault(a => !a.IsFinishing) ?? activities.LastOrDefault());

        public static IReadOnlyList<Activity> Activities => Looper.MainLooper.Send(() => activities.ToList());

        /// <summary>
        /// The Forms page the current activity shows: its application's main page, or the top modal page.
        /// </summary>
        public static Page CurrentPage => Looper.MainLooper.Send(() => (CurrentActivity as FormsAppCompatActivity)?.ShownPage);

        /// <summary>
        /// Starts an activity as the launcher starts the app's main activity, and returns it once it is
        /// resumed.
        /// </summary>
        public static TActivity Start<TActivity>() where TActivity : Activity
            => (TActivity)Looper.MainLooper.Send(() => Launch(new Intent(Application.Context, typeof(TActivity)), null, -1));

        /// <summary>
        /// Runs work on the main looper (the UI thread) and waits for it; its exception is thrown here.
        /// </summary>
        public static void Run(Action action) => Looper.MainLooper.Send<object>(() =>
        {
            action();
            return null;
        });

        public static T Run<T>(Func<T> func) => Looper.MainLooper.Send(func);

        /// <summary>
        /// Waits until the main looper has had nothing to run for the quiet time (100 ms), or the timeout
        /// passed. Returns false on timeout.
        /// </summary>
        public static bool WaitForIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            var quietSince = DateTime.MaxValue;
            while (DateTime.UtcNow < end)
            {
                if (Looper.MainLooper.IsIdle)
                {
                    if (quietSince == DateTime.MaxValue)
                        quietSince = DateTime.UtcNow;
                    else if (DateTime.UtcNow - quietSince >= TimeSpan.FromMilliseconds(100))
                        return true;
                }
                else
                {
                    quietSince = DateTime.MaxValue;
                }
                Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>
        /// Presses and releases a key on the current activity (Back, VolumeUp, VolumeDown ...). Returns
        /// whether the press was handled.
        /// </summary>
        public static bool SendKey(Keycode keyCode) => Run(() =>
        {
            var activity = CurrentActivity;
            if (activity == null)
                return false;
            var handled = activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, keyCode));
            activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, keyCode));
            return handled;
        });

        public static bool Back() => SendKey(Keycode.Back);

        /// <summary>
        /// Delivers one touch event to the native view of a shown element, at a point in the element's
        /// own coordinates (Forms units); the view group passes it on to the child under the point.
        /// </summary>
        public static bool Touch(VisualElement element, MotionEventActions action, double x, double y, int pointerId = 0) => Run(() =>
        {
            var view = Xamarin.Forms.Platform.Android.Platform.GetRenderer(element)?.View;
            if (view == null)
                return false;
            var density = view.Context.Resources.DisplayMetrics.Density;
            using (var motionEvent = MotionEvent.ObtainPointer(action, (float)(x * density), (float)(y * density), pointerId))
                return view.DispatchTouchEvent(motionEvent);
        });

        /// <summary>
        /// Taps an element as a finger would: its tap gestures fire; else a view with a click listener
        /// (a button, a list item) is clicked; a switch toggles; anything else gets a touch down and up at its centre.
        /// </summary>
        public static void Tap(VisualElement element) => Run(() =>
        {
            var renderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(element);
            var control = (renderer as IControlRenderer)?.NativeControl;
            var taps = (element as Xamarin.Forms.View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps?.Count > 0)
            {
                foreach (var tap in taps)
                    tap.SendTapped((Xamarin.Forms.View)element);
            }
            else if (control != null && control.HasClickListener)
            {
                control.PerformClick();
            }
            else if (renderer?.View != null && renderer.View.HasClickListener)
            {
                renderer.View.PerformClick();
            }
            else if (element is Xamarin.Forms.Switch toggle)
            {
                if (toggle.IsEnabled)
                    toggle.IsToggled = !toggle.IsToggled;
            }
            else if (element is IButtonController button)
            {
                button.SendClicked();
            }
            else
            {
                Touch(element, MotionEventActions.Down, element.Width / 2, element.Height / 2);
                Touch(element, MotionEventActions.Up, element.Width / 2, element.Height / 2);
            }
        });

        /// <summary>
        /// What is shown under an element, for a host that lists the screen: its logical children (a
        /// page in a navigation page its title view first), and for a list view the views of its rows.
        /// </summary>
        public static IReadOnlyList<Element> ShownChildren(Element element) => Run(() =>
        {
            var children = ((IElementController)element).LogicalChildren.ToList();
            if (element is Page page && page.Parent is NavigationPage && NavigationPage.GetTitleView(page) is Xamarin.Forms.View titleView)
                children.Insert(0, titleView);
            if (element is ListView listView && Xamarin.Forms.Platform.Android.Platform.GetRenderer(listView) is ListViewRenderer rows)
                children.AddRange(rows.CellViews);
            return (IReadOnlyList<Element>)children;
        });

        /// <summary>
        /// Types text into an entry or editor through its native text field, which applies the field's
        /// key listener (a numeric entry takes digits only); without one the text is set on the element.
        /// </summary>
        public static void TypeText(InputView element, string text) => Run(() =>
        {
            var control = (Xamarin.Forms.Platform.Android.Platform.GetRenderer(element) as IControlRenderer)?.NativeControl as Android.Widget.EditText;
            if (control != null)
                control.Type(text);
            else
                element.SetValue(element is Entry ? Entry.TextProperty : Editor.TextProperty, text);
        });

        /// <summary>
        /// The toasts shown since the last call, oldest first.
        /// </summary>
        public static IReadOnlyList<string> TakeToasts()
        {
            var list = new List<string>();
            while (toasts.TryDequeue(out var text))
                list.Add(text);
            return list;
        }

        /// <summary>
        /// The exceptions the main looper caught since the last call (an Android app would have closed).
        /// </summary>
        public static IReadOnlyList<Exception> TakeErrors()
        {
            var list = new List<Exception>();
            while (errors.TryDequeue(out var error))
                list.Add(error);
            return list;
        }

        internal static void ShowToast(string text) => toasts.Enqueue(text);

        static Xamarin.Forms.Internals.PromptArguments prompt;

        /// <summary>
        /// The dialog with a text field shown over the current page (title, message, accept, cancel), or null.
        /// </summary>
        public static string[] ShownPrompt => Run(() => prompt == null ? null : new[] { prompt.Title, prompt.Message, prompt.Accept, prompt.Cancel }.Where(t => t != null).ToArray());

        /// <summary>
        /// Types the text into the shown dialog and presses its accept button, or its cancel button when
        /// the text is null; the dialog closes with the answer.
        /// </summary>
        public static void AnswerPrompt(string text) => Run(() =>
        {
            var shown = prompt ?? throw new ArgumentException("no dialog with a text field is shown");
            prompt = null;
            shown.SetResult(text);
        });

        internal static void ShowPrompt(Xamarin.Forms.Internals.PromptArguments arguments) => prompt = arguments;

        static AlertArguments alert;

        /// <summary>
        /// The alert dialog shown over the current page (title, message, then its buttons: accept, cancel),
        /// or null.
        /// </summary>
        public static string[] ShownAlert => Run(() => alert == null ? null : new[] { alert.Title, alert.Message, alert.Accept, alert.Cancel }.Where(t => t != null).ToArray());

        /// <summary>
        /// Presses a button of the shown alert dialog by its text; the dialog closes with the answer.
        /// </summary>
        public static void AnswerAlert(string button) => Run(() =>
        {
            var shown = alert ?? throw new ArgumentException("no alert is shown");
            if (!string.Equals(button, shown.Accept, StringComparison.OrdinalIgnoreCase) && !string.Equals(button, shown.Cancel, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("the alert has no button " + button);
            alert = null;
            shown.SetResult(string.Equals(button, shown.Accept, StringComparison.OrdinalIgnoreCase));
        });

        internal static void ShowAlert(AlertArguments arguments) => alert = arguments;

        internal static void ReportError(Exception error)
        {
            errors.Enqueue(error);
            Console.Error.WriteLine(error);
        }

        /// <summary>
        /// The next image file of the images folder, or null when there is none.
        /// </summary>
        internal static string NextImage()
        {
            if (string.IsNullOrEmpty(ImagesFolder) || !Directory.Exists(ImagesFolder))
                return null;
            var extensions = new[] { ".jpg", ".jpeg", ".png", ".webp", ".bmp" };
            var files = Directory.GetFiles(ImagesFolder)
                .Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToArray();
            if (files.Length == 0)
                return null;
            lock (imageLock)
                return files[nextImage++ % files.Length];
        }

        internal static void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            if (intent.ComponentType != null)
                Looper.MainLooper.Post(() => Launch(intent, caller, requestCode));
            else
                Looper.MainLooper.Post(() => Answer(intent, caller, requestCode));
        }

        static Activity Launch(Intent intent, Activity caller, int requestCode)
        {
            var previous = activities.LastOrDefault(a => !a.IsFinishing);
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            if (previous?.LifecycleState == Activity.State.Resumed)
                previous.PerformPause();
            activities.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            if (previous != null && !previous.IsFinishing)
            {
                previous.PerformStop();
                if (previous.GetType().GetCustomAttributes(typeof(ActivityAttribute), false).OfType<ActivityAttribute>().Any(a => a.NoHistory))
                    previous.Finish();
            }
            return activity;
        }

        /// <summary>
        /// Takes a finished activity off the stack; the one below comes back with the result asked of it.
        /// </summary>
        internal static void Complete(Activity activity)
        {
            if (!activities.Contains(activity))
                return;
            var wasTop = activities.Last(a => !a.IsFinishing || a == activity) == activity;
            if (activity.LifecycleState == Activity.State.Resumed)
                activity.PerformPause();
            activities.Remove(activity);
            if (activity.Caller != null && activity.RequestCode >= 0 && activities.Contains(activity.Caller))
                activity.Caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            var next = activities.LastOrDefault(a => !a.IsFinishing);
            if (wasTop && next != null && next.LifecycleState != Activity.State.Resumed)
            {
                if (next.LifecycleState == Activity.State.Stopped)
                    next.PerformStart();
                next.PerformResume();
            }
            if (activity.LifecycleState != Activity.State.Stopped)
                activity.PerformStop();
            activity.PerformDestroy();
        }

        /// <summary>
        /// Plays the apps that answer implicit intents: the camera writes the next image to the output
        /// uri, the gallery picks the next image, the document picker makes a new file in Documents.
        /// </summary>
        static void Answer(Intent intent, Activity caller, int requestCode)
        {
            var result = Result.Canceled;
            Intent data = null;
            switch (intent.Action)
            {
                case Android.Provider.MediaStore.ActionImageCapture:
                {
                    var image = NextImage();
                    var output = intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
                    if (image != null && output != null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(output.Path));
                        File.Copy(image, output.Path, true);
                        result = Result.Ok;
                    }
                    break;
                }
                case Intent.ActionPick:
                case Intent.ActionGetContent:
                case Intent.ActionOpenDocument:
                {
                    var image = NextImage();
                    if (image != null)
                    {
                        data = new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(image)));
                        result = Result.Ok;
                    }
                    break;
                }
                case Intent.ActionCreateDocument:
                {
                    var folder = Path.Combine(StorageFolder, "Documents");
                    Directory.CreateDirectory(folder);
                    var name = intent.GetStringExtra(Intent.ExtraTitle) ?? "document";
                    var path = Path.Combine(folder, name);
                    for (var i = 1; File.Exists(path); i++)
                        path = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(name)} ({i}){Path.GetExtension(name)}");
                    File.WriteAllBytes(path, new byte[0]);
                    data = new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path)));
                    result = Result.Ok;
                    break;
                }
            }
            if (caller != null && requestCode >= 0)
                caller.PerformActivityResult(requestCode, result, data);
        }
    }
}
