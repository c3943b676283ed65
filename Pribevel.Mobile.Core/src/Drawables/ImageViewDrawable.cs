/*
 * Renders a multiband image onto a SkiaSharp surface, fitted and centred in the canvas, with
 * optional overlays: a translucent layer image with a grid, a two-point scale ruler with its
 * measured distance, and features drawn as coloured polylines. Image and layer decoding runs as
 * jobs on a single dataflow worker. Each decoded bitmap is swapped in on the main thread, where
 * the previous bitmap is disposed and RefreshRequested is raised. Setters that affect rendering
 * also raise RefreshRequested through the main thread, and a host can respond by calling Draw.
 * Draw records the canvas size and where the bitmap was placed, and GetNormalisedPoint uses those
 * values to map a touch into 0..1 image coordinates, so it needs at least one Draw with a bitmap
 * first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using System.Threading.Tasks.Dataflow;
using Pribevel.Imaging;
using Pribevel.Mobile.Core.Extensions;
using System.Collections.Generic;
using Pribevel.Store.Models;

namespace Pribevel.Mobile.Core.Drawables
{
    public class ImageViewDrawable : IDrawable
    {
        /// <summary>
        /// Radius in canvas pixels of the stroked circle drawn around each point of the selected
        /// feature. Unlike the scale highlight, it does not grow with the drawn image.
        /// </summary>
        private const int FEATUREPOINT_RADIUS = 20;

        /// <summary>
        /// Decoded main image, null until the first decode finishes. It is only replaced inside a
        /// main-thread callback, which disposes the previous bitmap after the swap.
        /// </summary>
        private SKBitmap _Bitmap;
        /// <summary>
        /// Decoded layer image, drawn over the same rectangle as the main image. It is swapped and
        /// disposed on the main thread in the same way as _Bitmap.
        /// </summary>
        private SKBitmap _LayerBitmap;

        /// <summary>
        /// Runs one job at a time, in posting order. Each image or layer reload therefore finishes
        /// its decode before the next one starts.
        /// </summary>
        private readonly ActionBlock<Func<Task>> _Worker;

        private IMultibandImage _Image;
        public IMultibandImage Image
        {
            get => _Image;
            set
            {
                _Image = value;
                // Setting Image only queues a decode. The displayed bitmap and HasContent both
                // change later, when that job's main-thread callback runs.
                OnImageChanged();
            }
        }

        private IMultibandImage _LayerImage;
        public IMultibandImage LayerImage
        {
            get => _LayerImage;
            set
            {
                _LayerImage = value; 
                // The layer job reads LayerImage when it runs, not when it is posted. If several
                // sets are queued, each job decodes whatever value is current at its turn.
                _Worker.Post(UpdateLayerBitmap);
            }
        }

        private bool _ShowLayers;

        /// <summary>
        /// Also gates the grid, because grid lines are drawn only while the layer overlay is shown.
        /// </summary>
        public bool ShowLayer
        {
            get => _ShowLayers; 
            set
            {
                _ShowLayers = value;
                // The setter only queues a refresh on the main thread. The new value is used at
                // the next Draw.
                Device.BeginInvokeOnMainThread(OnRefreshRequested);      
            }
        }

        public bool _ShowGrid;
        public bool ShowGrid
        {
            get => _ShowGrid;
            set
            {
                _ShowGrid = value;
                Device.BeginInvokeOnMainThread(OnRefreshRequested);
            }
        }

        private int? _GridColumns;
        /// <summary>
        /// Number of equal columns the grid splits the image into. Null, 0 or 1 draw no vertical
        /// lines, because the lifted comparison GridColumns &gt; 1 is false for null.
        /// </summary>
        public int? GridColumns 
        {
            get => _GridColumns; 
            set
            {
                _GridColumns = value;
                Device.BeginInvokeOnMainThread(OnRefreshRequested);
            }
        }


        private int? _GridRows;
        public int? GridRows
        {
            get => _GridRows;
            set
            {
                _GridRows = value;
                Device.BeginInvokeOnMainThread(OnRefreshRequested);
            }
        }

        private bool _ShowScale;
        public bool ShowScale
        {
            get => _ShowScale;
            set
            {
                _ShowScale = value;
                Device.BeginInvokeOnMainThread(OnRefreshRequested);
            }
        }

        private Scale _Scale;
        public Scale Scale
        {
            get => _Scale;
            set
            {
                _Scale = value;
                Device.BeginInvokeOnMainThread(OnRefreshRequested);
            }
        }

        /// <summary>
        /// Searched by FeatureTypeId for each feature at draw time. Unlike the other properties,
        /// setting it requests no refresh, so a change shows only at the next Draw that something
        /// else triggers.
        /// </summary>
        public IEnumerable<LocalFeatureTypeModel> FeatureTypes { get; set; }

        private IEnumerable<LocalFeatureModel> _Features;
        public IEnumerable<LocalFeatureModel> Features
        {
            get => _Features;
            set
            {
                _Features = value;      
                Device.BeginInvokeOnMainThread(OnRefreshRequested);
            }
        }

        private Guid? _SelectedFeatureId;
        public Guid? SelectedFeatureId
        {
            get => _SelectedFeatureId;

            set
            {
                // Refresh only on an actual change, so setting the same id again causes no redraw.
                var changed = _SelectedFeatureId != value;
                _SelectedFeatureId = value;

                if (changed)
                {
                    Device.BeginInvokeOnMainThread(OnRefreshRequested);
                }
            }
        }

        /// <summary>
        /// Reads _Bitmap directly, so it needs a decoded image to be in place.
        /// </summary>
        public double ImagePixelWidth => _Bitmap.Width;
        public double ImagePixelHeight => _Bitmap.Height;
        /// <summary>
        /// Uses the on-screen rectangle from the last Draw, which keeps the bitmap's proportions.
        /// Before any Draw with a bitmap it falls back to 1; for example, a 1000x500 rectangle
        /// gives 2.
        /// </summary>
        public double AspectRatio => (_BitmapRect.Width > 0 && _BitmapRect.Height > 0) ?
            _BitmapRect.Width / _BitmapRect.Height : 1;


        /// <summary>
        /// Both fields are set by Draw and read by hit testing, so touch mapping matches the most
        /// recently drawn frame. Until then they stay Empty, which HitTest treats as no hit.
        /// </summary>
        private SKSize _CanvasSize = SKSize.Empty;
        private SKRect _BitmapRect = SKRect.Empty;


        public ImageViewDrawable()
        {
            // Catching inside each job keeps the exception from reaching the ActionBlock. An
            // ActionBlock whose delegate throws faults and stops processing posts.
            async Task Work(Func<Task> function)
            {
                try
                {
                    await function();
                }
                catch (Exception)
                {
                    // A failed job leaves the block running for later jobs.
                }
            }

            _Worker = new ActionBlock<Func<Task>>(Work,
                new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = 1 });
        }



        public event EventHandler RefreshRequested;

        /// <summary>
        /// Set in the image job's main-thread callback. It reflects whether a non-null Image was
        /// set, not whether a bitmap was decoded from it.
        /// </summary>
        public bool HasContent { get; private set; }


        /// <summary>
        /// Paints back to front: black background, fitted image, layer overlay and grid, scale
        /// ruler, then features, so features end up on top. Until a bitmap is decoded, only the
        /// background is drawn.
        /// </summary>
        public void Draw(SKSurface surface, SKImageInfo info)
        {
            var canvas = surface.Canvas;
            _CanvasSize = info.Size;

            canvas.Clear(SKColors.Black);

            if (_Bitmap != null)
            {
                // Recomputed every frame, so a resized canvas or a new bitmap changes both the
                // drawing and later hit tests at once.
                _BitmapRect = BuildBitmapRect(_CanvasSize, _Bitmap);
                canvas.DrawBitmap(_Bitmap, _BitmapRect);

                if (ShowLayer)
                {
                    // The paint's alpha of 64 out of 255 applies to the layer bitmap, so the layer
                    // shows at about a quarter opacity over the image.
                    using var layerPaint = new SKPaint { Color = SKColors.White.WithAlpha(64) };
                    

                    if (_LayerBitmap != null)
                    {
                        canvas.DrawBitmap(_LayerBitmap, _BitmapRect, layerPaint);
                    }

                    if (ShowGrid)
                    {
                        using var gridLinesPaint = new SKPaint();
                        gridLinesPaint.Style = SKPaintStyle.Stroke;
                        gridLinesPaint.Color = SKColors.LightGray;
                        gridLinesPaint.StrokeWidth = 1;
                        gridLinesPaint.StrokeCap = SKStrokeCap.Butt;

                        if (GridColumns > 1)
                        {
                            // Example: width 1000 and 4 columns give spacing 250, with lines at
                            // 250, 500 and 750. The outer edges are not drawn, so N columns need
                            // N-1 lines.
                            var spacing = _BitmapRect.Width / GridColumns.Value;

                            for (int i = 1; i < GridColumns; i++)
                            {
                                canvas.DrawLine(
                                    new SKPoint(_BitmapRect.Left + (i * spacing), _BitmapRect.Top),
                                    new SKPoint(_BitmapRect.Left + (i * spacing), _BitmapRect.Bottom),
                                    gridLinesPaint);
                            }
                        }

                        if (GridRows > 1)
                        {
                            // Same scheme as the columns, along the height.
                            var spacing = _BitmapRect.Height / GridRows.Value;

                            for (int i = 1; i < GridRows; i++)
                            {
                                canvas.DrawLine(
                                    new SKPoint(_BitmapRect.Left, _BitmapRect.Top + (i * spacing)),
                                    new SKPoint(_BitmapRect.Right, _BitmapRect.Top + (i * spacing)),
                                    gridLinesPaint);
                            }
                        }
                    }
                }


                if (ShowScale && Scale != null)
                {
                    using var paintHighlight = new SKPaint
                    {
                        Color = SKColors.Red.WithAlpha(16),
                        Style = SKPaintStyle.Fill
                    };
                    using var paintPointBorder = new SKPaint
                    {
                        Color = SKColors.Red,
                        Style = SKPaintStyle.Fill
                    };
                    using var paintPoint = new SKPaint
                    {
                        Color = SKColors.White,
                        Style = SKPaintStyle.Fill
                    };
                    using var paintLine = new SKPaint
                    {
                        Color = SKColors.Red,
                        Style = SKPaintStyle.Fill,
                        StrokeWidth = 2
                    };
                    using var paintText = new SKPaint
                    {
                        Color = SKColors.White,
                        Style = SKPaintStyle.Fill
                    };

                    // Draws a red disc of radius PointRadius + PointBorderThickness under a white
                    // dot, which leaves a red ring. A movable point also gets a faint red
                    // highlight whose size follows the drawn image.
                    void DrawScalePoint(ScalePoint workingPoint)
                    {
                        if (workingPoint != null)
                        {
                            var skPoint = workingPoint.ToSKPoint(_BitmapRect);

                            if (workingPoint.CanMove)
                            {
                                // The radius is NormalisedHighlightRadius times the rectangle's
                                // diagonal; a 600x800 rectangle has a diagonal of 1000, giving 25
                                // pixels.
                                var r = ScalePoint.NormalisedHighlightRadius * Math.Sqrt(Math.Pow(_BitmapRect.Width, 2) + Math.Pow(_BitmapRect.Height, 2));
                                canvas.DrawCircle(skPoint, (float)r, paintHighlight);
                            }

                            canvas.DrawCircle(skPoint, ScalePoint.PointRadius + ScalePoint.PointBorderThickness, paintPointBorder);
                            canvas.DrawCircle(skPoint, ScalePoint.PointRadius, paintPoint);
                        }
                    }

                    // Draws nothing unless both ends exist.
                    void DrawScaleLineAndText(ScalePoint scalePoint1, ScalePoint scalePoint2)
                    {
                        if (scalePoint1 != null && scalePoint2 != null)
                        {
                            var skPoint1 = scalePoint1.ToSKPoint(_BitmapRect);
                            var skPoint2 = scalePoint2.ToSKPoint(_BitmapRect);
                            var skMidpoint = scalePoint1.CalculateMidpointTo(scalePoint2).ToSKPoint(_BitmapRect);
                            var skDistance = scalePoint1.CalculateRealWorldDistanceTo(scalePoint2);
                            // The label shows the real-world distance with two decimals, so 1.5
                            // reads as 1.50.
                            using var skBlob = SKTextBlob.Create( 
                                $"{skDistance:F2}",
                                new SKFont { Size = 24 });

                            canvas.DrawLine(skPoint1, skPoint2, paintLine);
                            // Subtracting the centre of the blob's bounds places the text's centre
                            // on the line's midpoint, rather than its baseline start.
                            canvas.DrawText(skBlob, skMidpoint.X - skBlob.Bounds.MidX, skMidpoint.Y - skBlob.Bounds.MidY, paintText);
                        }
                    }

                    // The points are drawn first, so the line and label lie over the point
                    // markers.
                    DrawScalePoint(Scale.Point1);
                    DrawScalePoint(Scale.Point2);
                    DrawScaleLineAndText(Scale.Point1, Scale.Point2);
                }

                // The comparison with true skips a null sequence and an empty one alike.
                if (Features?.Any() == true)
                {
                    using var paint = new SKPaint();
                    paint.Color = SKColors.Yellow;
                    paint.Style = SKPaintStyle.Stroke;
                    paint.StrokeWidth = 2;

                    foreach (var feature in Features.ToArray())
                    {
                        // A feature whose type is not found, or any feature when FeatureTypes is
                        // null, is not drawn at all.
                        var featureType = FeatureTypes?.FirstOrDefault(ft => ft.FeatureTypeId == feature.FeatureTypeId);

                        if (featureType != null)
                        {
                            var selected = feature.Id == SelectedFeatureId;

                            // The selected feature's lines are yellow. Other features use their
                            // type's colour string, parsed by SKColor.Parse.
                            using var p = new SKPaint
                            {
                                Color = selected ? SKColors.Yellow : SKColor.Parse(featureType.Colour),
                                Style = SKPaintStyle.Fill,
                                StrokeWidth = 2
                            };

                            // Consecutive points are joined in order, so a feature with one point
                            // draws no connecting line.
                            for (var i = 0; i < feature.Points.Count; i++)
                            {
                                var currentPoint = feature.Points[i].ToSKPoint(_BitmapRect);

                                if (i > 0)
                                {
                                    var previousPoint = feature.Points[i - 1].ToSKPoint(_BitmapRect);

                                    canvas.DrawLine(previousPoint, currentPoint, p);
                                }

                                // close point loop
                                if (i == feature.Points.Count - 1 && feature.Points[i].Pen == -1)
                                {
                                    // A last point whose Pen is -1 closes the shape back to the
                                    // first point. Otherwise the polyline stays open.
                                    var firstPoint = feature.Points[0].ToSKPoint(_BitmapRect);

                                    canvas.DrawLine(currentPoint, firstPoint, p);
                                }

                                if (selected)
                                {
                                    // Only the selected feature marks its points, each with a
                                    // yellow stroked circle of FEATUREPOINT_RADIUS.
                                    canvas.DrawCircle(currentPoint, FEATUREPOINT_RADIUS, paint);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requests a redraw without changing any state. This is useful after a change that has no
        /// notifying setter, such as FeatureTypes.
        /// </summary>
        public void ForceRefresh()
        {
            Device.BeginInvokeOnMainThread(() => OnRefreshRequested());
        }

        /// <summary>
        /// Returns the point as fractions of the drawn rectangle, or null when it falls outside the
        /// image or nothing has been drawn yet. Example: for the rectangle (0,150)-(1000,650),
        /// canvas point (500,400) gives (0.5, 0.5).
        /// </summary>
        public Point? GetNormalisedPoint(Point point, double maxWidth, double maxHeight, double xOffset = 0, double yOffset = 0, double currentScale = 0)
        {
            if (HitTest(point, maxWidth, maxHeight, xOffset, yOffset, currentScale))
            {
                var skPoint = ConvertPoint(point, maxWidth, maxHeight, xOffset, yOffset, currentScale);
                var normalisedPoint = new Point
                {
                    X = (skPoint.X - _BitmapRect.Left) / _BitmapRect.Width,
                    Y = (skPoint.Y - _BitmapRect.Top) / _BitmapRect.Height
                };

                return normalisedPoint;
            }

            return null;
        }


        private bool HitTest(Point point, double maxWidth, double maxHeight, double xOffset = 0, double yOffset = 0, double currentScale = 0)
        {
            if (_CanvasSize == SKSize.Empty || _BitmapRect == SKRect.Empty) return false;

            var skPoint = ConvertPoint(point, maxWidth, maxHeight, xOffset, yOffset, currentScale);

            return HitTest(skPoint);
        }

        private bool HitTest(SKPoint skPoint)
        {
            // The edges are inclusive, so a tap exactly on the border counts as inside and
            // normalises to exactly 0 or 1.
            bool x = skPoint.X >= _BitmapRect.Left && skPoint.X <= _BitmapRect.Left + _BitmapRect.Width;
            bool y = skPoint.Y >= _BitmapRect.Top && skPoint.Y <= _BitmapRect.Top + _BitmapRect.Height;

            return x && y;
        }

        /// <summary>
        /// Undoes the view's pan and zoom, then rescales from view units to canvas pixels. Example:
        /// point (300,200) with offsets (100,0) and scale 2 becomes (100,100); with a 500-wide view
        /// and a 1000-wide canvas, x becomes 200.
        /// </summary>
        private SKPoint ConvertPoint(Point point, double maxWidth, double maxHeight, double xOffset, double yOffset, double currentScale)
        {
            var tappedPointX = (point.X - xOffset) / currentScale;
            var tappedPointY = (point.Y - yOffset) / currentScale;

            float x = (float)((_CanvasSize.Width * tappedPointX) / maxWidth);
            float y = (float)((_CanvasSize.Height * tappedPointY) / maxHeight);

            return new SKPoint(x, y);
        }

        private void OnImageChanged()
        {
            _Worker.Post(async () =>
            {
                // The old bitmap stays until the new one is decoded; it is swapped and released
                // on the main thread, so a running draw never sees it disposed.
                var image = Image;
                SKBitmap bitmap = null;

                // A null Image skips decoding and leaves bitmap null, which clears the display
                // once it is swapped in.
                if (image != null)
                {
                    bitmap = await ReadImage(image);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    var oldBitmap = _Bitmap;
                    _Bitmap = bitmap;
                    HasContent = image != null;
                    oldBitmap?.Dispose();
                    OnRefreshRequested();
                });
            });
        }

        /// <summary>
        /// Mirrors the image job for the layer: decode on the worker, then swap, dispose and
        /// refresh on the main thread. A null LayerImage clears the overlay.
        /// </summary>
        private async Task UpdateLayerBitmap()
        {
            SKBitmap layerBitmap = null;

            if (LayerImage != null)
            {
                layerBitmap = await ReadImage(LayerImage);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                var oldLayerBitmap = _LayerBitmap;
                _LayerBitmap = layerBitmap;
                oldLayerBitmap?.Dispose();
                OnRefreshRequested();
            });
        }


        /// <summary>
        /// Fits the bitmap inside the canvas at its own aspect ratio and centres it. Example: a
        /// 1000x800 canvas and a 2000x1000 bitmap give ratio min(0.5, 0.8) = 0.5, a 1000x500 image,
        /// and the rectangle (0,150)-(1000,650).
        /// </summary>
        private SKRect BuildBitmapRect(SKSize canvasSize, SKBitmap bitmap)
        {
            float ratio = Math.Min((float)canvasSize.Width / bitmap.Width, (float)canvasSize.Height / bitmap.Height);

            float x = (canvasSize.Width - (ratio * bitmap.Width)) / 2;
            float y = (canvasSize.Height - (ratio * bitmap.Height)) / 2;

            return new SKRect(x, y, x + (ratio * bitmap.Width), y + (ratio * bitmap.Height));
        }

        private async Task<SKBitmap> ReadImage(IMultibandImage image)
        {
            // Fetching the stream and decoding run on the thread pool, off the worker's thread.
            // The stream is disposed once Decode returns.
            return await Task.Run(async () =>
            {
                using var stream = await image.GetFullStreamAsync();

                return SKBitmap.Decode(stream);
            });
        }

     


        private void OnRefreshRequested()
        {
            // Every call in this class runs inside a BeginInvokeOnMainThread callback, so
            // RefreshRequested handlers run on the main thread.
            RefreshRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
