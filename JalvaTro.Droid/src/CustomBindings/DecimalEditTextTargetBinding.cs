using Android.Widget;
using MvvmCross.Binding.Bindings.Target;
using System;
using System.Globalization;

namespace JalvaTro.Droid.CustomBindings
{
    /// <summary>
    /// Two-way "DecimalText" binding between a nullable number and EditText.Text. Both "," and "."
    /// are read as the decimal separator, empty text is null, and text that is not a number is not
    /// sent back.
    /// </summary>
    public class DecimalEditTextTargetBinding : MvxPropertyInfoTargetBinding<EditText>
    {
        private bool _subscribed;

        public override MvvmCross.Binding.MvxBindingMode DefaultMode
        {
            get { return MvvmCross.Binding.MvxBindingMode.TwoWay; }
        }

        public DecimalEditTextTargetBinding(EditText target) : base(target, typeof(EditText).GetProperty(nameof(EditText.Text)))
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            var editText = target as EditText;

            if (editText == null)
                return;

            decimal? number = value == null ? null : TryParse(value.ToString());
            // The text is left alone while it already holds this number, so typing "3," is not
            // rewritten to "3" under the cursor.
            if (TryParse(editText.Text) == number)
                return;

            editText.Text = number == null ? "" : number.Value.ToString(CultureInfo.CurrentCulture);
        }

        public override void SubscribeToEvents()
        {
            EditText myView = View;

            if (myView == null)
                return;

            _subscribed = true;

            myView.TextChanged += HandleTextChanged;
        }

        private void HandleTextChanged(object sender, EventArgs e)
        {
            var editText = View;

            if (editText == null)
                return;

            if (string.IsNullOrWhiteSpace(editText.Text))
            {
                FireValueChanged(null);
                return;
            }

            decimal? number = TryParse(editText.Text);
            if (number != null)
                FireValueChanged(number.Value);
        }

        /// <summary>
        /// For example "1,5" and "1.5" both give 1.5; "" and "abc" give null.
        /// </summary>
        private static decimal? TryParse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            if (decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out decimal result))
                return result;

            return null;
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);

            if (isDisposing)
            {
                EditText myView = View;
                if (myView != null && _subscribed)
                {
                    myView.TextChanged -= HandleTextChanged;
                    _subscribed = false;
                }
            }
        }
    }
}
