// Stand-in for Xamarin.Forms.Platform.Android's gesture handling: a renderer's touches become its
// element's tap, pan and pinch gestures (PanGestureRecognizer, PinchGestureRecognizer, taps counted).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Xamarin.Forms;

namespace Xamarin.Forms.Platform.Android
{
    internal class GestureManager
    {
        const double Slop = 8;
        static readonly TimeSpan TapTimeout = TimeSpan.FromMilliseconds(300);

        readonly Dictionary<int, Point> starts = new Dictionary<int, Point>();
        readonly Dictionary<int, Point> points = new Dictionary<int, Point>();
        bool moved, panning, pinching;
        double lastDistance;
        int taps;
        DateTime lastTap;

        /// <summary>
        /// Takes the touch when the element has gestures; the points are in the element's units.
        /// </summary>
        public bool OnTouchEvent(Xamarin.Forms.View view, MotionEvent e, float density)
        {
            if (view == null || view.GestureRecognizers.Count == 0)
                return false;
            var id = e.GetPointerId(e.ActionIndex);
            var point = new Point(e.GetX(e.ActionIndex) / density, e.GetY(e.ActionIndex) / density);
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                case MotionEventActions.PointerDown:
                    if (e.ActionMasked == MotionEventActions.Down)
                    {
                        starts.Clear();
                        points.Clear();
                        moved = false;
                    }
                    starts[id] = points[id] = point;
                    if (points.Count == 2)
                    {
                        EndPan(view, false);
                        moved = pinching = true;
                        lastDistance = Distance();
                        foreach (IPinchGestureController pinch in view.GestureRecognizers.OfType<PinchGestureRecognizer>())
                            pinch.SendPinchStarted(view, Centre(view));
                    }
                    break;
                case MotionEventActions.Move:
                    for (var i = 0; i < e.PointerCount; i++)
                        points[e.GetPointerId(i)] = new Point(e.GetX(i) / density, e.GetY(i) / density);
                    if (pinching && points.Count == 2)
                    {
                        var distance = Distance();
                        if (lastDistance > 0 && distance > 0)
                            foreach (IPinchGestureController pinch in view.GestureRecognizers.OfType<PinchGestureRecognizer>())
                                pinch.SendPinch(view, distance / lastDistance, Centre(view));
                        lastDistance = distance;
                    }
                    else if (!pinching && starts.TryGetValue(id, out var start))
                    {
                        double totalX = point.X - start.X, totalY = point.Y - start.Y;
                        if (!panning && Math.Sqrt(totalX * totalX + totalY * totalY) > Slop)
                        {
                            moved = panning = true;
                            // Pan events carry gesture id 0 here every time, unlike Xamarin.Forms,
                            // which gives each pan a fresh id from PanGestureRecognizer.CurrentId.
                            foreach (IPanGestureController pan in Pans(view))
                                pan.SendPanStarted(view, 0);
                        }
                        if (panning)
                            foreach (IPanGestureController pan in Pans(view))
                                pan.SendPan(view, totalX, totalY, 0);
                    }
                    break;
                case MotionEventActions.PointerUp:
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    if (pinching)
                    {
                        pinching = false;
                        foreach (IPinchGestureController pinch in view.GestureRecognizers.OfType<PinchGestureRecognizer>())
                            pinch.SendPinchEnded(view);
                    }
                    EndPan(view, e.ActionMasked != MotionEventActions.Cancel);
                    points.Remove(id);
                    starts.Remove(id);
                    if (e.ActionMasked == MotionEventActions.Up && !moved)
                    {
                        taps = DateTime.UtcNow - lastTap < TapTimeout ? taps + 1 : 1;
                        lastTap = DateTime.UtcNow;
                        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired == taps).ToList())
                            tap.SendTapped(view);
                    }
                    break;
            }
            return true;
        }

        IEnumerable<PanGestureRecognizer> Pans(Xamarin.Forms.View view) =>
            view.GestureRecognizers.OfType<PanGestureRecognizer>().Where(p => p.TouchPoints == points.Count).ToList();

        void EndPan(Xamarin.Forms.View view, bool completed)
        {
            if (!panning)
                return;
            panning = false;
            foreach (IPanGestureController pan in view.GestureRecognizers.OfType<PanGestureRecognizer>().ToList())
            {
                if (completed)
                    pan.SendPanCompleted(view, 0);
                else
                    pan.SendPanCanceled(view, 0);
            }
        }

        double Distance()
        {
            var two = points.Values.Take(2).ToList();
            return Math.Sqrt(Math.Pow(two[0].X - two[1].X, 2) + Math.Pow(two[0].Y - two[1].Y, 2));
        }

        // The point between the fingers, as a fraction of the view's size.
        Point Centre(Xamarin.Forms.View view)
        {
            var two = points.Values.Take(2).ToList();
            return new Point((two[0].X + two[1].X) / 2 / Math.Max(1, view.Width), (two[0].Y + two[1].Y) / 2 / Math.Max(1, view.Height));
        }
    }
}
