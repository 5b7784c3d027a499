/*
 * Binds an SfCalendar's selected date both ways to a view-model DateTime. SetValueImpl copies an
 * incoming DateTime into a Java Calendar, then moves the calendar to that date and selects it.
 * SubscribeToEvents hooks SelectionChanged, so a date the user picks is turned back into a
 * DateTime and sent to the source. Dispose removes that handler only if it was added.
 */
using Android.Views;
using Com.Syncfusion.Calendar;
using JalvaTro.Droid.Converters;
using JalvaTro.Droid.Views;
using Java.Util;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Commands;
using System;
using System.Reflection;
using View = Android.Views.View;

namespace JalvaTro.Droid.CustomBindings
{
    public class SFCalendarSelectedDateTargetBinding : MvxPropertyInfoTargetBinding<SfCalendar>
    {
        /// <summary>
        /// Set once SelectionChanged is hooked, so Dispose unhooks only a subscription that exists.
        /// </summary>
        private bool _subscribed;

        public override MvvmCross.Binding.MvxBindingMode DefaultMode
        {
            get { return MvvmCross.Binding.MvxBindingMode.TwoWay; }
        }

        public SFCalendarSelectedDateTargetBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            var textView = target as SfCalendar;

            if (textView == null)
                return;

            Calendar cal = Calendar.Instance;
            // Expects a boxed DateTime. Java months start at 0, so March (Month 3) is stored as 2.
            DateTime time = (DateTime)value;
            cal.Set(time.Year, time.Month - 1, time.Day, time.Hour, time.Minute, time.Second);
            textView.MoveToDate = cal;
            textView.SelectedDate = cal;
        }

        public override void SubscribeToEvents()
        {
            SfCalendar myView = View;

            if (myView == null)
                return;

            _subscribed = true;

            myView.SelectionChanged += HandleMyPropertyChanged;
        }

        private void HandleMyPropertyChanged(object sender, EventArgs e)
        {
            var textView = View;

            if (textView == null)
                return;

            // Only year, month and day are read, so the resulting DateTime is at midnight. A Java
            // month of 2 becomes 3.
            DateTime date = new DateTime(textView.SelectedDate.Get(CalendarField.Year), textView.SelectedDate.Get(CalendarField.Month) + 1, textView.SelectedDate.Get(CalendarField.Date));

            FireValueChanged(date);
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);

            if (isDisposing)
            {
                SfCalendar myView = View;
                if (myView != null && _subscribed)
                {
                    myView.SelectionChanged -= HandleMyPropertyChanged;
                    _subscribed = false;
                }
            }
        }
    }
}
