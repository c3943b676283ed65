/*
 * Lets the user zoom the wrapped content by pinching or double tapping, and move it by panning
 * once zoomed in. All three gesture handlers share the scale and the stored offsets, which hold
 * the translation at the end of the last finished gesture, and each new gesture computes from
 * them. The two flags keep pinch and pan from running together. A pan that starts within 200 ms of
 * the last pinch event is ignored. Scaling uses a top-left anchor, and translation is kept between
 * zero and minus the extra scaled size.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Controls
{
    public class PinchZoom : ContentView
    {
        /// <summary>
        /// Scale built up across pinches and double taps; pinching never lets it drop below 1.
        /// </summary>
        double _currentScale = 1;
        double _startScale = 1;
        double _xOffset = 0;
        double _yOffset = 0;
        DateTime? _timestamp;
        readonly TimeSpan _delayFromPinchToPan = TimeSpan.FromMilliseconds(200);

        bool _IsPanning = false;
        bool _IsPinching = false;
        Point _PinchStart;


        public PinchZoom()
        {
            PinchGestureRecognizer pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);

            var panGesture = new PanGestureRecognizer();

            panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGesture);

            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            tapGesture.Tapped += DoubleTapped;
            GestureRecognizers.Add(tapGesture);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (_IsPanning)
                return;

            if (e.Status == GestureStatus.Started)
            {
                _IsPinching = true;
                _PinchStart = e.ScaleOrigin;
                _startScale = Content.Scale;
                // With the anchor at the top-left, scaling grows the content right and down, so
                // the translation below alone decides which point stays under the fingers.
                Content.AnchorX = 0;
                Content.AnchorY = 0;
                _timestamp = DateTime.Now;
            }

            if (e.Status == GestureStatus.Running)
            {
                if (!_IsPinching)
                    return;

                // e.Scale is the change since the previous update; its excess over 1 is weighted
                // by the start scale, so from scale 2 an update of 1.05 adds 0.1.
                _currentScale += (e.Scale - 1) * _startScale;
                _currentScale = Math.Max(1, _currentScale);

                double renderedX = Content.X + _xOffset;
                double deltaX = renderedX / Width;
                double deltaWidth = Width / (Content.Width * _startScale);
                // ScaleOrigin is a fraction of the view; subtracting the rendered offset as a
                // fraction and rescaling by the start scale gives the pinch point as a fraction of
                // the content.
                double originX = (_PinchStart.X - deltaX) * deltaWidth;

                double renderedY = Content.Y + _yOffset;
                double deltaY = renderedY / Height;
                double deltaHeight = Height / (Content.Height * _startScale);
                double originY = (_PinchStart.Y - deltaY) * deltaHeight;

                double targetX = _xOffset - (originX * Content.Width) * (_currentScale - _startScale);
                double targetY = _yOffset - (originY * Content.Height) * (_currentScale - _startScale);
                // Shifting by the origin times the scale gain keeps the pinch point still; the
                // clamp keeps translation between -Width*(scale-1) and 0, e.g. -100 to 0 for width
                // 100 at scale 2, so no edge is pulled inside the view.
                Content.TranslationX = Math.Min(0, Math.Max(targetX, -Content.Width * (_currentScale - 1)));
                Content.TranslationY = Math.Min(0, Math.Max(targetY, -Content.Height * (_currentScale - 1)));
                Content.Scale = _currentScale;

                _timestamp = DateTime.Now;
            }

            if (e.Status == GestureStatus.Completed)
            {
                if (!_IsPinching)
                    return;

                _IsPinching = false;
                _xOffset = Content.TranslationX;
                _yOffset = Content.TranslationY;
                _timestamp = DateTime.Now;
            }
        }
        
        bool PreventPanWhenReleasingPinch()
        {
            bool preventPan = false;

            // A pan starting less than 200 ms after the last pinch event is refused; once that
            // window has passed the timestamp is cleared, so later pans skip the check.
            if (_timestamp.HasValue)
            {
                TimeSpan? delay = DateTime.Now - _timestamp;
                preventPan = delay < _delayFromPinchToPan;
                if (!preventPan)
                    _timestamp = null;
            }

            return preventPan;
        }


        public void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (_IsPinching)
                return;

            //don't bother panning if we are not zoomed.
            if (Content.Scale == 1)
                return;

            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    if (PreventPanWhenReleasingPinch())
                        return;

                    _IsPanning = true;
                    break;
                case GestureStatus.Running:
                    {
                        if (!_IsPanning)
                            return;

                        // Total movement since the pan began is added to the offset saved at the
                        // end of the last gesture, so each pan continues from where the previous
                        // gesture left the content.
                        double computedX = e.TotalX * Scale + _xOffset;
                        double computedY = e.TotalY * Scale + _yOffset;

                        //Clamping: make sure that we never overscroll in X or Y way larger than only one side of the image.
                        Content.TranslationX = Math.Max(Math.Min(0, computedX),-Math.Abs(Content.Width * Content.Scale - Application.Current.MainPage.Width));
                        // The lower bound is the gap between the scaled content size and the main
                        // page size, e.g. width 400 at scale 2 on a 400-wide page allows down to
                        // -400.
                        Content.TranslationY = Math.Max(Math.Min(0, computedY), -Math.Abs(Content.Height * Content.Scale - Application.Current.MainPage.Height));
                        break;
                    }
                case GestureStatus.Completed:
                    if (!_IsPanning)
                        return;

                    _IsPanning = false;
                    _xOffset = Content.TranslationX;
                    _yOffset = Content.TranslationY;
                    break;
            }
        }


        public async void DoubleTapped(object sender, EventArgs e)
        {
            //this is not quite what you may expect as it starts at current zoom then returns to normal.
            double multiplicator = Math.Pow(2, 0.1);
            _startScale = Content.Scale;
            Content.AnchorX = 0;
            Content.AnchorY = 0;

            // Ten steps of 2^0.1 double the scale in all, e.g. 1 to 2, with a 10 ms pause between
            // steps, each step zooming about the view's centre (origin 0.5).
            for (int i = 0; i < 10; i++)
            {
                _currentScale *= multiplicator;

                double renderedX = Content.X + _xOffset;
                double deltaX = renderedX / Width;
                double deltaWidth = Width / (Content.Width * _startScale);
                var originX = (0.5 - deltaX) * deltaWidth;

                var renderedY = Content.Y + _yOffset;
                var deltaY = renderedY / Height;
                var deltaHeight = Height / (Content.Height * _startScale);
                var originY = (0.5 - deltaY) * deltaHeight;

                var targetX = _xOffset - (originX * Content.Width) * (_currentScale - _startScale);
                var targetY = _yOffset - (originY * Content.Height) * (_currentScale - _startScale);
                Content.TranslationX = Math.Min(0, Math.Max(targetX, -Content.Width * (_currentScale - 1)));
                Content.TranslationY = Math.Min(0, Math.Max(targetY, -Content.Height * (_currentScale - 1)));
                Content.Scale = _currentScale;

                await Task.Delay(10);
            }

            _xOffset = Content.TranslationX;
            _yOffset = Content.TranslationY;
        }
    }
}
