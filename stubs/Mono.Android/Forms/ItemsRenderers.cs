// Stand-in for Xamarin.Forms.Platform.Android's list renderers (CollectionView and ListView): every item is
// realised from the item template (there is no scrolling to limit them to the screen), laid out one under
// the other (or in the grid's columns), and a tap on an item selects it or reports the row as tapped.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(ItemsView), typeof(Xamarin.Forms.Platform.Android.ItemsViewRenderer))]
[assembly: ExportRenderer(typeof(ListView), typeof(Xamarin.Forms.Platform.Android.ListViewRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    public class ItemsViewRenderer : VisualElementRenderer<ItemsView>
    {
        readonly List<Xamarin.Forms.View> items = new List<Xamarin.Forms.View>();
        INotifyCollectionChanged observed;

        public ItemsViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ItemsView> e)
        {
            base.OnElementChanged(e);
            Clear(e.OldElement);
            if (e.NewElement != null)
                Realize();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == ItemsView.ItemsSourceProperty.PropertyName || e.PropertyName == ItemsView.ItemTemplateProperty.PropertyName)
                Realize();
            else if (e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
                Arrange();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => RunOnMainThread(Realize);

        static void RunOnMainThread(System.Action action)
        {
            if (global::Android.OS.Looper.MainLooper.IsCurrentThread)
                action();
            else
                global::Android.OS.Looper.MainLooper.Post(action);
        }

        void Clear(ItemsView element)
        {
            if (observed != null)
                observed.CollectionChanged -= OnCollectionChanged;
            observed = null;
            foreach (var item in items)
                element?.RemoveLogicalChild(item);
            items.Clear();
        }

        void Realize()
        {
            if (Element == null)
                return;
            Clear(Element);
            observed = Element.ItemsSource as INotifyCollectionChanged;
            if (observed != null)
                observed.CollectionChanged += OnCollectionChanged;
            // An empty or null source leaves the view blank in this stub, because
            // ItemsView.EmptyView is never shown; Xamarin.Forms shows the EmptyView when there are
            // no items.
            foreach (var item in (Element.ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>())
            {
                var template = Element.ItemTemplate;
                if (template is DataTemplateSelector selector)
                    template = selector.SelectTemplate(item, Element);
                var view = template?.CreateContent() as Xamarin.Forms.View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                items.Add(view);
                Element.AddLogicalChild(view);
                if (Element is SelectableItemsView selectable && Platform.GetRenderer(view)?.View is AView native && !native.HasClickListener)
                    native.Click += (sender, args) =>
                    {
                        // In Multiple mode, tapping an item that is already selected leaves it
                        // selected in this stub. Xamarin.Forms removes it from SelectedItems, so a
                        // second tap toggles it off.
                        if (selectable.SelectionMode == SelectionMode.Single)
                            selectable.SelectedItem = item;
                        else if (selectable.SelectionMode == SelectionMode.Multiple && !selectable.SelectedItems.Contains(item))
                            selectable.SelectedItems.Add(item);
                    };
            }
            Arrange();
        }

        void Arrange()
        {
            if (Element == null || Element.Width <= 0)
                return;
            var layout = (Element as StructuredItemsView)?.ItemsLayout;
            var horizontal = (layout as ItemsLayout)?.Orientation == ItemsLayoutOrientation.Horizontal;
            var span = (layout as GridItemsLayout)?.Span ?? 1;
            var cellWidth = horizontal ? double.PositiveInfinity : Element.Width / span;
            double x = 0, y = 0, rowHeight = 0;
            for (var i = 0; i < items.Count; i++)
            {
                var size = items[i].Measure(cellWidth, horizontal ? Element.Height : double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;
                if (horizontal)
                {
                    items[i].Layout(new Rectangle(x, 0, size.Width, Element.Height));
                    x += size.Width;
                    continue;
                }
                var column = i % span;
                if (column == 0 && i > 0)
                {
                    y += rowHeight;
                    rowHeight = 0;
                }
                items[i].Layout(new Rectangle(column * cellWidth, y, cellWidth, size.Height));
                rowHeight = System.Math.Max(rowHeight, size.Height);
            }
        }
    }

    public class ListViewRenderer : VisualElementRenderer<ListView>
    {
        readonly List<Cell> cells = new List<Cell>();
        INotifyCollectionChanged observed;

        public ListViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// The views of the realised cells, top to bottom.
        /// </summary>
        internal IEnumerable<Xamarin.Forms.View> CellViews => cells.OfType<ViewCell>().Select(c => c.View).Where(v => v != null);

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            Clear();
            if (e.NewElement != null)
                Realize();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == ItemsView<Cell>.ItemsSourceProperty.PropertyName || e.PropertyName == ItemsView<Cell>.ItemTemplateProperty.PropertyName)
                Realize();
            else if (e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
                Arrange();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (global::Android.OS.Looper.MainLooper.IsCurrentThread)
                Realize();
            else
                global::Android.OS.Looper.MainLooper.Post(Realize);
        }

        void Clear()
        {
            if (observed != null)
                observed.CollectionChanged -= OnCollectionChanged;
            observed = null;
            foreach (var view in CellViews.ToList())
                Platform.Detach(view);
            cells.Clear();
        }

        void Realize()
        {
            if (Element == null)
                return;
            Clear();
            var templated = ((ITemplatedItemsView<Cell>)Element).TemplatedItems;
            observed = templated as INotifyCollectionChanged;
            if (observed != null)
                observed.CollectionChanged += OnCollectionChanged;
            for (var i = 0; i < templated.Count; i++)
            {
                var cell = templated[i];
                var row = i;
                cells.Add(cell);
                // Only a ViewCell with a View gets a native view in this stub; any other cell is
                // kept in the list but never shown. Xamarin.Forms also renders TextCell,
                // ImageCell, SwitchCell and EntryCell.
                if (cell is ViewCell viewCell && viewCell.View != null)
                {
                    Platform.Attach(viewCell.View, this, Context);
                    var native = Platform.GetRenderer(viewCell.View)?.View;
                    if (native != null && !native.HasClickListener)
                        native.Click += (sender, args) => Element?.NotifyRowTapped(0, row, cell);
                }
            }
            Arrange();
        }

        void Arrange()
        {
            if (Element == null || Element.Width <= 0)
                return;
            double y = 0;
            foreach (var view in CellViews)
            {
                var height = Element.HasUnevenRows || Element.RowHeight <= 0
                    ? view.Measure(Element.Width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height
                    : Element.RowHeight;
                view.Layout(new Rectangle(0, y, Element.Width, height));
                y += height;
            }
        }
    }
}
