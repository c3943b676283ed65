/*
 * Keeps a grid-shaped mapping image for the selected image and lets touches paint its cells.
 * Picking an image type sets Columns and Rows and loads or creates the image. Picking a feature
 * type sets the paint colour. Each touch is turned from a normalised point into a grid cell and
 * painted, and a second tap on the same cell within DOUBLETAP_MS flood-fills the area that cell
 * had before the first tap. Each stroke first pushes a copy of the image onto a bounded undo
 * stack, and every release saves the image to the store. Call LoadData before choosing an image
 * type so that existing maps can be found, and select a feature type before sending touches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Pribevel.Imaging;
using Pribevel.Mobile.Core.Effects;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Store;
using Pribevel.Store.Extensions;
using Pribevel.Store.Mapping;
using Pribevel.Store.Metadata;
using Pribevel.Store.Models;
using MvvmCross;
using Xamarin.Forms;
using Point = System.Drawing.Point;
using Color = SkiaSharp.SKColor;

namespace Pribevel.Mobile.Core.Drawables
{
    public class TouchHelperImageMapping
    {
        /// <summary>
        /// Largest gap, in milliseconds, between one release and the next touch on the same cell
        /// that still counts as a double tap.
        /// </summary>
        private const int DOUBLETAP_MS = 300;
        /// <summary>
        /// Largest number of snapshots kept in each of the undo and redo stacks; older ones are
        /// dropped when a stack grows past this.
        /// </summary>
        private const int HISTORY_LIMIT = 5;

        private readonly IStoreProvider _storeProvider;
        private readonly ISelectedImageService _selectedImageService;
        private readonly Pribevel.Utils.IEventService _eventService;
        private readonly Stopwatch _swDoubleTap = new Stopwatch();
        private readonly IMemoryImageHelper _memoryImageHelper;

        /// <summary>
        /// Set when a release follows the previous release on the same cell within DOUBLETAP_MS;
        /// the next painting pass uses it and clears it.
        /// </summary>
        private bool _HandleDoubleTap;
        /// <summary>
        /// Cell of the latest touch event, compared with the next one to detect a double tap; -1
        /// means no touch yet.
        /// </summary>
        private int _LastDoubleTapX = -1;
        private int _LastDoubleTapY = -1;

        /// <summary>
        /// Last cell painted; -1,-1 marks the start of a new stroke, so the next touch takes an
        /// undo snapshot first. SaveAsync and ClearInteraction reset it.
        /// </summary>
        private int _LastMappingX = -1;
        private int _LastMappingY = -1;

        private SelectableMappingImageTypeViewModel _SelectedMappingImageType;
        private SelectableMappingFeatureTypeViewModel _SelectedMappingFeatureType;
        /// <summary>
        /// Where new mapping images are created; SaveAsync writes nothing while this is null.
        /// </summary>
        private Pribevel.Utils.ImageryTarget _MappingTarget;
        /// <summary>
        /// Store record of the current mapping image; while it is null, SaveAsync creates a new
        /// record instead of updating one.
        /// </summary>
        private LocalImageModel _MappingImageModel;
        private MappingMetadata _MappingMetaData;
        private IMultibandImage _MappingImage;
        /// <summary>
        /// Colour the cell held before the first tap of a possible double tap; a double tap
        /// flood-fills the area of this colour.
        /// </summary>
        private Color _previousColor = Color.Empty;
        /// <summary>
        /// Child images of the selected image; SaveAsync appends newly created maps so that a later
        /// BuildMappingImageAsync finds them.
        /// </summary>
        private List<LocalImageModel> _OwnedImages = new List<LocalImageModel>();

        /// <summary>
        /// Snapshots are copies made by PNGFromMultibandImageAsync. Trimming replaces the stack
        /// object instead of changing it in place.
        /// </summary>
        private Stack<IMultibandImage> _HistoryBack = new Stack<IMultibandImage>();
        private Stack<IMultibandImage> _HistoryForward = new Stack<IMultibandImage>();

        /// <summary>
        /// Grid size of the selected image type, one bitmap pixel per cell; null while no type is
        /// selected.
        /// </summary>
        public int? Columns { get; private set; }
        public int? Rows { get; private set; }

        public bool HasMappingImages => _OwnedImages is not null && _OwnedImages.Any(i => i.MetaDataValues.HasMetaData(MappingMetadataSerializer.Current.DefinitionKey));
        public bool HasSelectedMappingFeatureType => _SelectedMappingImageType is not null && _SelectedMappingFeatureType is not null;
        public bool HasSelectedMappingImageType => _SelectedMappingImageType is not null;

        public IMultibandImage MappingImage => _MappingImage;

        public TouchHelperImageMapping()
        {
            _storeProvider = Mvx.IoCProvider.Resolve<IStoreProvider>();
            _selectedImageService = Mvx.IoCProvider.Resolve<ISelectedImageService>();
            _eventService = Mvx.IoCProvider.Resolve<Pribevel.Utils.IEventService>();
            _memoryImageHelper = Mvx.IoCProvider.Resolve<IMemoryImageHelper>();
        }

        /// <summary>
        /// Needs the selected image id to be set, and replaces the list, including any maps
        /// SaveAsync added to it.
        /// </summary>
        public async Task LoadData()
        {
            var images = await _storeProvider.Store.GetImageChildrenAsync(_selectedImageService.ImageId);
            _OwnedImages = new List<LocalImageModel>(images);
        }

        /// <summary>
        /// Drops only the feature type, keeping the image type, grid size and history.
        /// </summary>
        public void ClearActive()
        {
            _SelectedMappingFeatureType = null;
        }

        public void ClearSelected()
        {
            _SelectedMappingImageType = null;
            _SelectedMappingFeatureType = null;

            _HistoryBack.Clear();
            _HistoryForward.Clear();

            Columns = null;
            Rows = null;

            _MappingImage = null;
        }

        /// <summary>
        /// Selecting a type makes it active, resets the history and sizes the grid. Deselecting the
        /// active type clears the grid. Deselecting any other type changes nothing.
        /// BuildMappingImageAsync runs in every case, but it only acts while a type is selected, so
        /// after a deselection _MappingImage keeps its last value.
        /// </summary>
        public async Task ChangeMappingImageTypeAsync(SelectableMappingImageTypeViewModel imageType)
        {
            if (imageType.Selected)
            {
                // The previous type's features are deselected so that only features of the new
                // type can show as selected.
                if (_SelectedMappingImageType is not null)
                {
                    foreach (var ft in _SelectedMappingImageType.FeatureTypes)
                    {
                        ft.Selected = false;
                    }
                }

                _SelectedMappingImageType = imageType;
                _HistoryBack.Clear();
                _HistoryForward.Clear();
                Columns = imageType.Columns;
                Rows = imageType.Rows;
            }
            else if (imageType.Id == _SelectedMappingImageType?.Id)
            {
                // Only the active type's own deselection clears the selection.
                _SelectedMappingImageType = null;
                _SelectedMappingFeatureType = null;

                Columns = null;
                Rows = null;
            }

            await BuildMappingImageAsync();
        }

        /// <summary>
        /// Follows the view model's Selected flag: deselecting the active feature clears it, and
        /// selecting a different feature makes it active. Any other combination is ignored.
        /// </summary>
        public void ChangeMappingFeatureType(SelectableMappingFeatureTypeViewModel featureType)
        {
            if (_SelectedMappingFeatureType?.Id == featureType.Id && !featureType.Selected)
            {
                _SelectedMappingFeatureType = null;
                return;
            }

            if (_SelectedMappingFeatureType?.Id != featureType.Id && featureType.Selected)
            {
                _SelectedMappingFeatureType = featureType;
                return;
            }
        }

        /// <summary>
        /// Only children that carry the mapping metadata key are returned.
        /// </summary>
        public IEnumerable<LocalImageModel> GetMappingImages() => _OwnedImages
            .Where(i => i.MetaDataValues.HasMetaData(MappingMetadataSerializer.Current.DefinitionKey));

        /// <summary>
        /// Ends a touch sequence: drops any pending double tap, makes the next touch start a new
        /// stroke with an undo snapshot, and forgets the remembered colour.
        /// </summary>
        public void ClearInteraction()
        {
            _HandleDoubleTap = false;
            _LastMappingX = -1;
            _LastMappingY = -1;

            _previousColor = Color.Empty;
        }

        /// <summary>
        /// History is cleared along with the image because its snapshots belong to the image just
        /// dropped.
        /// </summary>
        public void ClearMappingImage()
        {
            _MappingImage = null;
            _MappingImageModel = null;

            _HistoryBack.Clear();
            _HistoryForward.Clear();
        }
        
        /// <summary>
        /// Needs a point, Columns, Rows, _MappingImage and a selected feature type. The point is
        /// mapped to a cell by dividing by the cell width, for example Columns 10 and X 0.37 give
        /// 0.37 / 0.1 = 3.7, floored to column 3.
        /// </summary>
        public async Task HandleMappingInteractionAsync(TouchActionType touchActionType, Xamarin.Forms.Point? normalisedPoint)
        {
            // Calculate column and row
            var calcX = Convert.ToInt32(Math.Floor(normalisedPoint.Value.X / (1.0 / Columns.Value)));
            var calcY = Convert.ToInt32(Math.Floor(normalisedPoint.Value.Y / (1.0 / Rows.Value)));

            // If this is the first hit we capture the image for the undo history.
            if (_LastMappingX == -1 && _LastMappingY == -1)
            {
                // The snapshot is taken before any painting so that undo returns to the state
                // before the stroke; a new edit also empties the redo stack.
                await UpdateUndoHistoryAsync(clearRedo: true);
            }

            // Record the last down location
            if (touchActionType == TouchActionType.Released)
            {
                // If the user isn't taping in the same place then restart the check
                if (_swDoubleTap.IsRunning)
                {
                    // Compares this release with the previous one: same cell within DOUBLETAP_MS
                    // marks a double tap. Resetting here lets the next release be timed from this
                    // one.
                    if (_swDoubleTap.ElapsedMilliseconds <= DOUBLETAP_MS && _LastDoubleTapX == calcX && _LastDoubleTapY == calcY)
                    {
                        _HandleDoubleTap = true;
                    }

                    _swDoubleTap.Reset();
                }

                // The timer restarts on every release, so it always measures the time since the
                // latest release.
                _swDoubleTap.Start();
            }

            // True for the down or move of a second tap, arriving soon after a release on the same
            // cell; the first release does not set this.
            var pendingDoubleTap = touchActionType != TouchActionType.Released && _swDoubleTap.IsRunning && _swDoubleTap.ElapsedMilliseconds <= DOUBLETAP_MS && _LastDoubleTapX == calcX && _LastDoubleTapY == calcY;

            // Stored after the checks above, so those checks compare against the previous touch.
            _LastDoubleTapX = calcX;
            _LastDoubleTapY = calcY;

            // Don't do bother to fill if it's the same column and row
            // Unless it is a double tap action then do the fill regards.
            if (calcX != _LastMappingX || calcY != _LastMappingY || _HandleDoubleTap)
            {
                // A new cell, or a double tap on the same cell, is painted; moves within one cell
                // are skipped.
                _LastMappingX = calcX;
                _LastMappingY = calcY;

                // Fill the color and process double action
                using (var stream = await _MappingImage.GetFullStreamAsync())
                using (var skBitmap = SkiaSharp.SKBitmap.Decode(stream))
                {
                    if (skBitmap is not null)
                    {
                        // Pixels is row-major, so a cell's index is y * Width + x; with Width 10,
                        // cell (3,2) is index 23.
                        var pixels = skBitmap.Pixels;

                        // Determine if this is a double tap
                        if (_HandleDoubleTap)
                        {
                            // After the first release, SaveAsync reset the stroke, so the second
                            // tap pushed an extra snapshot of the already painted cell. Popping it
                            // makes undo go back to before the first tap. The cell is then set
                            // back to its earlier colour, and the fill replaces that colour's area
                            // with the feature colour.
                            _HandleDoubleTap = false;

                            // Remove the replacement image preemptively added to the stack.
                            _HistoryBack.Pop();

                            // Replace the first tapped color
                            pixels[calcY * skBitmap.Width + calcX] = _previousColor;

                            // Update the skBitmap
                            skBitmap.Pixels = pixels;

                            // Do the floodfill and save the result
                            PerformFloodFillOperation(skBitmap, new Point(calcX, calcY), _previousColor, _SelectedMappingFeatureType.Colour);
                        }
                        else
                        {
                            // Save the original color for the acutal target column and row
                            var original = pixels[calcY * skBitmap.Width + calcX];

                            // Save the original color for later double tap comparison
                            if (!pendingDoubleTap)
                            {
                                // Not overwritten during a pending double tap, because the second
                                // tap's down would otherwise record the feature colour just
                                // painted.
                                _previousColor = original;
                            }

                            // Update the selected color location
                            pixels[calcY * skBitmap.Width + calcX] = _SelectedMappingFeatureType.Colour;

                            // Update the skBitmap
                            skBitmap.Pixels = pixels;
                        }

                        // Save the changes
                        using (var img = skBitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
                        {
                            // Painting creates a new image object, so snapshots already on the
                            // stacks keep their earlier contents.
                            var result = new ArraySegment<byte>(img.ToArray());
                            _MappingImage = new PNGMemoryImage(result,
                                                                skBitmap.Width,
                                                                skBitmap.Height);
                        }
                    }
                }
            }

            if (touchActionType == TouchActionType.Released)
            {
                // Each release saves the image and, through SaveAsync, ends the stroke.
                await SaveAsync();
            }
        }

        /// <summary>
        /// Runs only with a selected type and a sized grid. An existing child of the matching local
        /// type that has mapping metadata is reused together with that metadata. Otherwise a new
        /// Columns by Rows bitmap is made, with model and metadata set to null so that the first
        /// save creates a record.
        /// </summary>
        private async Task BuildMappingImageAsync()
        {
            if (Columns is not null && Rows is not null && _SelectedMappingImageType?.Selected is true)
            {
                // Get or create the local image type, based on the selected image type
                var imageType = await _storeProvider.Store.GetOrCreateLocalImageTypeAsync(_selectedImageService.ImageryType.Id, _SelectedMappingImageType.ImageType);

                // The target is built from the local image type, so new maps are stored under that
                // type.
                _MappingTarget = _selectedImageService.BuildImageryTarget(imageType.Id);

                // Look for existing greyscale maps of this type as children of the current selected image
                var model = _OwnedImages.FirstOrDefault(i => i.ImageTypeId == imageType.Id && i.MetaDataValues.HasMetaData(MappingMetadataSerializer.Current.DefinitionKey));
                // Uses the first matching child, if there are several.
                if (model is not null)
                {
                    _MappingImageModel = model;
                    _MappingImage = await _memoryImageHelper.PNGFromModelAsync(_MappingImageModel);
                    _MappingMetaData = await _MappingImageModel.MetaDataValues.DeserializeMetaDataValuesAsync(MappingMetadataSerializer.Current);
                }
                else
                {
                    // Otherwise, build a new greyscale image based on the selected image type metadata
                    _MappingImageModel = null;
                    _MappingMetaData = null;
                    // One pixel per grid cell, so cell (x,y) is pixel (x,y).
                    using var skBitmap = new SkiaSharp.SKBitmap(Columns.Value, Rows.Value, false);
                    using var img = skBitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);

                    var pngBytes = new ArraySegment<byte>(img.ToArray());
                    _MappingImage = new PNGMemoryImage(pngBytes,
                                                        skBitmap.Width,
                                                        skBitmap.Height);
                }
            }
        }

        /// <summary>
        /// Scanline fill: each point taken from the queue is filled west and east along its row
        /// while pixels match targetColor, and matching pixels above and below are queued. The
        /// early return is needed because filled pixels would still match the target and the loop
        /// would never end.
        /// </summary>
        private void PerformFloodFillOperation(SkiaSharp.SKBitmap bmp, Point pt, Color targetColor, Color replacementColor)
        {
            if (targetColor == replacementColor)
            {
                return;
            }

            // Set up the queue
            Queue<Point> q = new Queue<Point>();
            q.Enqueue(pt);

            // Process all the nodes
            while (q.Count > 0)
            {
                // Obtain the points
                var n = q.Dequeue();

                // Check the target color
                if (!CheckColorMatch(bmp.GetPixel(n.X, n.Y), targetColor))
                {
                    // The same point can be queued more than once; points filled in the meantime
                    // no longer match and are skipped here.
                    continue;
                }

                // Set up the points for adjusting
                var w = n;
                // East starts one pixel to the right of n because the west pass already fills n
                // itself.
                var e = new Point(n.X + 1, n.Y);

                // Step west
                while ((w.X >= 0) && CheckColorMatch(bmp.GetPixel(w.X, w.Y), targetColor))
                {
                    // Update the colour
                    bmp.SetPixel(w.X, w.Y, replacementColor);

                    // Queue north and south of the node if matching
                    if ((w.Y > 0) && CheckColorMatch(bmp.GetPixel(w.X, w.Y - 1), targetColor))
                    {
                        q.Enqueue(new Point(w.X, w.Y - 1));
                    }
                    if ((w.Y < (bmp.Height - 1)) && CheckColorMatch(bmp.GetPixel(w.X, w.Y + 1), targetColor))
                    {
                        q.Enqueue(new Point(w.X, w.Y + 1));
                    }

                    // Move west
                    w.X--;
                }

                // Step east
                while ((e.X <= (bmp.Width - 1)) && CheckColorMatch(bmp.GetPixel(e.X, e.Y), targetColor))
                {
                    // Update the colour
                    bmp.SetPixel(e.X, e.Y, replacementColor);

                    // Queue north and south of the node if matching
                    if ((e.Y > 0) && CheckColorMatch(bmp.GetPixel(e.X, e.Y - 1), targetColor))
                    {
                        q.Enqueue(new Point(e.X, e.Y - 1));
                    }
                    if ((e.Y < (bmp.Height - 1)) && CheckColorMatch(bmp.GetPixel(e.X, e.Y + 1), targetColor))
                    {
                        q.Enqueue(new Point(e.X, e.Y + 1));
                    }

                    // Move east
                    e.X++;
                }
            }
        }

        /// <summary>
        /// Takes an undo snapshot, then sets every pixel to Color.Empty and saves. If decoding
        /// fails, the snapshot is still taken but the image is left as it was.
        /// </summary>
        public async Task ClearMapping()
        {
            await UpdateUndoHistoryAsync(clearRedo: true);

            using var stream = await _MappingImage.GetFullStreamAsync();
            using var skBitmap = SkiaSharp.SKBitmap.Decode(stream);
            if (skBitmap is not null)
            {
                skBitmap.Erase(Color.Empty);
                using var img = skBitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);
                var pngBytes = new ArraySegment<byte>(img.ToArray());

                _MappingImage = new PNGMemoryImage(pngBytes,
                                                    skBitmap.Width,
                                                    skBitmap.Height);
                await SaveAsync();
            }
        }

        /// <summary>
        /// Exact ARGB equality with no tolerance, so nearly equal colours are not filled.
        /// </summary>
        private bool CheckColorMatch(Color a, Color b) => a == b;

        /// <summary>
        /// The current image goes onto the redo stack and the top undo snapshot becomes current; it
        /// is then saved and the button state is published.
        /// </summary>
        public async Task PerformUndoAsync()
        {
            if (_HistoryBack.Count > 0)
            {
                // _HistoryBack stack is guaranteed to exist by initializer.
                await UpdateRedoHistoryAsync();
                _MappingImage = _HistoryBack.Pop();
                await SaveAsync();
                await _eventService.PublishAsync(new MappingUndoRedoStatusMessage(_HistoryBack.Count > 0, _HistoryForward.Count > 0));
            }
        }

        public async Task PerformRedoAsync()
        {
            if (_HistoryForward.Count > 0)
            {
                // _HistoryForward stack is guaranteed to exist by initializer.
                await UpdateUndoHistoryAsync();
                // The current image was pushed onto the undo stack first, so undo can return to
                // it.
                _MappingImage = _HistoryForward.Pop();
                await SaveAsync();
                await _eventService.PublishAsync(new MappingUndoRedoStatusMessage(_HistoryBack.Count > 0, _HistoryForward.Count > 0));
            }
        }

        /// <summary>
        /// Always ends the stroke by resetting the last cell. An existing record is rewritten and
        /// queued for upload. Otherwise a new child of the selected image is created with mapping
        /// metadata, and it is kept so that later saves update it instead of creating another.
        /// </summary>
        private async Task SaveAsync()
        {
            _LastMappingX = -1;
            _LastMappingY = -1;

            if (_MappingTarget is not null && _MappingImage is not null)
            {
                // Save the changes to local store
                var fileImage = await _memoryImageHelper.ToFileImageAsync(_MappingImage, _MappingImageModel);

                if (_MappingImageModel is not null)
                {
                    _MappingImageModel.UploadStatus = ImageUploadingStatus.Queued;
                    _MappingImageModel.UploadError = ImageUploadingError.NoError;

                    await _storeProvider.Store.UpdateLocalImageAsync(_MappingImageModel);
                }
                else
                {
                    // Metadata read from an existing map is kept. New metadata copies the selected
                    // type, writing colours as #RRGGBB, so red 255, green 128, blue 0 becomes
                    // #FF8000.
                    if (_MappingMetaData is null)
                    {
                        _MappingMetaData = new MappingMetadata
                        {
                            ImageType = _SelectedMappingImageType.ImageType,
                            Rows = _SelectedMappingImageType.Rows,
                            Columns = _SelectedMappingImageType.Columns,
                            Name = _SelectedMappingImageType.Name,
                            FeatureTypes = _SelectedMappingImageType.FeatureTypes.Select(ft => new MappingMetadata.FeatureType
                            {
                                Name = ft.Name,
                                Colour = $"#{ft.Colour.Red:X2}{ft.Colour.Green:X2}{ft.Colour.Blue:X2}"
                            }).ToList()
                        };
                    }

                    var metaData = new LocalImageMetaData();
                    await metaData.SerializeMetaDataValuesAsync(MappingMetadataSerializer.Current, _MappingMetaData);

                    var model = await _storeProvider.Store.CreateLocalImageAsync(new CreateImageParameters
                    {
                        Image = fileImage,
                        Target = _MappingTarget,
                        ParentId = _selectedImageService.ImageId,
                        MetaData = metaData
                    });

                    _MappingImageModel = model;
                    _OwnedImages.Add(_MappingImageModel);
                }
            }
        }

        /// <summary>
        /// Pushes a copy of the current image and keeps the newest HISTORY_LIMIT entries. A stack
        /// enumerates from the top, so Take keeps the newest ones, and Reverse makes the rebuilt
        /// stack end with the newest on top. With 6 entries the oldest is dropped.
        /// </summary>
        private async Task UpdateUndoHistoryAsync(bool clearRedo = false)
        {
            if (_MappingImage is not null)
            {
                _HistoryBack.Push(await _memoryImageHelper.PNGFromMultibandImageAsync(_MappingImage));

                if (_HistoryBack.Count > HISTORY_LIMIT)
                {
                    var limited = _HistoryBack.Take(HISTORY_LIMIT);
                    _HistoryBack = new Stack<IMultibandImage>(limited.Reverse());
                }

                if (clearRedo)
                {
                    _HistoryForward.Clear();
                }

                // Publishes whether undo and redo are currently possible, for example (true,
                // false) after a fresh stroke.
                await _eventService.PublishAsync(new MappingUndoRedoStatusMessage(_HistoryBack.Count > 0, _HistoryForward.Count > 0));
            }
        }

        /// <summary>
        /// Same as the undo version but for the redo stack, trimmed the same way.
        /// </summary>
        private async Task UpdateRedoHistoryAsync(bool clearUndo = false)
        {
            if (_MappingImage is not null)
            {
                _HistoryForward.Push(await _memoryImageHelper.PNGFromMultibandImageAsync(_MappingImage));

                if (_HistoryForward.Count > HISTORY_LIMIT)
                {
                    var limited = _HistoryForward.Take(HISTORY_LIMIT);
                    _HistoryForward = new Stack<IMultibandImage>(limited.Reverse());
                }

                if (clearUndo)
                {
                    _HistoryBack.Clear();
                }

                await _eventService.PublishAsync(new MappingUndoRedoStatusMessage(_HistoryBack.Count > 0, _HistoryForward.Count > 0));
            }
        }
    }
}
