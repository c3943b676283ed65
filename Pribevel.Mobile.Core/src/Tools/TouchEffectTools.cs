/*
 * Tracks each finger reported by a TouchEffect by its Id and adds to each event its start
 * location, previous location and whether it moved 10 or more. Events are forwarded to
 * TouchActions subscribers only while at most one finger is down. With two fingers and
 * AllowPinchToZoom, the tool runs its own pinch zoom: once the finger spacing changes by more than
 * 10, it scales the content by the spacing ratio around a normalised centre. When the finger count
 * leaves two, it ends the pinch, commits the translation and stamps TimeStamp. IsTouching is
 * refreshed after every event.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Pribevel.Mobile.Core.Effects;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Tools
{
    /// <summary>
    /// Follows one finger by its Id, remembering where it came down and its latest event.
    /// </summary>
    public class TouchEffectTrack
    {
        #region Private members

        private const double MOVE_TOLERANCE = 10;

        #endregion Private members

        #region Properties

        public long Id { get; set; }
        public Point StartLocation { get; set; }
        public TouchActionEventArgs LastArg { get; set; }

        #endregion Properties

        #region Constructor

        public TouchEffectTrack(TouchActionEventArgs args)
        {
            Id = args.Id;
            StartLocation = args.Location;
            LastArg = args;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Fills in the start location, previous location and tolerance on the incoming event
        /// itself, so subscribers receive them. Events for another Id are left untouched.
        /// </summary>
        public void ProcessTouchEvent(TouchActionEventArgs args)
        {
            if (args.Id != Id)
            {
                return;
            }

            args.StartLocation = StartLocation;
            // Must be read before CheckBeyondTolerance replaces LastArg, or LastLocation would
            // equal the current location.
            args.LastLocation = LastArg.Location;
            // True when the finger has moved 10 or more from its start, or has lifted or left.
            args.BeyondTolerance = CheckBeyondTolerance(args);
        }

        /// <summary>
        /// Uses straight-line distance from the start: start (0,0) and now (6,8) is exactly 10, so
        /// the finger counts as beyond.
        /// </summary>
        private bool CheckBeyondTolerance(TouchActionEventArgs args)
        {
            bool isBeyondTolerance = false;

            if (args.Type == TouchActionType.Cancelled ||
               args.Type == TouchActionType.Exited ||
               args.Type == TouchActionType.Released)
            {
                isBeyondTolerance = true;
            }
            else
            {
                double startX = StartLocation.X;
                double startY = StartLocation.Y;
                double endX = args.Location.X;
                double endY = args.Location.Y;

                if (Math.Sqrt(Math.Pow(startX - endX, 2) + Math.Pow(startY - endY, 2)) >= MOVE_TOLERANCE)
                {
                    isBeyondTolerance = true;
                }
            }

            // Storing the event here gives the next event its LastLocation and lets the pinch code
            // read each finger's latest position.
            LastArg = args;

            return isBeyondTolerance;
        }
        #endregion Methods
    }

    public class TouchEffectTool : IBaseTool
    {
        #region Public Events

        // Setup a TouchActions EventHandler
        public event TouchActionsEventHandler TouchActions;

        #endregion Public Events

        #region Properties

        /// <summary>
        /// Off by default, so two tracked fingers end any pinch rather than zoom.
        /// </summary>
        public bool AllowPinchToZoom { get; set; }

        /// <summary>
        /// When false, only a single finger counts as touching, and a second finger that ends
        /// pinching clears all tracking.
        /// </summary>
        public bool AllowMultiTouch { get; set; } = true;

        // A list of finger touch events
        private readonly ConcurrentDictionary<long, TouchEffectTrack> _TouchEvents = new ConcurrentDictionary<long, TouchEffectTrack>();

        // Touch effect
        private readonly TouchEffect _TouchEffect;

        public ContentView View { get; set; }

        public ISharedToolSettings SharedSettings { get; }

        #endregion Properties

        #region Private Members
        private const double MOVE_TOLERANCE = 10;

        private readonly double _MinZoom = 1;
        private readonly double _MaxZoom = 500;

        /// <summary>
        /// Zoom centre as a 0..1 fraction of the view, fixed when a pinch starts.
        /// </summary>
        private Point _zoomPointNormal = Point.Zero;

        /// <summary>
        /// For each finger, A is the baseline location and B is the latest location that moved the
        /// spacing past the tolerance; a zoom step compares the two pairs.
        /// </summary>
        private (Point? A, Point? B) _pinchPointA = (null, null);
        private (Point? A, Point? B) _pinchPointB = (null, null);

        #endregion Private Members

        #region Constructor

        public TouchEffectTool(ISharedToolSettings sharedSettings)
        {
            SharedSettings = sharedSettings;

            _TouchEffect = new TouchEffect() { MarkEventsAsHandled = false, Capture = true };
            _TouchEffect.TouchAction += OnTouchAction;
        }

        #endregion Constructor

        #region Methods

        public void Register(ContentView view = null)
        {
            Deregister();

            if (view == null)
            {
                view = View;
            }

            if (view != null)
            {
                // Add touch effect to the view
                view.Effects.Add(_TouchEffect);

                View = view;
            }
        }

        public void Deregister()
        {
            SharedSettings.IsTouching = false;

            if (View != null)
            {
                // Remove touch effects from the view
                View.Effects.Remove(_TouchEffect);
            }
        }

        #endregion Methods

        #region Event Handlers

        // Handle the finger touch events
        void OnTouchAction(object sender, TouchActionEventArgs args)
        {
            // Events are passed on only while neither a pinch nor a pan is active.
            bool invoke = !SharedSettings.IsPinching && !SharedSettings.IsPanning;
            TouchActionEventArgs[] arguments = null;

            switch (args.Type)
            {
                case TouchActionType.Released:
                case TouchActionType.Exited:
                case TouchActionType.Cancelled:

                    // Releases of an untracked Id are dropped. A tracked finger is removed after
                    // processing, so the count checked before raising the event already excludes
                    // it: lifting one of two fingers raises the release with one finger left.
                    if (_TouchEvents.TryGetValue(args.Id, out TouchEffectTrack releasedTrack))
                    {
                        releasedTrack.ProcessTouchEvent(args);

                        if (invoke) { arguments = new[] { args }; }
                        _TouchEvents.TryRemove(args.Id, out _);
                    }
                    break;

                case TouchActionType.Entered:
                case TouchActionType.Pressed:

                    // A repeat Pressed or Entered for an Id already tracked is ignored.
                    if (!_TouchEvents.TryGetValue(args.Id, out TouchEffectTrack pressedTrack))
                    {
                        pressedTrack = new TouchEffectTrack(args);
                        // On a track's own first event, the start and last locations both equal
                        // this one, and BeyondTolerance is false.
                        pressedTrack.ProcessTouchEvent(args);

                        _TouchEvents.TryAdd(args.Id, pressedTrack);

                        if (invoke) { arguments = new[] { args }; }
                    }
                    break;

                case TouchActionType.Moved:

                    if (_TouchEvents.TryGetValue(args.Id, out TouchEffectTrack movedTrack))
                    {
                        movedTrack.ProcessTouchEvent(args);

                        if (invoke) { arguments = new[] { args }; }
                    }
                    break;
            }

            // create a new array each time as events can be unsubscribed at any time
            if (invoke && arguments != null && _TouchEvents.Count <= 1) { TouchActions?.Invoke(this, arguments); }
            // Runs after the dictionary is up to date, so the pinch code sees the current finger
            // count and positions.
            HandleMultiTouch();

            // Two fingers with AllowMultiTouch false gives false, which lets the pan and pinch
            // recognizers act.
            SharedSettings.IsTouching = AllowMultiTouch ? (_TouchEvents.Count > 0) : (_TouchEvents.Count == 1);
        }
        #endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// Handles the multi touch.
        /// </summary>
        private void HandleMultiTouch()
        {
            // With one finger or none, this branch is entered only if a pinch is still flagged,
            // and the else branch then ends it.
            if (_TouchEvents.Count > 1 || SharedSettings.IsPinching)
            {
                // On multi touch
                if (AllowPinchToZoom && (_TouchEvents.Count == 2))
                {
                    var pointA = _TouchEvents.Select(p => p.Value.LastArg).FirstOrDefault();
                    var pointB = _TouchEvents.Select(p => p.Value.LastArg).LastOrDefault();

                    // Baselines are set once, from the first two-finger event or from the previous
                    // step's end points.
                    if (!_pinchPointA.A.HasValue) { _pinchPointA.A = pointA.Location; }
                    if (!_pinchPointB.A.HasValue) { _pinchPointB.A = pointB.Location; }

                    Point vector1 = CreateVectorPoint(_pinchPointB.A.Value, _pinchPointA.A.Value);
                    Point vector2 = CreateVectorPoint(pointB.Location, pointA.Location);

                    double vectorLength = CalculateMagnitude(vector1);
                    // Baseline spacing 100 and current spacing 115 differ by 15, which is over 10,
                    // so the current locations become the step's end points.
                    if (Math.Abs(CalculateMagnitude(vector2) - vectorLength) > MOVE_TOLERANCE)
                    {
                        _pinchPointA.B = pointA.Location;
                        _pinchPointB.B = pointB.Location;
                    }

                    // Distinct points in both pairs keep the spacing above zero, so the scale
                    // ratio stays defined.
                    if (_pinchPointA.A.HasValue && _pinchPointB.A.HasValue && _pinchPointA.B.HasValue && _pinchPointB.B.HasValue &&
                        (_pinchPointA.B != _pinchPointB.B) && (_pinchPointA.A != _pinchPointB.A))
                    {
                        // Do zoom
                        ProcessPinchToZoom(pointA, pointB);

                        // Reset Points
                        _pinchPointA = (_pinchPointA.B, null);
                        // The step's end points become the next baseline, so each step scales by
                        // the change since the previous step.
                        _pinchPointB = (_pinchPointB.B, null);
                    }
                }
                else
                {
                    // Reset Points
                    _pinchPointA = (null, null);
                    // A pinch ends when there are not exactly two fingers or pinch zoom is off.
                    _pinchPointB = (null, null);

                    // Exceeding touches or no more AllowPinchToZoom
                    SharedSettings.IsPinching = false;

                    // Store the translation delta's of the wrapped view
                    SharedSettings.XOffset = View.Content.TranslationX;
                    // Committing the translation lets the next pan or pinch continue from where
                    // the content now sits.
                    SharedSettings.YOffset = View.Content.TranslationY;
                    // The stamp makes PanTool ignore a pan that starts within 200 ms.
                    SharedSettings.TimeStamp = DateTime.Now;

                    if (!AllowMultiTouch)
                    {
                        _TouchEvents.Clear();
                    }
                }
            }
        }

        private Point CreateVectorPoint(Point point1, Point point2)
        {
            return new Point(point2.X - point1.X, point2.Y - point1.Y);
        }

        /// <summary>
        /// The first qualifying step only starts the pinch and fixes its centre; each later step
        /// applies the spacing ratio.
        /// </summary>
        private void ProcessPinchToZoom(TouchActionEventArgs pointA, TouchActionEventArgs pointB)
        {
            // Create vectors from the multitouch coordinates
            var vectorNormalisedStart = new Point(_pinchPointB.A.Value.X - _pinchPointA.A.Value.X, _pinchPointB.A.Value.Y - _pinchPointA.A.Value.Y);
            var vectorNormalisedEnd = new Point(_pinchPointB.B.Value.X - _pinchPointA.B.Value.X, _pinchPointB.B.Value.Y - _pinchPointA.B.Value.Y);

            // Calculate the distance between the coordinates (vector lengths)
            double magnitudeStart = CalculateMagnitude(vectorNormalisedStart);
            double magnitudeEnd = CalculateMagnitude(vectorNormalisedEnd);

            // Calculate the scale factor between the multitouches
            double pinchDelta = magnitudeEnd / magnitudeStart;

            // Starting also clears IsPanning, so a running pan stops applying its movement.
            if (!SharedSettings.IsPinching)
            {
                SharedSettings.IsPinching = true;
                SharedSettings.IsPanning = false;

                // Zoom based on center between finger coordinates (not on destination multitouch coordinates as this causes a more unexpected zooming location)
                var zoomPoint = new Point((_pinchPointA.B.Value.X + _pinchPointB.B.Value.X) / 2, (_pinchPointA.B.Value.Y + _pinchPointB.B.Value.Y) / 2);
                // Normalised with the offsets and scale from before this pinch, since the content
                // has not been changed yet.
                _zoomPointNormal = GetNormalisedPoint(zoomPoint);

                // Scale the element according to the pinch gesture
                SharedSettings.StartScale = View.Content.Scale;

                // Set start AnchorX and AnchorY for a more realistic zooming experience
                View.Content.AnchorX = 0;
                View.Content.AnchorY = 0;
                SharedSettings.TimeStamp = DateTime.Now;
            }
            else
            {
                // A zero baseline spacing gives NaN or infinity, and the step is skipped. Example:
                // CurrentScale 2, StartScale 2 and ratio 1.1 give 2 + 0.1 × 2 = 2.2, then clamped
                // to 1..500.
                if (!(double.IsNaN(pinchDelta) || double.IsInfinity(pinchDelta)))
                {
                    // Calculate new scale factor
                    double newScale = SharedSettings.CurrentScale + ((pinchDelta - 1) * SharedSettings.StartScale);

                    // Clamp the new scale
                    double clampedScale = Math.Min(_MaxZoom, Math.Max(_MinZoom, newScale));

                    // Update current scale
                    SharedSettings.CurrentScale = clampedScale;

                    // Calculate new offsets according to anchor coordinates
                    // Determine the absolute origin of the content
                    double renderedX = View.Content.X + SharedSettings.XOffset;
                    double deltaX = renderedX / View.Width;
                    double deltaWidth = View.Width / (View.Content.Width * SharedSettings.StartScale);
                    // Fraction of the content width under the zoom centre: view and content 400
                    // wide at X 0, offset 0, StartScale 1 and centre 0.25 gives 0.25.
                    double originX = (_zoomPointNormal.X - deltaX) * deltaWidth;

                    double renderedY = View.Content.Y + SharedSettings.YOffset;
                    double deltaY = renderedY / View.Height;
                    double deltaHeight = View.Height / (View.Content.Height * SharedSettings.StartScale);
                    double originY = (_zoomPointNormal.Y - deltaY) * deltaHeight;

                    // Calculate offsets to keep content centered
                    double targetX = SharedSettings.XOffset - (originX * View.Content.Width) * (SharedSettings.CurrentScale - SharedSettings.StartScale);
                    double targetY = SharedSettings.YOffset - (originY * View.Content.Height) * (SharedSettings.CurrentScale - SharedSettings.StartScale);

                    // Apply translated values to offsets, but keep the content on the visible area
                    View.Content.TranslationX = Math.Min(0, Math.Max(targetX, -View.Content.Width * (SharedSettings.CurrentScale - 1)));
                    // Continuing that example at scale 1.5, the target is -0.25 × 400 × 0.5 = -50,
                    // inside -200..0, so the point at 100 stays at 100 (100 × 1.5 - 50).
                    View.Content.TranslationY = Math.Min(0, Math.Max(targetY, -View.Content.Height * (SharedSettings.CurrentScale - 1)));

                    // Apply scale
                    View.Content.Scale = SharedSettings.CurrentScale;
                    SharedSettings.TimeStamp = DateTime.Now;
                }
            }
        }

        private double CalculateMagnitude(Point point)
        {
            return Math.Sqrt(Math.Pow(point.X, 2) + Math.Pow(point.Y, 2));
        }

        /// <summary>
        /// Example: a 400-wide view, XOffset -200, CurrentScale 2 and touch X 100 give (100 + 200)
        /// / 2 = 150, then 150 / 400 = 0.375.
        /// </summary>
        private Point GetNormalisedPoint(Point point)
        {
            double translatedX = (point.X - SharedSettings.XOffset) / SharedSettings.CurrentScale;
            double translatedY = (point.Y - SharedSettings.YOffset) / SharedSettings.CurrentScale;

            // Calculate the position truly relative
            float scaledStartX = (float)(View.Width * translatedX / View.Width);
            // Multiplying and dividing by the same size leaves the translated value, rounded to
            // float.
            float scaledStartY = (float)(View.Height * translatedY / View.Height);

            // Normalize the point between 0 and 1
            return new Point(scaledStartX / View.Width, scaledStartY / View.Height);
        }
        #endregion Private Methods
    }
}
