/*
 * Drags zoomed content with a pan gesture and keeps it within bounds. It stands aside while the
 * shared flags show a pinch or a tracked touch. Started sets IsPanning unless a pinch was stamped
 * under 200 ms ago. Running places the content at the pan's total movement plus the offsets
 * committed earlier. Completed or Canceled commits the resulting translation to XOffset and
 * YOffset, which later pans and zooms start from.
 */
using System;

using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Tools
{
    public class PanTool : IBaseTool
    {
        #region Private Members

        private readonly PanGestureRecognizer _PanGesture;

        private readonly TimeSpan _delayFromPinchToPan = TimeSpan.FromMilliseconds(200);

        #endregion Private Members

        #region Properties

        public int TouchPoints { get => _PanGesture.TouchPoints; set { _PanGesture.TouchPoints = value; } }

        /// <summary>
        /// When true, pans go ahead even while the touch tool reports IsTouching; an active pinch
        /// still blocks them.
        /// </summary>
        public bool IgnoreTouch { get; set; } = false;

        public ContentView View { get; set; }

        public ISharedToolSettings SharedSettings { get; }

        #endregion Properties

        #region Constructors

        public PanTool(ISharedToolSettings sharedSettings)
        {
            SharedSettings = sharedSettings;

            _PanGesture = new PanGestureRecognizer();
            _PanGesture.PanUpdated += OnPanUpdated;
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
                view.GestureRecognizers.Add(_PanGesture);

                View = view;
            }
        }

        public void Deregister()
        {
            // Clearing the flag stops a pan cut off here from suppressing events in the touch
            // tool.
            SharedSettings.IsPanning = false;

            if (View != null)
            {
                View.GestureRecognizers.Remove(_PanGesture);
            }
        }

        #endregion Public Methods

        #region Event Handlers

        /// <summary>
        /// Handles changes done to the Pan gesture. 
        /// </summary>
        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (View == null)
            {
                return;
            }

            if (SharedSettings.IsPinching || (!IgnoreTouch && SharedSettings.IsTouching))
            {
                return;
            }

            // Unzoomed content (scale exactly 1) is never panned.
            if (View.Content.Scale == 1)
            {
                return;
            }

            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    {
                        if(PreventPanWhenReleasingPinch())
                        {
                            return;
                        }
                        SharedSettings.IsPanning = true;

                        break;
                    }
                case GestureStatus.Running:
                    {
                        if (!SharedSettings.IsPanning) { return; }

                        // TotalX is cumulative since the pan started, so it is added to the offset
                        // from the last commit, not to the current translation.
                        var renderedX = (e.TotalX * View.Scale) + SharedSettings.XOffset;
                        var renderedY = (e.TotalY * View.Scale) + SharedSettings.YOffset;

                        // The translation is clamped between 0 and minus the overflow past the
                        // page. For example, content 400 wide at scale 2 on a 400-wide page can
                        // move from 0 to -400.
                        View.Content.TranslationX = Math.Max(Math.Min(0, renderedX), -Math.Abs((View.Content.Width * View.Content.Scale) - Xamarin.Forms.Application.Current.MainPage.Width));
                        View.Content.TranslationY = Math.Max(Math.Min(0, renderedY), -Math.Abs((View.Content.Height * View.Content.Scale) - Xamarin.Forms.Application.Current.MainPage.Height));

                        break;
                    }
                case GestureStatus.Completed:
                case GestureStatus.Canceled:
                    {
                        if (!SharedSettings.IsPanning) { return; }

                        SharedSettings.IsPanning = false;

                        // Store the translation applied during the pan
                        SharedSettings.XOffset = View.Content.TranslationX;
                        SharedSettings.YOffset = View.Content.TranslationY;

                        break;
                    }
            }
        }
        #endregion Event Handlers

        #region Private Methods
        /// <summary>
        /// Returns true when a pinch stamped TimeStamp under 200 ms ago, e.g. 150 ms gives true and
        /// 250 ms gives false. Once the window has passed, the stamp is cleared, so later checks
        /// skip the subtraction.
        /// </summary>
        private bool PreventPanWhenReleasingPinch()
        {
            bool wasLastActionPinch = false;
            if (SharedSettings.TimeStamp != null)
            {
                var delayFromLastPinch = DateTime.Now - SharedSettings.TimeStamp;
                wasLastActionPinch = delayFromLastPinch < _delayFromPinchToPan;
                if (!wasLastActionPinch)
                {
                    SharedSettings.TimeStamp = null;
                }
            }
            
            return wasLastActionPinch;
        }
        #endregion Private Methods
    }
}
