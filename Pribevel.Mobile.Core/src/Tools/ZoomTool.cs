/*
 * Zooms content with a pinch gesture recognizer around the point where the pinch began, and does
 * nothing while the touch tool reports a tracked touch. Started sets IsPinching, clears IsPanning,
 * and records StartScale, the origin and top-left anchors. Running adds each update's scale change
 * to CurrentScale and recomputes a clamped translation from the committed offsets. Completed or
 * Canceled commits the translation to XOffset and YOffset. Each phase stamps TimeStamp, which
 * PanTool uses to ignore a pan within 200 ms.
 */
using System;

using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Tools
{
    public class ZoomTool : IBaseTool
    {
        #region Private Members

        private readonly PinchGestureRecognizer _PinchGesture;
        /// <summary>
        /// Only a lower bound on scale applies here; there is no upper limit.
        /// </summary>
        private readonly double _MinZoom = 1;

        /// <summary>
        /// The pinch's ScaleOrigin, which Xamarin.Forms gives as fractions of the element's size,
        /// so it serves directly as a normalised zoom centre.
        /// </summary>
        private Point _PinchStart;

        #endregion Private Members

        #region Properties

        public ContentView View { get; set; }

        public ISharedToolSettings SharedSettings { get; }

        #endregion Properties

        #region Constructors

        public ZoomTool(ISharedToolSettings sharedSettings)
        {
            SharedSettings = sharedSettings;

            _PinchGesture = new PinchGestureRecognizer();
            _PinchGesture.PinchUpdated += OnPinchUpdated;
        }

        #endregion Constructors

        #region Public Methods

        public void Register(ContentView view = null)
        {
            Deregister();

            if (view == null)
            {
                view = View;
            }

            if (view != null)
            {
                view.GestureRecognizers.Add(_PinchGesture);

                View = view;
            }
        }

        public void Deregister()
        {
            // Clearing the flag stops a pinch cut off here from blocking the pan and touch tools.
            SharedSettings.IsPinching = false;

            if (View != null)
            {
                View.GestureRecognizers.Remove(_PinchGesture);
            }
        }
        #endregion Public Methods

        #region Event Handlers

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (View == null)
            {
                return;
            }

            // With two fingers, the touch tool sets IsTouching only when it allows multi-touch, so
            // that setting decides which tool handles the pinch.
            if (SharedSettings.IsTouching)
            {
                return;
            }

            // Handle the pinch gesture
            // Store the start point of the pinch as pinch origin
            if (e.Status == GestureStatus.Started)
            {
                SharedSettings.IsPinching = true;
                SharedSettings.IsPanning = false;
                _PinchStart = e.ScaleOrigin;

                // Store the current scale factor applied to the wrapped user interface element,
                // and zero the components for the center point of the translate transform.
                SharedSettings.StartScale = View.Content.Scale;

                View.Content.AnchorX = 0;
                View.Content.AnchorY = 0;
                SharedSettings.TimeStamp = DateTime.Now;
            }

            // Running method
            if (e.Status == GestureStatus.Running)
            {
                // A Running update with no Started before it, or after the touch tool ended the
                // pinch, is ignored.
                if (!SharedSettings.IsPinching) { return; }

                // Update new scale factor
                SharedSettings.CurrentScale += (e.Scale - 1) * SharedSettings.StartScale;
                // Example: StartScale 1, CurrentScale 1 and an update Scale of 1.05 give 1.05;
                // anything below 1 is held at 1.
                SharedSettings.CurrentScale = Math.Max(_MinZoom, SharedSettings.CurrentScale);

                // Calculate new offsets according to anchor coordinates
                // Determine the absolute origin of the content
                double renderedX = View.Content.X + SharedSettings.XOffset;
                double deltaX = renderedX / View.Width;
                double deltaWidth = View.Width / (View.Content.Width * SharedSettings.StartScale);
                // Fraction of the content width under the pinch origin, corrected for the
                // content's committed offset and StartScale.
                double originX = (_PinchStart.X - deltaX) * deltaWidth;

                double renderedY = View.Content.Y + SharedSettings.YOffset;
                double deltaY = renderedY / View.Height;
                double deltaHeight = View.Height / (View.Content.Height * SharedSettings.StartScale);
                double originY = (_PinchStart.Y - deltaY) * deltaHeight;

                // Calculate offsets to keep content centered
                double targetX = SharedSettings.XOffset - (originX * View.Content.Width) * (SharedSettings.CurrentScale - SharedSettings.StartScale);
                double targetY = SharedSettings.YOffset - (originY * View.Content.Height) * (SharedSettings.CurrentScale - SharedSettings.StartScale);

                // Apply translated values to offsets, but keep the content on the visible area
                View.Content.TranslationX = Math.Min(0, Math.Max(targetX, -View.Content.Width * (SharedSettings.CurrentScale - 1)));
                // The translation stays between 0 and minus the overflow, e.g. -200..0 for
                // 400-wide content at scale 1.5, so no gap opens at the edges.
                View.Content.TranslationY = Math.Min(0, Math.Max(targetY, -View.Content.Height * (SharedSettings.CurrentScale - 1)));

                // Apply scale
                View.Content.Scale = SharedSettings.CurrentScale;
                SharedSettings.TimeStamp = DateTime.Now;
            }

            // HandleTouch finished
            if (e.Status == GestureStatus.Completed || e.Status == GestureStatus.Canceled)
            {
                if (!SharedSettings.IsPinching) { return; }

                SharedSettings.IsPinching = false;

                // Store the translation delta's of the wrapped view
                SharedSettings.XOffset = View.Content.TranslationX;
                // The committed offsets are what the next pan or zoom step builds on.
                SharedSettings.YOffset = View.Content.TranslationY;
                SharedSettings.TimeStamp = DateTime.Now;
            }
        }

        #endregion Event Handlers
    }
}
