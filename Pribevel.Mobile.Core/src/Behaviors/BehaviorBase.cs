/*
 * Base for Xamarin.Forms behaviors that keeps a reference to the element it is attached to and
 * copies that element's BindingContext onto the behavior, since behaviors do not inherit it.
 * Bindings declared on the behavior then resolve against the same view model. The copy is made on
 * attach and again on every BindingContextChanged until detach unsubscribes.
 */
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Behaviors
{
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            // Assigned before BindingContext is set below, because setting BindingContext runs the
            // OnBindingContextChanged override, which reads AssociatedObject.
            AssociatedObject = bindable;

            if (bindable.BindingContext != null)
            {
                BindingContext = bindable.BindingContext;
            }

            // Later context changes on the element reach the behavior only through this
            // subscription.
            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            // Unsubscribing drops the element's event reference to this behavior before
            // AssociatedObject is cleared.
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
        }

        void OnBindingContextChanged(object sender, System.EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
