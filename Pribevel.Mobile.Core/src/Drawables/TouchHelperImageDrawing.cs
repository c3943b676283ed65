/*
 * Lets the user draw and select vector features over the currently selected imagery using touch
 * events. LoadData fetches all feature types and the imagery's features from the store.
 * ChangeDrawingImageTypeAsync then filters those into DrawingFeatures, and
 * ChangeDrawingFeatureType picks the type that new strokes get; both must run before a press can
 * create anything. HandleDrawingInteractionAsync builds a feature across press, move and release
 * and saves it on release, while undo and redo keep up to five snapshots of DrawingFeatures and
 * write the differences back to the store. HandleSelectInteractionAsync starts a half-second timer
 * on press, and if it isn't released first the timer picks a nearby feature and raises
 * SelectedFeatureChanged.
 */
using Pribevel.Mobile.Core.Effects;
using Pribevel.Mobile.Core.Extensions;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Shared.IO.Classes.Feature;
using Pribevel.Shared.IO.Interfaces;
using Pribevel.Store;
using Pribevel.Store.Models;
using Pribevel.Utils;
using Pribevel.Utils.Features;
using Pribevel.Utils.Helpers;
using Pribevel.Utils.Models;
using MvvmCross;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Mobile.Core.Drawables
{
    /// <summary>
    /// State lives in plain instance fields with no locking, while the selection timer callback
    /// runs on a thread-pool thread and reads DrawingFeatures and writes SelectedFeatureId from
    /// there.
    /// </summary>
    public class TouchHelperImageDrawing
    {
        #region Properties

        /// <summary>
        /// Minimum distance, in the same normalised units as touch points, that a polyline or
        /// polygon's trailing point must reach from the point before it before it is fixed in
        /// place.
        /// </summary>
        private const double POLYLINE_TOLERANCE = 0.05;

        private const double SELECTION_TOLERANCE = 0.05;

        /// <summary>
        /// Used twice when selecting: to widen each segment's bounding box, and as the largest
        /// allowed perpendicular distance from the press to the segment's line.
        /// </summary>
        private const double SELECTION_DISTANCE = 0.1;

        /// <summary>
        /// How long a press must be held, in milliseconds, before the selection timer fires.
        /// </summary>
        private const int SELECTION_MS = 500;

        /// <summary>
        /// Largest number of snapshots kept in each of the undo and redo stacks; when a push goes
        /// past it, the oldest snapshot is dropped.
        /// </summary>
        private const int HISTORY_LIMIT = 5;

        public event SelectedFeatureEventHandler SelectedFeatureChanged;

        private readonly IStoreProvider _storeProvider;

        private readonly ISelectedImageService _selectedImageService;

        private readonly IEventService _eventService;

        /// <summary>
        /// Set only by LoadData; LoadDrawingFeatures filters this list to build DrawingFeatures.
        /// </summary>
        private IEnumerable<LocalFeatureModel> _Features = Enumerable.Empty<LocalFeatureModel>();

        /// <summary>
        /// Store image type matched by name to the selected view model; while it is null, a press
        /// starts no feature.
        /// </summary>
        private LocalImageTypeModel _DrawingImageType;

        /// <summary>
        /// Type given to new strokes; its Shape decides how Moved events extend the working
        /// feature.
        /// </summary>
        private LocalFeatureTypeModel _DrawingFeatureType;

        /// <summary>
        /// Holds a lazy LINQ query that reads _SelectedDrawingImageType each time it is enumerated,
        /// not a fixed list.
        /// </summary>
        private IEnumerable<LocalFeatureTypeModel> _DrawingFeatureTypes = Enumerable.Empty<LocalFeatureTypeModel>();

        /// <summary>
        /// Each undo snapshot is a new list holding the same feature objects, so restoring it
        /// brings back which features exist, not earlier point values of features still present.
        /// </summary>
        private Stack<List<LocalFeatureModel>> _HistoryBack = new Stack<List<LocalFeatureModel>>();

        private Stack<List<LocalFeatureModel>> _HistoryForward = new Stack<List<LocalFeatureModel>>();

        private SelectableDrawingImageTypeViewModel _SelectedDrawingImageType;

        private SelectableDrawingFeatureTypeViewModel _SelectedDrawingFeatureType;

        /// <summary>
        /// Feature built by the current stroke; it is added to DrawingFeatures on press and saved
        /// on release.
        /// </summary>
        private LocalFeatureModel _WorkingFeature;

        /// <summary>
        /// Trailing polyline point that follows the finger until it is far enough from the previous
        /// point; null means the next move appends a fresh point.
        /// </summary>
        private IPoint _WorkingPoint;

        private Timer _timerSelection;

        /// <summary>
        /// Press position waiting for the selection timer; null when no press is pending.
        /// </summary>
        private double? _selectionX;

        private double? _selectionY;

        public IEnumerable<LocalFeatureTypeModel> FeatureTypes { get; private set; } = Enumerable.Empty<LocalFeatureTypeModel>();

        public List<LocalFeatureModel> DrawingFeatures { get; private set; } = new List<LocalFeatureModel>();

        /// <summary>
        /// True only when both an image type and a feature type view model are selected.
        /// </summary>
        public bool HasSelectedDrawingFeatureType { get { return _SelectedDrawingImageType is not null && _SelectedDrawingFeatureType is not null; } }

        public bool HasSelectedDrawingImageType { get { return _SelectedDrawingImageType is not null; } }

        private Guid? _SelectedFeatureId;

        #endregion

        /// <summary>
        /// The event is raised only when the value changes, so assigning the same id twice raises
        /// it once.
        /// </summary>
        private Guid? SelectedFeatureId
        {
            get { return _SelectedFeatureId; }
            set
            {
                if (_SelectedFeatureId != value)
                {
                    _SelectedFeatureId = value;
                    OnSelectedFeatureChanged(value);
                }
            }
        }

        #region Feature Group Changed Event

        private void OnSelectedFeatureChanged(Guid? id)
        {
            // The handler runs on the caller's thread, which is a thread-pool thread when called
            // from the selection timer.
            SelectedFeatureChanged?.Invoke(id);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// IStoreProvider, ISelectedImageService and IEventService must be registered with
        /// MvvmCross before this is constructed.
        /// </summary>
        public TouchHelperImageDrawing()
        {
            _storeProvider = Mvx.IoCProvider.Resolve<IStoreProvider>();
            _selectedImageService = Mvx.IoCProvider.Resolve<ISelectedImageService>();
            _eventService = Mvx.IoCProvider.Resolve<IEventService>();
        }

        #endregion

        #region Load

        /// <summary>
        /// Replaces the cached lists only; DrawingFeatures is not rebuilt until
        /// ChangeDrawingImageTypeAsync runs.
        /// </summary>
        public async Task LoadData()
        {
            FeatureTypes = await _storeProvider.Store.GetAllLocalFeatureTypesAsync();
            _Features = await _storeProvider.Store.GetLocalFeaturesByImageryAsync(_selectedImageService.ImageryId);
        }

        #endregion

        #region Drawing Operations

        /// <summary>
        /// Only the view model is dropped; _DrawingFeatureType keeps its value until
        /// ChangeDrawingFeatureType next recomputes it.
        /// </summary>
        public void ClearActive()
        {
            _SelectedDrawingFeatureType = null;
        }

        /// <summary>
        /// Resets in-memory state only; nothing is removed from the store and no undo/redo status
        /// message is published.
        /// </summary>
        public void ClearSelected()
        {
            _SelectedDrawingImageType = null;
            _SelectedDrawingFeatureType = null;

            _WorkingFeature = null;
            _WorkingPoint = null;

            _HistoryBack.Clear();
            _HistoryForward.Clear();

            DrawingFeatures.Clear();
        }

        /// <summary>
        /// Selecting a type replaces the current one; deselecting clears state only if it is the
        /// current type. Either way the features are reloaded, which also empties both history
        /// stacks.
        /// </summary>
        public async Task ChangeDrawingImageTypeAsync(SelectableDrawingImageTypeViewModel imageType)
        {
            if (imageType.Selected)
            {
                if (_SelectedDrawingImageType is not null)
                {
                    // Only the previous type's view models lose their Selected flag;
                    // _SelectedDrawingFeatureType itself is left as it was.
                    foreach (var f in _SelectedDrawingImageType.FeatureTypes)
                    {
                        f.Selected = false;
                    }
                }

                _SelectedDrawingImageType = imageType;
            }
            else
            {
                if (imageType.Id == _SelectedDrawingImageType?.Id)
                {
                    _SelectedDrawingImageType = null;
                    _SelectedDrawingFeatureType = null;
                }
            }

            await LoadDrawingFeatures();
        }

        /// <summary>
        /// Three cases: with A current, deselecting A clears it; selecting B switches to B;
        /// deselecting B, or selecting A again, changes nothing.
        /// </summary>
        public void ChangeDrawingFeatureType(SelectableDrawingFeatureTypeViewModel featureType)
        {
            if (_SelectedDrawingFeatureType?.Id == featureType.Id && !featureType.Selected)
            {
                _SelectedDrawingFeatureType = null;
            }
            else
            {
                if (_SelectedDrawingFeatureType?.Id != featureType.Id && featureType.Selected)
                {
                    _SelectedDrawingFeatureType = featureType;
                }
            }

            if (HasSelectedDrawingFeatureType)
            {
                // Matched by both names ignoring case against _DrawingFeatureTypes; if nothing
                // matches, the result is null and presses draw nothing.
                _DrawingFeatureType = _DrawingFeatureTypes.FirstOrDefault(ft => ft.DefinitionName.EqualsIgnoreCase(_SelectedDrawingImageType.Name) && ft.FeatureName.EqualsIgnoreCase(_SelectedDrawingFeatureType.Name));
            }
            else
            {
                _DrawingFeatureType = null;
            }
        }

        /// <summary>
        /// For Pressed and Moved with an active type, normalisedPoint must have a value, because
        /// its Value is read directly. A press always pushes an undo snapshot and clears redo, even
        /// when nothing gets drawn.
        /// </summary>
        public async Task HandleDrawingInteractionAsync(TouchActionType touchActionType, Xamarin.Forms.Point? normalisedPoint)
        {
            if (touchActionType == TouchActionType.Pressed)
            {
                // Update undo history
                await UpdateUndoHistoryAsync(true);

                // Clearing this first means that when no type is active, later moves do nothing
                // and the release saves nothing.
                _WorkingFeature = null;

                if (_DrawingImageType is not null && _DrawingFeatureType is not null)
                {
                    // Start drawing a new feature
                    _WorkingFeature = new LocalFeatureModel
                    {
                        Id = Guid.NewGuid(),
                        ImageryId = _selectedImageService.ImageryId,
                        ImageTypeId = _DrawingImageType.Id,
                        FeatureTypeId = _DrawingFeatureType.FeatureTypeId
                    };

                    // The press point gets Pen 0 and moved points get Pen 1; a polygon's last
                    // point is set to -1 on release.
                    _WorkingFeature.Points.Add(new LocalFeatureModel.Point
                    {
                        Pen = 0,
                        X = normalisedPoint.Value.X,
                        Y = normalisedPoint.Value.Y
                    });

                    // The stroke joins DrawingFeatures straight away so it shows while being
                    // drawn; the snapshot taken above doesn't include it, so one undo removes the
                    // whole stroke.
                    DrawingFeatures.Add(_WorkingFeature);
                }
            }
            else if (touchActionType == TouchActionType.Moved)
            {
                if (_WorkingFeature is not null && _DrawingFeatureType is not null)
                {
                    // Get latest feature
                    var point = new LocalFeatureModel.Point
                    {
                        Pen = 1,
                        X = normalisedPoint.Value.X,
                        Y = normalisedPoint.Value.Y
                    };

                    // Do polylines, from two histories back, to deal with jitter
                    if (_DrawingFeatureType.Shape.EqualsIgnoreCase(SupportedFeatureShapes.PolyLine) || _DrawingFeatureType.Shape.EqualsIgnoreCase(SupportedFeatureShapes.Polygon))
                    {
                        // Press at (0.10,0.10). A move to (0.12,0.10) appends a trailing point
                        // 0.02 from the anchor, which is under 0.05, so it stays movable. A move
                        // to (0.16,0.10) shifts it to 0.06 away, which fixes it. The next move
                        // appends a new trailing point.
                        IPoint polylineHistoryPoint = null;
                        if (_WorkingPoint is null)
                        {
                            // No working point, so grab last feature
                            polylineHistoryPoint = _WorkingFeature.Points.LastOrDefault();
                        }
                        else
                        {
                            // While a trailing point exists it is the last item, so Count-2 is the
                            // fixed point it is measured from.
                            if (_WorkingFeature.Points.Count >= 2)
                            {
                                polylineHistoryPoint = _WorkingFeature.Points[_WorkingFeature.Points.Count - 2];
                            }
                        }

                        if (polylineHistoryPoint is not null)
                        {
                            if (_WorkingPoint is null)
                            {
                                // The object itself is stored in the list, so the assignments
                                // below move the stored point in place.
                                _WorkingPoint = point;
                                _WorkingFeature.Points.Add(_WorkingPoint);
                            }

                            _WorkingPoint.Pen = point.Pen;
                            _WorkingPoint.X = point.X;
                            _WorkingPoint.Y = point.Y;

                            var distance = Math.Abs(polylineHistoryPoint.CalculateDistanceTo(point));

                            if (distance >= POLYLINE_TOLERANCE)
                            {
                                // Dropping the reference fixes the point where it is; the next
                                // move then starts a new trailing point measured from it.
                                _WorkingPoint = null;
                            }
                        }
                    }
                    else if (_DrawingFeatureType.Shape.EqualsIgnoreCase(SupportedFeatureShapes.Line))
                    {
                        // Do straight lines
                        if (_WorkingFeature is not null)
                        {
                            // A straight line keeps exactly two points: the press point and the
                            // latest move, which replaces the end each time.
                            if (_WorkingFeature.Points.Count == 1)
                            {
                                _WorkingFeature.Points.Add(point);
                            }
                            else
                            {
                                _WorkingFeature.Points[_WorkingFeature.Points.Count - 1] = point;
                            }
                        }
                    }
                }
            }
            else if (touchActionType == TouchActionType.Released)
            {
                // Polygons flag their last point with Pen -1 when the stroke has at least two
                // points; other shapes keep their points as they are.
                if (_DrawingFeatureType is not null && _DrawingFeatureType.Shape.EqualsIgnoreCase(SupportedFeatureShapes.Polygon))
                {
                    if (_WorkingFeature?.Points?.Count >= 2)
                    {
                        _WorkingFeature.Points[_WorkingFeature.Points.Count - 1].Pen = -1;
                    }
                }

                // Cleared so the next stroke's first move appends a new trailing point instead of
                // moving this stroke's.
                _WorkingPoint = null;

                // Save
                await SaveAsync();
            }
        }

        /// <summary>
        /// A release before SELECTION_MS stops the timer, so a short tap selects nothing. Moved is
        /// ignored, so dragging doesn't cancel the pending selection.
        /// </summary>
        public async Task HandleSelectInteractionAsync(TouchActionType touchActionType, Xamarin.Forms.Point? normalisedPoint)
        {
            if (touchActionType == TouchActionType.Pressed)
            {
                if (normalisedPoint.HasValue)
                {
                    _selectionX = normalisedPoint.Value.X;
                    _selectionY = normalisedPoint.Value.Y;
                }
                else
                {
                    _selectionX = null;
                    _selectionY = null;
                }

                StartTimer();
            }
            else if (touchActionType == TouchActionType.Moved)
            {
            }
            else if (touchActionType == TouchActionType.Released)
            {
                StopTimer();

                _selectionX = null;
                _selectionY = null;
            }
        }

        #endregion

        #region Undo/Redo Operations

        /// <summary>
        /// The current list goes onto the redo stack before the popped snapshot is applied, so redo
        /// can return to it. The first status message still counts the snapshot being popped;
        /// UpdateFeatures publishes the final counts afterwards.
        /// </summary>
        public async Task PerformUndoAsync()
        {
            if (_HistoryBack.Count > 0)
            {
                // Update redo history
                await UpdateRedoHistoryAsync();

                // Undo
                await UpdateFeatures(_HistoryBack.Pop());
            }
        }

        /// <summary>
        /// Redo pushes onto undo without clearing redo, so the remaining redo steps stay available.
        /// </summary>
        public async Task PerformRedoAsync()
        {
            if (_HistoryForward.Count > 0)
            {
                // Update undo history
                await UpdateUndoHistoryAsync();

                // Redo
                await UpdateFeatures(_HistoryForward.Pop());
            }
        }

        #endregion

        #region Delete Operations

        /// <summary>
        /// Only features in DrawingFeatures can be deleted. The snapshot is taken first, so undoing
        /// re-saves the feature through UpdateFeatures.
        /// </summary>
        public async Task DeleteFeatureAsync(Guid featureId)
        {
            var feature = DrawingFeatures.FirstOrDefault(f => f.Id == featureId);
            if (feature is not null)
            {
                // Update undo history
                await UpdateUndoHistoryAsync();

                // Delete
                await _storeProvider.Store.RemoveLocalFeatureByIdAsync(feature.Id);

                // Update model
                DrawingFeatures.Remove(feature);

                // Update selected
                if (SelectedFeatureId == feature.Id)
                {
                    SelectedFeatureId = null;
                }
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Both histories are cleared first, so a change of image type can't be undone, and no
        /// status message is published here.
        /// </summary>
        private async Task LoadDrawingFeatures()
        {
            _HistoryBack.Clear();
            _HistoryForward.Clear();

            if (_SelectedDrawingImageType is not null)
            {
                var imageTypes = await _storeProvider.Store.GetLocalImageTypesAsync(_selectedImageService.ImageryType.Id);
                // Image types come from the store for the selected imagery's type and are matched
                // by name ignoring case.
                _DrawingImageType = imageTypes.FirstOrDefault(x => string.Equals(x.Name, _SelectedDrawingImageType.ImageType, StringComparison.InvariantCultureIgnoreCase));

                if (_DrawingImageType is not null)
                {
                    _DrawingFeatureTypes = FeatureTypes.Where(ft => ft.DefinitionName.EqualsIgnoreCase(_SelectedDrawingImageType.Name));

                    // ToList makes DrawingFeatures its own list, so strokes added to it don't
                    // change _Features.
                    DrawingFeatures = _Features.Where(f => f.ImageryId == _selectedImageService.ImageryId
                                                        && f.ImageTypeId == _DrawingImageType.Id
                                                        && _DrawingFeatureTypes.Any(ft => ft.FeatureTypeId == f.FeatureTypeId)).ToList();
                }
                else
                {
                    _DrawingFeatureTypes = Enumerable.Empty<LocalFeatureTypeModel>();
                    DrawingFeatures = new List<LocalFeatureModel>();
                }
            }
            else
            {
                _DrawingImageType = null;
                _DrawingFeatureTypes = Enumerable.Empty<LocalFeatureTypeModel>();
                DrawingFeatures = new List<LocalFeatureModel>();
            }
        }

        /// <summary>
        /// Saves only the feature from the latest stroke; other features in DrawingFeatures are not
        /// written here.
        /// </summary>
        private async Task SaveAsync()
        {
            // A release with no stroke in progress saves nothing.
            if (_WorkingFeature is not null)
            {
                await _storeProvider.Store.SaveOrUpdateLocalFeature(_WorkingFeature);
            }
        }

        /// <summary>
        /// Stack enumeration runs from top to bottom, so Take keeps the newest five, and Reverse
        /// makes the constructor push them oldest first. For S1..S6 with S6 on top, S1 is dropped
        /// and S6 stays on top.
        /// </summary>
        private async Task UpdateUndoHistoryAsync(bool clearRedo = false)
        {
            // Add an undo
            _HistoryBack.Push(new List<LocalFeatureModel>(DrawingFeatures.ToArray()));

            // Prune history to fixed size
            if (_HistoryBack.Count > HISTORY_LIMIT)
            {
                var histories = _HistoryBack.Take(HISTORY_LIMIT);
                _HistoryBack = new Stack<List<LocalFeatureModel>>(histories.Reverse());
            }

            // Clear redo history, if applicable
            if (clearRedo)
            {
                _HistoryForward.Clear();
            }

            // Notify undo/redo buttons
            await _eventService.PublishAsync(new MappingUndoRedoStatusMessage(_HistoryBack.Count > 0, _HistoryForward.Count > 0));
        }

        /// <summary>
        /// Works like UpdateUndoHistoryAsync, but for the redo stack; clearUndo is never passed as
        /// true by the calls in this class.
        /// </summary>
        private async Task UpdateRedoHistoryAsync(bool clearUndo = false)
        {
            // Add a redo
            _HistoryForward.Push(new List<LocalFeatureModel>(DrawingFeatures.ToArray()));

            // Prune history to fixed size
            if (_HistoryForward.Count > HISTORY_LIMIT)
            {
                var histories = _HistoryForward.Take(HISTORY_LIMIT);
                _HistoryForward = new Stack<List<LocalFeatureModel>>(histories.Reverse());
            }

            // Clear undo history, if applicable
            if (clearUndo)
            {
                _HistoryBack.Clear();
            }

            // Notify undo/redo buttons
            await _eventService.PublishAsync(new MappingUndoRedoStatusMessage(_HistoryBack.Count > 0, _HistoryForward.Count > 0));
        }

        /// <summary>
        /// Compares by Id. With current {A,B,C} and snapshot {A,B}, C is removed from the store;
        /// with current {A} and snapshot {A,D}, D is saved. Ids found in both lists are not
        /// written. Both queries run in their loops before DrawingFeatures is replaced.
        /// </summary>
        private async Task UpdateFeatures(List<LocalFeatureModel> features)
        {
            // Add new or update
            var featuresToSaveOrUpdate = features.Where(f => !DrawingFeatures.Any(df => df.Id == f.Id));
            foreach (var feature in featuresToSaveOrUpdate)
            {
                await _storeProvider.Store.SaveOrUpdateLocalFeature(feature);
            }

            // Remove
            var featuresToRemove = DrawingFeatures.Where(f => !features.Any(df => df.Id == f.Id));
            foreach (var feature in featuresToRemove)
            {
                await _storeProvider.Store.RemoveLocalFeatureByIdAsync(feature.Id);
            }

            // Update model
            DrawingFeatures = new List<LocalFeatureModel>(features);

            // Notify undo/redo buttons
            await _eventService.PublishAsync(new MappingUndoRedoStatusMessage(_HistoryBack.Count > 0, _HistoryForward.Count > 0));
        }

        #endregion

        #region Selection

        /// <summary>
        /// One-shot timer: it fires once after SELECTION_MS and has no period.
        /// </summary>
        private void StartTimer()
        {
            _timerSelection = new Timer(OnSelectionTimerElapsed, null, SELECTION_MS, Timeout.Infinite);
        }

        /// <summary>
        /// This is also called from inside the callback, so the timer is stopped and released
        /// before a selection is made.
        /// </summary>
        private void StopTimer()
        {
            if (_timerSelection is not null)
            {
                _timerSelection.Change(Timeout.Infinite, Timeout.Infinite);
                _timerSelection.Dispose();
                _timerSelection = null;
            }
        }

        /// <summary>
        /// Selection is reset to null before the search, so picking again, even the same feature,
        /// raises the event twice: once with null and once with the id.
        /// </summary>
        private void OnSelectionTimerElapsed(object state)
        {
            StopTimer();

            // Reset
            SelectedFeatureId = null;

            // Update selection
            if (_selectionX.HasValue && _selectionY.HasValue)
            {
                var point = new Pribevel.Shared.IO.Classes.Feature.Point
                {
                    X = _selectionX.Value,
                    Y = _selectionY.Value
                };

                // Only features with a segment within range are candidates, and the one with the
                // closest vertex wins, not the closest segment.
                var nearestFeature = DrawingFeatures
                    .Where(f => IsFeatureWithinRange(f, point, SELECTION_DISTANCE))
                    .OrderBy(x => x.Points.Min(y => Math.Abs(y.CalculateDistanceTo(point))))
                    .FirstOrDefault();
                if (nearestFeature is not null)
                {
                    SelectedFeatureId = nearestFeature.Id;
                }
            }

            // Clear selection
            _selectionX = null;
            _selectionY = null;
        }

        public void ClearSelection()
        {
            SelectedFeatureId = null;
        }

        /// <summary>
        /// Features with fewer than two points never match. Only consecutive point pairs are tested
        /// as segments.
        /// </summary>
        private bool IsFeatureWithinRange(LocalFeatureModel feature, IPoint point, double distance)
        {
            if (feature.Points.Count >= 2)
            {
                // Loop through to see if the point is within the line
                for (int i = 1; i < feature.Points.Count; i++)
                {
                    if (IsPointWithinRange(point, feature.Points[i - 1], feature.Points[i], distance))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The second part is the cross-product form of the perpendicular distance to the infinite
        /// line. For a segment from (0,0) to (1,0) and a press at (0.5,0.05), it gives 0.05/1 =
        /// 0.05, which is within 0.1. A zero-length segment divides by zero, which gives NaN or
        /// infinity, so it never matches.
        /// </summary>
        private bool IsPointWithinRange(IPoint point0, IPoint point1, IPoint point2, double distance)
        {
            // First, check if the point is within the box
            // Then, check if the distance is close enough
            return IsPointWithinBox(point0, point1, point2, distance) &&
                Math.Abs(((point2.X - point1.X) * (point1.Y - point0.Y)) - ((point1.X - point0.X) * (point2.Y - point1.Y))) / Math.Sqrt(Math.Pow(point2.X - point1.X, 2) + Math.Pow(point2.Y - point1.Y, 2)) <= distance;
        }

        /// <summary>
        /// The segment's bounding box is widened by d on every side, in single precision. For
        /// (0,0)-(1,0) with d 0.1, that is x -0.1, y -0.1, width 1.2, height 0.2.
        /// RectangleF.Contains excludes the right and bottom edges.
        /// </summary>
        private bool IsPointWithinBox(IPoint point0, IPoint point1, IPoint point2, double distance)
        {
            var p0 = new PointF(Convert.ToSingle(point0.X), Convert.ToSingle(point0.Y));
            var p1 = new PointF(Convert.ToSingle(point1.X), Convert.ToSingle(point1.Y));
            var p2 = new PointF(Convert.ToSingle(point2.X), Convert.ToSingle(point2.Y));
            var d = Convert.ToSingle(distance);

            var start = new PointF(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y));
            var end = new PointF(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y));

            var rect = new RectangleF(start.X - d, start.Y - d, end.X - start.X + 2 * d, end.Y - start.Y + 2 * d);
            return rect.Contains(p0);
        }

        #endregion
    }
}
