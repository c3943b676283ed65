/*
 * Rebuilds all children from scratch whenever ItemsSource, ItemTemplate, TitleField or
 * IsExpandedField changes, or when an observable source raises CollectionChanged. Each item gets a
 * bold header label bound to TitleField and, when ItemTemplate is set, a body bound to the item,
 * with its visibility bound to IsExpandedField. Tapping a header flips that named bool property on
 * the item by reflection. The body follows only through the binding, so the item must report the
 * property change for the view to update.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Controls
{
    /// <summary>
    /// One collapsible section per item: a header showing the item's TitleField, and a body built
    /// from ItemTemplate that is shown while the item's IsExpandedField is true. Tapping a header
    /// toggles that field on the item; without MultiExpand, expanding one item collapses the others.
    /// </summary>
    public class AccordionView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(AccordionView), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(AccordionView), null, propertyChanged: (b, o, n) => ((AccordionView)b).Build());

        public static readonly BindableProperty TitleFieldProperty = BindableProperty.Create(nameof(TitleField), typeof(string), typeof(AccordionView), null, propertyChanged: (b, o, n) => ((AccordionView)b).Build());

        public static readonly BindableProperty IsExpandedFieldProperty = BindableProperty.Create(nameof(IsExpandedField), typeof(string), typeof(AccordionView), null, propertyChanged: (b, o, n) => ((AccordionView)b).Build());

        /// <summary>
        /// There is no change callback here, because MultiExpand is read only when a header is
        /// tapped.
        /// </summary>
        public static readonly BindableProperty MultiExpandProperty = BindableProperty.Create(nameof(MultiExpand), typeof(bool), typeof(AccordionView), false);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public string TitleField
        {
            get => (string)GetValue(TitleFieldProperty);
            set => SetValue(TitleFieldProperty, value);
        }

        public string IsExpandedField
        {
            get => (string)GetValue(IsExpandedFieldProperty);
            set => SetValue(IsExpandedFieldProperty, value);
        }

        public bool MultiExpand
        {
            get => (bool)GetValue(MultiExpandProperty);
            set => SetValue(MultiExpandProperty, value);
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var accordion = (AccordionView)bindable;
            // The handler moves from the old collection to the new one, so a replaced source no
            // longer triggers rebuilds. A plain IEnumerable gets no live updates; its changes show
            // only after some other property forces Build.
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= accordion.OnCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += accordion.OnCollectionChanged;
            }
            accordion.Build();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Build();
        }

        private void Build()
        {
            // Every rebuild discards all headers and bodies and creates new ones, so anything held
            // only in the old views, and not bound to the item, is lost.
            Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }

            // For each item, children are added as header then body, or only headers when
            // ItemTemplate is null. A null ItemsSource leaves the view empty.
            foreach (var item in ItemsSource)
            {
                var header = new Label { Padding = new Thickness(10), FontAttributes = FontAttributes.Bold, BindingContext = item };
                if (!string.IsNullOrEmpty(TitleField))
                {
                    // The binding path is resolved against the item, which is the header's
                    // BindingContext. Without TitleField the header has no text but can still be
                    // tapped.
                    header.SetBinding(Label.TextProperty, TitleField);
                }
                var tap = new TapGestureRecognizer();
                // foreach gives a fresh item variable on each pass, so each header's lambda
                // toggles its own item.
                tap.Tapped += (s, e) => Toggle(item);
                header.GestureRecognizers.Add(tap);
                Children.Add(header);

                if (ItemTemplate != null)
                {
                    // The cast requires the template's root element to be a View.
                    var body = (View)ItemTemplate.CreateContent();
                    body.BindingContext = item;
                    if (!string.IsNullOrEmpty(IsExpandedField))
                    {
                        // Without IsExpandedField every body stays visible.
                        body.SetBinding(IsVisibleProperty, IsExpandedField);
                    }
                    Children.Add(body);
                }
            }
        }

        private void Toggle(object item)
        {
            // Without IsExpandedField there is no property to flip, so taps do nothing.
            if (string.IsNullOrEmpty(IsExpandedField))
            {
                return;
            }

            var expand = !IsExpanded(item);
            if (expand && !MultiExpand)
            {
                // For example, with A expanded and B tapped: A is set to false first, then B to
                // true. Items are compared by reference. Collapsing an item never touches the
                // others.
                foreach (var other in ItemsSource.Cast<object>().Where(o => o != item && IsExpanded(o)))
                {
                    SetExpanded(other, false);
                }
            }
            SetExpanded(item, expand);
        }

        private bool IsExpanded(object item)
        {
            // An item that lacks the property, or holds a value that is not a bool, reads as
            // collapsed.
            return item.GetType().GetProperty(IsExpandedField)?.GetValue(item) is bool b && b;
        }

        private void SetExpanded(object item, bool value)
        {
            // If the item lacks the property, nothing is set.
            item.GetType().GetProperty(IsExpandedField)?.SetValue(item, value);
        }
    }
}
