/*
 * Connects an IBaseTool to a ContentView through a bindable, two-way Tool property. The tool is
 * registered with the view on attach and deregistered on detach. Replacing Tool deregisters the
 * old tool and registers the new one with the current view. Because the base class copies the
 * view's binding context, Tool can be bound to a view model.
 */
using Pribevel.Mobile.Core.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Pribevel.Mobile.Core.Behaviors
{
    public class ToolBehavior : BehaviorBase<ContentView>
    {
        public static readonly BindableProperty ToolProperty = BindableProperty.Create(nameof(Tool), typeof(IBaseTool), typeof(ToolBehavior), null, BindingMode.TwoWay, null, OnToolChanged);

        public IBaseTool Tool
        {
            get => (IBaseTool)GetValue(ToolProperty);
            set => SetValue(ToolProperty, value);
        }

        private static void OnToolChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ToolBehavior behavior)
            {
                // The old tool is deregistered only while attached, since detaching already
                // deregistered it.
                if (oldValue is IBaseTool oldTool && behavior.AssociatedObject != null)
                {
                    oldTool.Deregister();
                }

                if (newValue is IBaseTool tool)
                {
                    tool.Register(behavior.AssociatedObject);
                }
            }
        }

        protected override void OnAttachedTo(ContentView view)
        {
            base.OnAttachedTo(view);

            // A Tool assigned before attachment gets registered here, once the view is known.
            Tool?.Register(view);
        }

        protected override void OnDetachingFrom(ContentView view)
        {
            base.OnDetachingFrom(view);

            // Deregister takes no view, so it still works after the base class has cleared
            // AssociatedObject.
            Tool?.Deregister();
        }
    }
}
