/*
 * Runs an async action on each double tap of the registered ContentView. By default it doubles the
 * content's CurrentScale in ten 10 ms steps and zooms around the view's centre. The default zoom
 * works through the settings shared with the other tools: it reads StartScale from the content,
 * grows CurrentScale step by step, and then commits the final translation to XOffset and YOffset,
 * so later pans and pinches start from there.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Tools
{
    public class DoubleTapTool : IBaseTool
    {
        #region Private Members

        private readonly TapGestureRecognizer _TapGesture;

        private Func<Task> _DoubleTapFunction;

        #endregion Private Members

        #region Properties

        public ContentView View { get; set; }

        public ISharedToolSettings SharedSettings { get; }

        public Func<Task> DoubleTapFunction
        {
            get
            {
                return _DoubleTapFunction;
            }

            set
            {
                // Assigning null restores the built-in zoom, so the tap handler always has
                // something to call; the constructor relies on this.
                _DoubleTapFunction = value ?? new Func<Task>(ZoomOnDoubleTapAsync);
            }
        }

        #endregion Properties

        #region Constructors

        public DoubleTapTool(ISharedToolSettings sharedSettings)
        {
            SharedSettings = sharedSettings;

            // Init TapGestureRecognizer
            _TapGesture = new TapGestureRecognizer() { NumberOfTapsRequired = 2 };
            _TapGesture.Tapped += OnDoubleTapped;

            DoubleTapFunction = null;
        }

        #endregion Constructors

        #region Public Methods

        public void Register(ContentView view = null)
        {
            // Detaching first stops the recognizer from being added twice to the same view.
            Deregister();

            if (view == null)
            {
                view = View;
            }

            if (view != null)
            {
                view.GestureRecognizers.Add(_TapGesture);

                View = view;
            }
        }

        public void Deregister()
        {
            if (View != null)
            {
                View.GestureRecognizers.Remove(_TapGesture);
            }
        }

        #endregion Public Methods

        #region Event Handlers

        private async void OnDoubleTapped(object sender, EventArgs e)
        {
            await DoubleTapFunction.Invoke();
        }

        #endregion Event Handlers

        #region Private Methods

        private async Task ZoomOnDoubleTapAsync()
        {
            if (View == null)
            {
                return;
            }

            // Ten steps of 2^0.1 (about 1.072 each) multiply the scale by exactly 2 overall, e.g.
            // 1 to 2 or 2 to 4.
            double multiplicator = Math.Pow(2, 0.1);

            SharedSettings.StartScale = View.Content.Scale;

            // Zero anchors make scaling grow from the content's top-left, so the translation below
            // alone decides which point stays put.
            View.Content.AnchorX = 0;
            View.Content.AnchorY = 0;

            for (int i = 0; i < 10; i++)
            {
                SharedSettings.CurrentScale *= multiplicator;

                double renderedX = View.Content.X + SharedSettings.XOffset;
                double deltaX = renderedX / View.Width;
                double deltaWidth = View.Width / (View.Content.Width * SharedSettings.StartScale);
                // 0.5 is the centre of the view. With content filling the view at X 0, offset 0
                // and StartScale 1, originX is 0.5.
                double originX = (0.5 - deltaX) * deltaWidth;

                double renderedY = View.Content.Y + SharedSettings.YOffset;
                double deltaY = renderedY / View.Height;
                double deltaHeight = View.Height / (View.Content.Height * SharedSettings.StartScale);
                double originY = (0.5 - deltaY) * deltaHeight;

                double targetX = SharedSettings.XOffset - (originX * View.Content.Width) * (SharedSettings.CurrentScale - SharedSettings.StartScale);
                double targetY = SharedSettings.YOffset - (originY * View.Content.Height) * (SharedSettings.CurrentScale - SharedSettings.StartScale);

                // At scale 2 on 400-wide content, the translation is clamped to -400..0, so no gap
                // opens at either edge. The centred target at that scale is -0.5 × 400 × 1 = -200.
                View.Content.TranslationX = Math.Min(0, Math.Max(targetX, -View.Content.Width * (SharedSettings.CurrentScale - 1)));
                View.Content.TranslationY = Math.Min(0, Math.Max(targetY, -View.Content.Height * (SharedSettings.CurrentScale - 1)));

                View.Content.Scale = SharedSettings.CurrentScale;

                await Task.Delay(10);
            }

            // Only the translation needs committing here, because CurrentScale was already updated
            // in each step.
            SharedSettings.XOffset = View.Content.TranslationX;
            SharedSettings.YOffset = View.Content.TranslationY;
        }

        #endregion Private Methods
    }
}
