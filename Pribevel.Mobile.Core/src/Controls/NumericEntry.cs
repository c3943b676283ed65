using System;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Controls
{
    /// <summary>
    /// An Entry whose text is kept in step with a two-way bound double.
    /// </summary>
    public class NumericEntry : Entry
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            "Value", typeof(double), typeof(NumericEntry), 0.00d, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnValueChanged);

        /// <summary>
        /// Set to skip the next OnTextChanged.
        /// </summary>
        private bool blockUpdate;

        private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var entry = bindable as NumericEntry;

            if (entry != null)
            {
                entry.OnValueChanged(oldValue, newValue);
            }
        }

        // If this is true, a value of 3.00 attempting to 
        // be entered by the user ends up as 3. if certain cases
        //
        // This is a fix for that.
        private bool EndsWithDecimal;

        /// <summary>
        /// Starts as "0" to match the default Value of 0.
        /// </summary>
        public NumericEntry()
        {
            Keyboard = Keyboard.Numeric;
            Text = "0";
        }

        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }

            set
            {
                SetValue(ValueProperty, value);
            }
        }

        void OnValueChanged(object oldValue, object newValue)
        {
            if (newValue == null)
                newValue = "";

            // Rewrites Text from Value and keeps a trailing "." while the user is typing, so "3."
            // is not cut back to "3".
            this.Text = EndsWithDecimal ? $"{newValue}." : $"{newValue}";
        }

        protected override void OnTextChanged(string oldValue, string newValue)
        {
            if (blockUpdate)
            {
                blockUpdate = false;
                return;
            }

            // A lone "." becomes "0.", which parses as 0.
            if(newValue?.Equals(".") == true)
                newValue = "0.";

            // Check to see if the value ends with a decimal.
            // This is so that as user enters a decimal, the number stays as a decimal until they enter more numbers.
            if (newValue?.EndsWith(".") == true)
                EndsWithDecimal = true;

            else
                EndsWithDecimal = false;

            base.OnTextChanged(oldValue, newValue);
            // Text that does not parse, such as "-", sets Value to 0 and clears the box.
            if (Double.TryParse(newValue, out var output))
            {
                Value = output;
            }
            else
            {
                Value = 0;
                Text = "";
            }

        }

        public string CanHaveDecimals
        {
            get;
            set;
        }


    }
}
