// Stand-in for Xamarin.Forms.Platform.Android's renderer classes (VisualElementRenderer, ViewRenderer, the
// label, button, image button, entry, radio button and flyout renderers, PlatformEffect): each keeps a native view for
// its element, hands effects their container and control, and follows the element's bounds.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Text;
using Android.Text.Method;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);

        void SetElement(VisualElement element);
    }

    /// <summary>
    /// A renderer whose element is shown by a native control inside it.
    /// </summary>
    interface IControlRenderer
    {
        AView NativeControl { get; }
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }

    public class FormsViewGroup : AViewGroup
    {
        public FormsViewGroup(Context context) : base(context)
        {
        }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use VisualElementRenderer(Context) instead.")]
        protected VisualElementRenderer() : this(global::Android.App.ActivityHost.CurrentActivity ?? Forms.Context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        public AViewGroup ViewGroup => this;

        /// <summary>
        /// Nothing reads AutoPackage in this stub, so setting it has no effect. In Xamarin.Forms,
        /// setting it to false stops the renderer from adding the renderers of its element's
        /// children itself.
        /// </summary>
        protected bool AutoPackage { get; set; } = true;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        /// <summary>
        /// Binds the renderer to the element: OnElementChanged makes the native view, then the element's
        /// effects are attached to it.
        /// </summary>
        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChangedInternal;
                oldElement.EffectControlProvider = null;
            }
            Element = element;
            if (element != null)
            {
                Platform.SetRenderer(element, this);
                element.PropertyChanged += OnElementPropertyChangedInternal;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            if (element != null)
                element.EffectControlProvider = this;
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(oldElement, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ElementPropertyChanged?.Invoke(this, e);
        }

        void OnElementPropertyChangedInternal(object sender, PropertyChangedEventArgs e)
        {
            // Only X, Y, Width and Height reach the native view in this stub. Opacity, IsVisible,
            // rotation, scale, translation and BackgroundColor are not applied, whereas the
            // Xamarin.Forms renderer applies them to its view.
            if (PlatformLayout.IsBoundsProperty(e.PropertyName))
                PlatformLayout.UpdateNativeBounds(Element, this);
            OnElementPropertyChanged(sender, e);
        }

        /// <summary>
        /// This stub estimates the size from the element without measuring the native view. The
        /// Xamarin.Forms renderer measures itself with the given constraints and returns its
        /// measured size.
        /// </summary>
        public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            var request = HeadlessMeasure.Estimate(Element, FromPixels(widthConstraint), FromPixels(heightConstraint));
            return new SizeRequest(new Size(Context.ToPixels(request.Request.Width), Context.ToPixels(request.Request.Height)));
        }

        double FromPixels(int value) => value == int.MaxValue ? double.PositiveInfinity : Context.FromPixels(value);

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
                OnRegisterEffect(platformEffect);
        }

        protected virtual void OnRegisterEffect(PlatformEffect effect) => effect.SetContainer(this);

        /// <summary>
        /// The empty body lays out no children in this stub; each child's native bounds are set
        /// from its own element instead. In Xamarin.Forms the renderer lays out its children's
        /// renderers here.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        readonly GestureManager gestures = new GestureManager();

        public override bool OnTouchEvent(global::Android.Views.MotionEvent e)
            => gestures.OnTouchEvent(Element as Xamarin.Forms.View, e, Context.Resources.DisplayMetrics.Density) || base.OnTouchEvent(e);

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChangedInternal;
                if (Platform.GetRenderer(Element) == this)
                    Platform.SetRenderer(Element, null);
            }
            base.Dispose(disposing);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>, IControlRenderer
        where TView : Xamarin.Forms.View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        protected ViewRenderer()
        {
        }

        public TNativeView Control { get; private set; }

        AView IControlRenderer.NativeControl => Control;

        protected virtual TNativeView CreateNativeControl() => default(TNativeView);

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            if (control == null)
                return;
            control.Enabled = Element?.IsEnabled ?? true;
            AddView(control);
            control.Layout(0, 0, Width, Height);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName && Control != null)
                Control.Enabled = Element.IsEnabled;
            base.OnElementPropertyChanged(sender, e);
        }

        protected override void OnRegisterEffect(PlatformEffect effect)
        {
            base.OnRegisterEffect(effect);
            effect.SetControl(Control);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            Control?.Layout(0, 0, r - l, b - t);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            Control?.Measure(widthMeasureSpec, heightMeasureSpec);
        }
    }

    /// <summary>
    /// The renderer of every element no other renderer is exported for: a plain view group.
    /// </summary>
    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context)
        {
        }
    }

    public class FormsTextView : global::Android.Widget.TextView
    {
        public FormsTextView(Context context) : base(context)
        {
        }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.TextView CreateNativeControl() => new FormsTextView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(CreateNativeControl());
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName || e.PropertyName == Label.FontSizeProperty.PropertyName)
                UpdateText();
        }

        void UpdateText()
        {
            // A FormattedText is flattened to its ToString() text in this stub, so no span keeps
            // its own colour or font, and TextColor, alignment and font attributes are not
            // applied. Xamarin.Forms styles each span and applies these properties.
            Control.Text = Element.Text ?? Element.FormattedText?.ToString();
            Control.TextSize = (float)(Element.FontSize * Context.Resources.DisplayMetrics.ScaledDensity);
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.Button CreateNativeControl() => new global::Android.Widget.Button(Context);

        /// <summary>
        /// The native button's click is the element's click; a finger down on it presses the element and
        /// the finger up releases it.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
            {
                var button = CreateNativeControl();
                button.SetOnClickListener(new ClickListener(this));
                button.SetOnTouchListener(new PressListener(this));
                SetNativeControl(button);
            }
            Control.Text = Element.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Button.TextProperty.PropertyName && Control != null)
                Control.Text = Element.Text;
        }

        sealed class ClickListener : Java.Lang.Object, AView.IOnClickListener
        {
            readonly ButtonRenderer renderer;

            public ClickListener(ButtonRenderer renderer)
            {
                this.renderer = renderer;
            }

            public void OnClick(AView v) => ((IButtonController)renderer.Element)?.SendClicked();
        }

        sealed class PressListener : Java.Lang.Object, AView.IOnTouchListener
        {
            readonly ButtonRenderer renderer;

            public PressListener(ButtonRenderer renderer)
            {
                this.renderer = renderer;
            }

            public bool OnTouch(AView v, global::Android.Views.MotionEvent e)
            {
                if (e.ActionMasked == global::Android.Views.MotionEventActions.Down)
                    ((IButtonController)renderer.Element)?.SendPressed();
                else if (e.ActionMasked == global::Android.Views.MotionEventActions.Up || e.ActionMasked == global::Android.Views.MotionEventActions.Cancel)
                    ((IButtonController)renderer.Element)?.SendReleased();
                return false;
            }
        }
    }

    /// <summary>
    /// An image button: the finger going down presses it, coming up releases and then clicks it.
    /// </summary>
    public class ImageButtonRenderer : VisualElementRenderer<ImageButton>
    {
        /// <summary>
        /// The element's Source is never loaded in this stub, so no image is shown. The
        /// Xamarin.Forms image button displays its Source.
        /// </summary>
        public ImageButtonRenderer(Context context) : base(context)
        {
            Click += (sender, e) => ((IButtonController)Element)?.SendClicked();
        }

        public override bool OnTouchEvent(global::Android.Views.MotionEvent e)
        {
            if (Enabled && e.ActionMasked == global::Android.Views.MotionEventActions.Down)
                ((IButtonController)Element)?.SendPressed();
            else if (Enabled && e.ActionMasked == global::Android.Views.MotionEventActions.Up)
                ((IButtonController)Element)?.SendReleased();
            return base.OnTouchEvent(e);
        }
    }

    public abstract class EntryRendererBase<TControl> : ViewRenderer<Entry, TControl> where TControl : AView
    {
        bool updating;

        protected EntryRendererBase(Context context) : base(context)
        {
        }

        /// <summary>
        /// The key listener a numeric keyboard gets: digits, with a sign and a decimal separator when
        /// the input type allows them.
        /// </summary>
        protected virtual NumberKeyListener GetDigitsKeyListener(InputTypes inputTypes)
            => DigitsKeyListener.GetInstance(inputTypes.HasFlag(InputTypes.NumberFlagSigned), inputTypes.HasFlag(InputTypes.NumberFlagDecimal));

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
            {
                var control = CreateNativeControl();
                if (control is global::Android.Widget.EditText editText)
                    editText.TextChanged += OnNativeTextChanged;
                SetNativeControl(control);
            }
            UpdateKeyboard();
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // A change to IsPassword alone leaves the input type as it was in this stub, while
            // Xamarin.Forms updates it. Placeholder, colours and font are not applied either.
            if (e.PropertyName == Entry.TextProperty.PropertyName)
                UpdateText();
            else if (e.PropertyName == InputView.KeyboardProperty.PropertyName)
                UpdateKeyboard();
        }

        void UpdateKeyboard()
        {
            if (!(Control is global::Android.Widget.EditText editText))
                return;
            if (Element.Keyboard == Keyboard.Numeric)
            {
                var inputTypes = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned;
                editText.KeyListener = GetDigitsKeyListener(inputTypes);
                editText.InputType = editText.KeyListener.InputType;
            }
            else
            {
                // Every keyboard that is not numeric (email, telephone, URL, chat and plain text)
                // gets the same plain text input type in this stub. Xamarin.Forms maps each
                // keyboard to its own input type.
                editText.KeyListener = null;
                editText.InputType = Element.IsPassword ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
            }
        }

        void UpdateText()
        {
            if (!(Control is global::Android.Widget.EditText editText) || updating)
                return;
            updating = true;
            editText.Text = Element.Text;
            updating = false;
        }

        void OnNativeTextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            if (updating)
                return;
            updating = true;
            ((IElementController)Element).SetValueFromRenderer(Entry.TextProperty, e.Text);
            updating = false;
        }
    }

    public class EntryRenderer : EntryRendererBase<FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    /// <summary>
    /// The fast renderer of a radio button: the native radio button is the renderer itself.
    /// </summary>
    public class RadioButtonRenderer : AndroidX.AppCompat.Widget.AppCompatRadioButton, IVisualElementRenderer, IEffectControlProvider
    {
        public RadioButtonRenderer(Context context) : base(context)
        {
            CheckedChange += (sender, e) =>
            {
                if (Element != null)
                    ((IElementController)Element).SetValueFromRenderer(Xamarin.Forms.RadioButton.IsCheckedProperty, e.IsChecked);
            };
        }

        public Xamarin.Forms.RadioButton Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
                oldElement.EffectControlProvider = null;
            }
            Element = (Xamarin.Forms.RadioButton)element;
            if (Element != null)
            {
                Platform.SetRenderer(Element, this);
                Element.PropertyChanged += OnElementPropertyChanged;
                Text = Element.Content?.ToString();
                Checked = Element.IsChecked;
                Element.EffectControlProvider = this;
            }
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(oldElement, Element));
        }

        void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Content set after SetElement does not change the native text in this stub.
            // Xamarin.Forms updates the text when Content changes.
            if (e.PropertyName == Xamarin.Forms.RadioButton.IsCheckedProperty.PropertyName)
                Checked = Element.IsChecked;
            else if (PlatformLayout.IsBoundsProperty(e.PropertyName))
                PlatformLayout.UpdateNativeBounds(Element, this);
            ElementPropertyChanged?.Invoke(this, e);
        }

        public SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            var request = HeadlessMeasure.Estimate(Element, Context.FromPixels(widthConstraint), Context.FromPixels(heightConstraint));
            return new SizeRequest(new Size(Context.ToPixels(request.Request.Width), Context.ToPixels(request.Request.Height)));
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(null);
                platformEffect.SetControl(this);
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// A flyout page in a drawer layout: the drawer is open while the page's IsPresented is true.
    /// </summary>
    public class FlyoutPageRenderer : AndroidX.DrawerLayout.Widget.DrawerLayout, IVisualElementRenderer, IEffectControlProvider
    {
        public FlyoutPageRenderer(Context context) : base(context)
        {
            DrawerOpened += (sender, e) => SetPresented(true);
            DrawerClosed += (sender, e) => SetPresented(false);
        }

        public FlyoutPage Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
                oldElement.EffectControlProvider = null;
            }
            if (oldElement != null)
            {
                oldElement.PropertyChanging -= OnElementPropertyChanging;
                oldElement.Appearing -= OnAppearing;
                oldElement.Disappearing -= OnDisappearing;
            }
            Element = (FlyoutPage)element;
            if (Element != null)
            {
                Platform.SetRenderer(Element, this);
                Element.PropertyChanged += OnElementPropertyChanged;
                Element.PropertyChanging += OnElementPropertyChanging;
                Element.Appearing += OnAppearing;
                Element.Disappearing += OnDisappearing;
                UpdatePresented();
                Element.EffectControlProvider = this;
            }
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(oldElement, Element));
        }

        bool appeared;

        /// <summary>
        /// The flyout and the detail appear and disappear with the flyout page; a new detail replaces
        /// the old one on screen.
        /// </summary>
        void OnAppearing(object sender, EventArgs e)
        {
            appeared = true;
            Element.Flyout?.SendAppearing();
            Element.Detail?.SendAppearing();
        }

        void OnDisappearing(object sender, EventArgs e)
        {
            appeared = false;
            Element.Flyout?.SendDisappearing();
            Element.Detail?.SendDisappearing();
        }

        void OnElementPropertyChanging(object sender, Xamarin.Forms.PropertyChangingEventArgs e)
        {
            if (appeared && e.PropertyName == nameof(FlyoutPage.Detail))
                Element.Detail?.SendDisappearing();
            else if (appeared && e.PropertyName == nameof(FlyoutPage.Flyout))
                Element.Flyout?.SendDisappearing();
        }

        void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (appeared && e.PropertyName == nameof(FlyoutPage.Detail))
                Element.Detail?.SendAppearing();
            else if (appeared && e.PropertyName == nameof(FlyoutPage.Flyout))
                Element.Flyout?.SendAppearing();
            else if (e.PropertyName == FlyoutPage.IsPresentedProperty.PropertyName)
                UpdatePresented();
            else if (PlatformLayout.IsBoundsProperty(e.PropertyName))
                PlatformLayout.UpdateNativeBounds(Element, this);
            ElementPropertyChanged?.Invoke(this, e);
        }

        void UpdatePresented()
        {
            if (Element.IsPresented)
                OpenDrawer((int)global::Android.Views.GravityFlags.Start);
            else
                CloseDrawer((int)global::Android.Views.GravityFlags.Start);
        }

        void SetPresented(bool presented)
        {
            if (Element != null && Element.IsPresented != presented)
                ((IElementController)Element).SetValueFromRenderer(FlyoutPage.IsPresentedProperty, presented);
        }

        public SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint) => new SizeRequest(new Size(widthConstraint, heightConstraint));

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
                platformEffect.SetContainer(this);
        }
    }

    /// <summary>
    /// Shows the top page of a navigation stack: a pushed page appears over the one below, a popped
    /// page gives way to it again.
    /// </summary>
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        bool appeared;

        public NavigationPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                e.OldElement.Pushed -= OnPushed;
                e.OldElement.Popped -= OnPopped;
                e.OldElement.PoppedToRoot -= OnPoppedToRoot;
                e.OldElement.Appearing -= OnAppearing;
                e.OldElement.Disappearing -= OnDisappearing;
            }
            if (e.NewElement != null)
            {
                e.NewElement.Pushed += OnPushed;
                e.NewElement.Popped += OnPopped;
                e.NewElement.PoppedToRoot += OnPoppedToRoot;
                e.NewElement.Appearing += OnAppearing;
                e.NewElement.Disappearing += OnDisappearing;
            }
        }

        void OnAppearing(object sender, EventArgs e) => appeared = true;

        void OnDisappearing(object sender, EventArgs e)
        {
            appeared = false;
            Element.CurrentPage?.SendDisappearing();
        }

        /// <summary>
        /// A push only sends Appearing and Disappearing in this stub. No toolbar, fragment or
        /// transition is made, and the pages below are not hidden. Xamarin.Forms shows the current
        /// page under a toolbar with its title and back button, and shows only that page.
        /// </summary>
        void OnPushed(object sender, NavigationEventArgs e)
        {
            if (!appeared)
                return;
            var stack = Element.Navigation.NavigationStack;
            if (stack.Count > 1)
                stack[stack.Count - 2].SendDisappearing();
            e.Page.SendAppearing();
        }

        void OnPopped(object sender, NavigationEventArgs e)
        {
            if (!appeared)
                return;
            e.Page.SendDisappearing();
            Element.CurrentPage?.SendAppearing();
        }

        void OnPoppedToRoot(object sender, NavigationEventArgs e)
        {
            if (!appeared)
                return;
            foreach (var page in (e as PoppedToRootEventArgs)?.PoppedPages ?? new Page[0])
                page.SendDisappearing();
            Element.CurrentPage?.SendAppearing();
        }
    }

    [Obsolete("MasterDetailPageRenderer is obsolete as of version 5.0.0. Please use FlyoutPageRenderer instead.")]
    public class MasterDetailPageRenderer : FlyoutPageRenderer
    {
        public MasterDetailPageRenderer(Context context) : base(context)
        {
        }
    }
}
