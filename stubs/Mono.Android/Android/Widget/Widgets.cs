// Stand-in for Android.Widget (Mono.Android): text, edit, button, image and frame views, and toasts
// (the host reads shown toasts through ActivityHost.TakeToasts).
using System;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        /// <summary>
        /// Every child gets the whole frame here, whatever its measured size, layout parameters or
        /// gravity, unlike Android's FrameLayout.
        /// </summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            for (var i = 0; i < ChildCount; i++)
                GetChildAt(i).Layout(0, 0, right - left, bottom - top);
        }
    }

    public class TextView : View
    {
        string text = string.Empty;

        /// <summary>
        /// The default text size is 14 scaled pixels.
        /// </summary>
        public TextView(Context context) : base(context)
        {
            Paint.TextSize = 14 * context.Resources.DisplayMetrics.ScaledDensity;
        }

        public Android.Text.TextPaint Paint { get; } = new Android.Text.TextPaint();

        public string Text
        {
            get => text;
            set
            {
                var before = text;
                text = value ?? string.Empty;
                // Setting the same text raises no event here. Android notifies its text watchers
                // on every SetText.
                if (before != text)
                    TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text, 0, before.Length, text.Length));
            }
        }

        /// <summary>
        /// Text size in pixels.
        /// </summary>
        public float TextSize
        {
            get => Paint.TextSize;
            set => Paint.TextSize = value;
        }

        public Android.Text.InputTypes InputType { get; set; }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public Android.Graphics.Typeface Typeface => Paint.Typeface;

        /// <summary>
        /// The style is ignored here. Android applies it, faking bold or italic when the typeface
        /// lacks that style.
        /// </summary>
        public void SetTypeface(Android.Graphics.Typeface typeface, Android.Graphics.TypefaceStyle style) => Paint.SetTypeface(typeface);
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public Android.Text.Method.IKeyListener KeyListener { get; set; }

        /// <summary>
        /// Types characters as a keyboard does: each one the key listener does not accept is dropped.
        /// </summary>
        internal void Type(string value)
        {
            var accepted = KeyListener as Android.Text.Method.NumberKeyListener;
            Text = new string((value ?? string.Empty).Where(c => accepted == null || accepted.Accepts(c)).ToArray());
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
        }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            // True is returned here whatever the base call gives. Android returns whether a click
            // listener handled the click.
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        /// <summary>
        /// A radio button is checked by a click and unchecked only by its group.
        /// </summary>
        public override void Toggle()
        {
            if (!Checked)
                Checked = true;
        }
    }

    public class ImageView : View
    {
        ScaleType scaleType = ScaleType.FitCenter;

        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>
        /// The bitmap the view shows.
        /// </summary>
        internal Android.Graphics.Bitmap Bitmap { get; private set; }

        public void SetImageBitmap(Android.Graphics.Bitmap bitmap) => Bitmap = bitmap;

        public void SetScaleType(ScaleType scaleType) => this.scaleType = scaleType;

        public ScaleType GetScaleType() => scaleType;

        public sealed class ScaleType : Java.Lang.Object
        {
            readonly string name;

            ScaleType(string name)
            {
                this.name = name;
            }

            public static ScaleType FitXy { get; } = new ScaleType("FIT_XY");
            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
            public static ScaleType Center { get; } = new ScaleType("CENTER");
            public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");

            public override string ToString() => name;
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The context and duration are ignored. Show hands the text to the host instead of putting
        /// it on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Android.App.ActivityHost.ShowToast(text);
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        TextVariationPassword = 128,
        NumberFlagSigned = 4096,
        NumberFlagDecimal = 8192
    }

    public class TextPaint : Android.Graphics.Paint
    {
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public string Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener : Android.Runtime.IJavaObject
    {
        InputTypes InputType { get; }
    }

    public abstract class NumberKeyListener : Java.Lang.Object, IKeyListener
    {
        protected abstract char[] GetAcceptedChars();

        public abstract InputTypes InputType { get; }

        /// <summary>
        /// Each character is checked on its own here. Android's DigitsKeyListener also keeps a sign
        /// only at the start and allows at most one decimal separator.
        /// </summary>
        internal bool Accepts(char c) => Array.IndexOf(GetAcceptedChars(), c) >= 0;
    }

    public class DigitsKeyListener : NumberKeyListener
    {
        readonly char[] accepted;
        readonly InputTypes inputType;

        DigitsKeyListener(string accepted, InputTypes inputType)
        {
            this.accepted = accepted.ToCharArray();
            this.inputType = inputType;
        }

        public static DigitsKeyListener GetInstance(bool sign, bool @decimal) => Create(".", sign, @decimal);

        /// <summary>
        /// The decimal separator is the locale's.
        /// </summary>
        public static DigitsKeyListener GetInstance(Java.Util.Locale locale, bool sign, bool @decimal)
            => Create(locale.Culture.NumberFormat.NumberDecimalSeparator, sign, @decimal);

        public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener(accepted, InputTypes.ClassNumber);

        static DigitsKeyListener Create(string separator, bool sign, bool @decimal)
        {
            var type = InputTypes.ClassNumber;
            var chars = "0123456789";
            if (sign)
            {
                chars += "-+";
                type |= InputTypes.NumberFlagSigned;
            }
            if (@decimal)
            {
                chars += separator;
                type |= InputTypes.NumberFlagDecimal;
            }
            return new DigitsKeyListener(chars, type);
        }

        protected override char[] GetAcceptedChars() => accepted;

        public override InputTypes InputType => inputType;
    }
}
