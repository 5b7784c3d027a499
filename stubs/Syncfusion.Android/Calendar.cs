// Stand-in for Syncfusion.Xamarin.SfCalendar.Android (Com.Syncfusion.Calendar): a calendar that draws nothing; it holds
// its dates and events, and expanding a day's inline view asks DrawInlineView for that day's events, as the control does.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Java.Util;

namespace Com.Syncfusion.Calendar
{
    public class SfCalendar : FrameLayout
    {
        public SfCalendar(Context context) : base(context) { }
        public SfCalendar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected SfCalendar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// SelectionChanged is never raised here, since no day can be tapped. The Syncfusion
        /// control raises it when the user picks a date.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<DrawInlineViewEventArgs> DrawInlineView;

        public Java.Util.Calendar SelectedDate { get; set; }
        public Java.Util.Calendar MoveToDate { get; set; }
        public Java.Util.Calendar MinDate { get; set; }
        public Java.Util.Calendar MaxDate { get; set; }
        public int FirstDayOfWeek { get; set; } = 1;
        public bool EnableDatesInPast { get; set; } = true;
        public bool ShowEventsInline { get; set; }
        public bool NavigationEnable { get; set; } = true;
        public int MaximumEventIndicatorCount { get; set; }
        public CalendarEventCollection DataSource { get; set; }
        public View InlineView { get; private set; }

        /// <summary>
        /// The view a DrawInlineView handler sets is only kept in InlineView and shown nowhere,
        /// while the Syncfusion control displays it below the day.
        /// </summary>
        public void ExpandInlineView(Java.Util.Calendar date)
        {
            if (!ShowEventsInline || date == null) return;
            var events = new CalendarEventCollection();
            if (DataSource != null)
                foreach (var e in DataSource)
                    if (SameDay(e.StartTime, date)) events.Add(e);
            var args = new DrawInlineViewEventArgs(events, date);
            DrawInlineView?.Invoke(this, args);
            InlineView = args.View;
        }

        static bool SameDay(Java.Util.Calendar a, Java.Util.Calendar b) => a != null && a.Get(CalendarField.Year) == b.Get(CalendarField.Year) && a.Get(CalendarField.DayOfYear) == b.Get(CalendarField.DayOfYear);
    }

    public class CalendarInlineEvent : Java.Lang.Object
    {
        public Java.Util.Calendar StartTime { get; set; }
        public Java.Util.Calendar EndTime { get; set; }
        public string Subject { get; set; }
        public Color Color { get; set; }
        public bool IsAllDay { get; set; }
    }

    public class CalendarEventCollection : List<CalendarInlineEvent> { }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IList<Java.Util.Calendar> dateAdded) { DateAdded = dateAdded; }
        public IList<Java.Util.Calendar> DateAdded { get; }
    }

    public class DrawInlineViewEventArgs : EventArgs
    {
        public DrawInlineViewEventArgs(CalendarEventCollection appointments, Java.Util.Calendar appointmentDate) { Appointments = appointments; AppointmentDate = appointmentDate; }
        public CalendarEventCollection Appointments { get; }
        public Java.Util.Calendar AppointmentDate { get; }
        public View View { get; set; }
    }
}
