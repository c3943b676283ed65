// Stand-in for MvvmCross' fluent binding set, as MainDetailPage uses it:
// set.Bind(target).For(v => v.Property).To(vm => vm.Property); set.Apply();
// Apply copies each source property into its target property, and again whenever the source
// raises PropertyChanged for it (one way).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace MvvmCross.Forms.Bindings
{
    public class MvxFluentBindingDescriptionSet<TTarget, TSource>
        where TTarget : class
        where TSource : class
    {
        private readonly TSource _source;
        private readonly List<MvxFluentBindingDescription<TTarget, TSource>> _descriptions = new List<MvxFluentBindingDescription<TTarget, TSource>>();

        public MvxFluentBindingDescriptionSet(TSource source)
        {
            _source = source;
        }

        public MvxFluentBindingDescription<TTarget, TSource> Bind(TTarget target)
        {
            var description = new MvxFluentBindingDescription<TTarget, TSource>(target);
            _descriptions.Add(description);
            return description;
        }

        public void Apply()
        {
            foreach (var description in _descriptions)
                description.Apply(_source);
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource>
        where TTarget : class
        where TSource : class
    {
        private readonly TTarget _target;
        private PropertyInfo _targetProperty;
        private PropertyInfo _sourceProperty;

        public MvxFluentBindingDescription(TTarget target)
        {
            _target = target;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
        {
            _targetProperty = PropertyOf(targetProperty.Body);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            _sourceProperty = PropertyOf(sourceProperty.Body);
            return this;
        }

        internal void Apply(TSource source)
        {
            // Without both For and To nothing is bound here, while MvvmCross falls back to the
            // target's default binding property when For is left out.
            if (source == null || _targetProperty == null || _sourceProperty == null)
                return;

            _targetProperty.SetValue(_target, _sourceProperty.GetValue(source));
            if (source is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += (sender, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _sourceProperty.Name)
                        _targetProperty.SetValue(_target, _sourceProperty.GetValue(source));
                };
            }
        }

        /// <summary>
        /// Only the last member of the expression is kept, so a nested path such as vm =&gt; vm.A.B
        /// is not followed here as it is in MvvmCross.
        /// </summary>
        private static PropertyInfo PropertyOf(Expression body)
        {
            if (body is UnaryExpression unary)
                body = unary.Operand;
            return (body as MemberExpression)?.Member as PropertyInfo
                ?? throw new ArgumentException("Expected a property expression");
        }
    }
}
