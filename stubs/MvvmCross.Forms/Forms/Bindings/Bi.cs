// Stand-in for MvvmCross.Forms' Bi.nd attached property: mvx:Bi.nd="<TargetProperty> <expression>".
// A plain property path becomes a Xamarin.Forms Binding in the target property's default mode
// (two-way where the property is, e.g. Slider.Value). Any other expression becomes a MultiBinding
// over the paths it reads, re-evaluated by MvxBindingExpression whenever one of them changes.
// Both follow the element's BindingContext.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace MvvmCross.Forms.Bindings
{
    public static class Bi
    {
        public static readonly BindableProperty ndProperty =
            BindableProperty.CreateAttached("nd", typeof(string), typeof(Bi), null, propertyChanged: OnNdChanged);

        public static string Getnd(BindableObject bindable)
        {
            return (string)bindable.GetValue(ndProperty);
        }

        public static void Setnd(BindableObject bindable, string value)
        {
            bindable.SetValue(ndProperty, value);
        }

        /// <summary>
        /// As in MvvmCross, the binding takes hold once the element has a binding context, so a value
        /// set on the element before then gives way to it.
        /// </summary>
        private static void OnNdChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable.BindingContext == null)
            {
                void Bind(object sender, EventArgs e)
                {
                    bindable.BindingContextChanged -= Bind;
                    Apply(bindable, newValue);
                }
                bindable.BindingContextChanged += Bind;
                return;
            }
            Apply(bindable, newValue);
        }

        private static void Apply(BindableObject bindable, object newValue)
        {
            var text = ((string)newValue)?.Trim();
            if (string.IsNullOrEmpty(text))
                return;

            var space = text.IndexOf(' ');
            if (space < 0)
                throw new FormatException($"Bi.nd needs \"<TargetProperty> <expression>\": {text}");
            var targetName = text.Substring(0, space);
            var targetProperty = FindProperty(bindable.GetType(), targetName)
                ?? throw new ArgumentException($"{bindable.GetType().Name} has no bindable property {targetName}");

            var expression = MvxBindingExpression.Parse(text.Substring(space + 1));
            if (expression.PlainPath != null)
            {
                bindable.SetBinding(targetProperty, new Binding(expression.PlainPath));
            }
            else if (expression.Paths.Count == 0)
            {
                bindable.SetValue(targetProperty, expression.Convert(new object[0], targetProperty.ReturnType, null, CultureInfo.CurrentCulture));
            }
            else
            {
                var binding = new MultiBinding { Converter = expression, Mode = BindingMode.OneWay };
                foreach (var path in expression.Paths)
                    binding.Bindings.Add(new Binding(path));
                bindable.SetBinding(targetProperty, binding);
            }
        }

        private static BindableProperty FindProperty(Type type, string name)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(f => f.Name == name + "Property" && f.FieldType == typeof(BindableProperty))
                .Select(f => (BindableProperty)f.GetValue(null))
                .FirstOrDefault();
        }
    }
}
