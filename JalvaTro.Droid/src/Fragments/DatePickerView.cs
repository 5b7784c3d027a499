/*
 * Hosts a Syncfusion SfCalendar in an MvvmCross activity that shows diary days as colored calendar
 * events and lets the user confirm or cancel a date. OnViewModelSet lays out the screen and limits
 * the calendar to the view model's min and max diary dates. OnCreateOptionsMenu then hooks the
 * inline-view drawing, so calendarView must already be set by then. While the activity is resumed,
 * a Month change on the view model reloads the month's Day list through ColorMonthDays, turns it
 * into inline events and expands the selected date. AppointmentsAdapter fills that expanded date's
 * list from its events and the matching Day.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Com.Syncfusion.Calendar;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using MvvmCross.Platforms.Android.Views;

namespace JalvaTro.Droid.Fragments
{
    [Activity]
    public class DatePickerView : MvxActivity<DatePickerViewModel>
    {
        /// <summary>
        /// Latest list returned by ColorMonthDays; DrawInlineView searches it by date.
        /// </summary>
        List<Day> Days;
        SfCalendar calendarView;
        /// <summary>
        /// Shared across overlapping runs of the async OnPropertyChanged: a later Month change
        /// overwrites it while an earlier run is still awaiting, and the earlier run then skips
        /// coloring its now stale result.
        /// </summary>
        int LastSelectedMonth;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Relies on calendarView having been assigned in OnViewModelSet. The inflated menu
        /// supplies the ok item that OnOptionsItemSelected maps to ButtonOKClick.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.dialog_menu, menu);
            calendarView.DrawInlineView += DrawInlineView;
            // Caps the event indicators drawn under a date at five, even when a day carries more
            // signatures.
            calendarView.MaximumEventIndicatorCount = 5;
            calendarView.EnableDatesInPast = true;
            calendarView.NavigationEnable = true;
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Called by the calendar when it expands a date. It replaces the default inline view with
        /// a ListView built from the date's events and the Day in Days with the same date.
        /// CaledarToDateTime yields midnight, so a Day matches only if its Date has no time of day.
        /// If no Day matches, Find returns null and AppointmentsAdapter.Count returns 0.
        /// </summary>
        private void DrawInlineView(object sender, DrawInlineViewEventArgs e)
        {
            ListView list = new ListView(((View)sender).Context);
            list.Adapter = new AppointmentsAdapter(e.Appointments, Days.Find(x => x.Date == CaledarToDateTime(e.AppointmentDate)));
            e.View = list;
        }

        /// <summary>
        /// MvvmCross calls this once ViewModel is available. The content view is set first because
        /// every FindViewById below depends on it.
        /// </summary>
        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.activity_datepicker);
            // Lets AppCompat widgets load vector drawables from resources on older platform
            // versions.
            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;
            base.OnViewModelSet();

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
                // The close icon replaces the back arrow, and Home is handled as cancel in
                // OnOptionsItemSelected.
                SupportActionBar.SetHomeAsUpIndicator(Android.Resource.Drawable.IcMenuCloseClearCancel);
                SupportActionBar.Title = "";
            }
            calendarView = FindViewById<SfCalendar>(Resource.Id.calendar);
            var firstDay = CultureInfo.CurrentUICulture.DateTimeFormat.FirstDayOfWeek;
            // .NET DayOfWeek counts Sunday as 0, while the calendar takes Java-style values with
            // Sunday as 1. So a Monday-first culture (1) becomes 2.
            calendarView.FirstDayOfWeek = (int)firstDay + 1;
            // Both bounds go through DateTimeToCalendar, which keeps the time of day of the diary
            // dates.
            calendarView.MaxDate = DateTimeToCalendar(ViewModel.DatePickerParams.MaxDiaryDate);
            calendarView.MinDate = DateTimeToCalendar(ViewModel.DatePickerParams.MinDiaryDate);
            calendarView.EnableDatesInPast = true;
        }

        protected override void OnResume()
        {
            // Month changes are only reacted to between OnResume and OnPause, matching the
            // unsubscribe below.
            ViewModel.PropertyChanged += OnPropertyChanged;
            base.OnResume();
        }

        protected override async void OnPause()
        {
            ViewModel.PropertyChanged -= OnPropertyChanged;
            base.OnPause();
        }

        /// <summary>
        /// Only Month changes matter. The month's days are loaded and colored for ViewModel.Date,
        /// then loaded and colored again for MinDiaryDate. Each load replaces DataSource and
        /// re-expands the selected date.
        /// </summary>
        private async void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Month))
            {
                // Inline display is turned off while the events are swapped, then turned back on
                // before the selected date is expanded again.
                calendarView.ShowEventsInline = false;
                // Date and month are captured before the await, because ViewModel.Date may change
                // while ColorMonthDays runs.
                var dayToColor = ViewModel.Date;
                LastSelectedMonth = ViewModel.Date.Month;
                Days = await ViewModel.ColorMonthDays(ViewModel.Date);
                if (dayToColor.Month == LastSelectedMonth)
                {
                    ColorDays(Days);
                }
                calendarView.ShowEventsInline = true;
                // Expanding again makes the calendar raise DrawInlineView, so the inline list is
                // rebuilt from the new Days and DataSource.
                calendarView.ExpandInlineView(calendarView.SelectedDate);

                // This second load uses the minimum diary date, and its result becomes the final
                // Days and DataSource.
                Days = await ViewModel.ColorMonthDays(ViewModel.DatePickerParams.MinDiaryDate);
                ColorDays(Days);
                calendarView.ExpandInlineView(calendarView.SelectedDate);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home runs the cancel command and ok runs the OK command. Both still fall through to
            // the base handler.
            switch (item.ItemId)
            {
                case global::Android.Resource.Id.Home:
                {
                    ViewModel.ButtonCancelClick.Execute(null);
                }
                break;
                case Resource.Id.ok:
                {
                    ViewModel.ButtonOKClick.Execute(null);
                }
                break;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Builds every event first and assigns DataSource once at the end. A day with signatures
        /// gets one event per signature, and a day without gets one event. All of a day's events
        /// share the view model's color for that day. For example, a day with one unsigned and one
        /// signed signature yields two events: one showing the day text and one showing the signing
        /// time as MM/dd/yyyy HH:mm:ss.
        /// </summary>
        void ColorDays(List<Day> days)
        {
            var events = new CalendarEventCollection();
            foreach (var day in days)
            {
                var c = ViewModel.DayColor(day);
                // The three-channel constructor gives an opaque color; any alpha in the view
                // model's color is dropped.
                var backColor = new Android.Graphics.Color(c.R, c.G, c.B);
                var dayString = ViewModel.DayText(day);
                if (day.DailyReportSignatures?.Count > 0)
                {
                    foreach (var signature in day.DailyReportSignatures)
                    {
                        if (!signature.SignedAt.HasValue)
                        {
                            // The events are all-day, so the noon-to-one span only ties them to
                            // the day's date.
                            events.Add(new CalendarInlineEvent
                            {
                                StartTime = DateTimeToCalendar(day.Date.AddHours(12)),
                                EndTime = DateTimeToCalendar(day.Date.AddHours(13)),
                                Subject = dayString,
                                Color = backColor,
                                IsAllDay = true,
                            });
                        } else {
                            events.Add(new CalendarInlineEvent
                            {
                                StartTime = DateTimeToCalendar(day.Date.AddHours(12)),
                                EndTime = DateTimeToCalendar(day.Date.AddHours(13)),
                                Subject = signature.SignedAt.Value.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                                Color = backColor,
                                IsAllDay = true,
                            });
                        }
                    }
                } else {
                    events.Add(new CalendarInlineEvent
                    {
                        StartTime = DateTimeToCalendar(day.Date.AddHours(12)),
                        EndTime = DateTimeToCalendar(day.Date.AddHours(13)),
                        Subject = dayString,
                        Color = backColor,
                        IsAllDay = true,
                    });
                }

            }
            calendarView.DataSource = events;
        }

        /// <summary>
        /// Keeps only the date part. Java months are zero-based, so month 0 becomes January (1).
        /// </summary>
        DateTime CaledarToDateTime(Java.Util.Calendar caledar)
        {
            return new DateTime(caledar.Get(Java.Util.CalendarField.Year),
                caledar.Get(Java.Util.CalendarField.Month) + 1,
                caledar.Get(Java.Util.CalendarField.DayOfMonth));
        }

        /// <summary>
        /// Calendar.Instance returns a new calendar in the default time zone each call. Set shifts
        /// the month down by one and leaves the millisecond field at its current-time value.
        /// </summary>
        Java.Util.Calendar DateTimeToCalendar(DateTime date)
        {
            Java.Util.Calendar calendar = Java.Util.Calendar.Instance;
            calendar.Set(date.Year, date.Month - 1, date.Day, date.Hour, date.Minute, date.Second);
            return calendar;
        }
    }

    /// <summary>
    /// Adapter for the inline list under an expanded date. It shows one row per signature of Day,
    /// or a single row when there are none. The event at the same position provides the row color.
    /// </summary>
    class AppointmentsAdapter : BaseAdapter
    {
        CalendarEventCollection Appointments;
        Day Day;

        public AppointmentsAdapter(CalendarEventCollection appointments, Day day)
        {
            Appointments = appointments;
            Day = day;
        }

        /// <summary>
        /// When Day is null, reading its signatures throws and the catch makes the list empty.
        /// </summary>
        public override int Count
        {
            get
            {
                try
                {
                    if (Day.DailyReportSignatures != null && Day.DailyReportSignatures.Count > 0)
                    {
                        return Day.DailyReportSignatures.Count;
                    }

                    return 1;
                }
                catch
                {
                    return 0;
                }
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Returns the event's Subject string converted to a Java object.
            return Appointments[position].Subject;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Rows are recycled through AppointmentViewHolder. Signatures and Appointments are indexed
        /// by the same position, so the date's events must line up with the Day's signatures.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            AppointmentViewHolder holder = null;

            if (view == null)
            {
                view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cell_appointment, parent, false);
                var textView = view.FindViewById<TextView>(Resource.Id.text);

                holder = new AppointmentViewHolder
                {
                    Subject = view.FindViewById<TextView>(Resource.Id.text),
                    UIColor = view.FindViewById<View>(Resource.Id.colorView),
                    Name = view.FindViewById<TextView>(Resource.Id.sub_text_view)
                };
                // Storing the holder in Tag lets a recycled row skip the FindViewById lookups.
                view.Tag = holder;
            }
            else
            {
                holder = view.Tag as AppointmentViewHolder;
            }
            // A signed signature shows its signing time in the current culture's short date and
            // time pattern, with the signer's name below.
            if (Day.DailyReportSignatures != null && Day.DailyReportSignatures.Count > 0
                && Day.DailyReportSignatures[position].SignedAt.HasValue)
            {
                var dr = Day.DailyReportSignatures[position];
                holder.Subject.Text = dr.SignedAt.Value.ToString("g");
                holder.Name.Text = dr.Name;
                holder.UIColor.SetBackgroundColor(Appointments[position].Color);
            }
            else if (Day.LockInfo.Lock.HasFlag(Lock.PernamentLock))
            {
                // A permanently locked day shows who locked it and when, under the event subject.
                holder.Subject.Text = Appointments[position].Subject;
                holder.Name.Text = string.Format("{0} - {1}", Day.LockInfo.LockedBy, Day.LockInfo.LockedAt);
                holder.UIColor.SetBackgroundColor(Appointments[position].Color);
            }
            else
            {
                holder.Subject.Text = GetItem(position).ToString();
                // Without signature or lock, only the subject is shown and the name line is
                // removed from the layout.
                holder.Name.Visibility = ViewStates.Gone;
                holder.UIColor.SetBackgroundColor(Appointments[position].Color);
            }

            return view;
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object so it can be stored in View.Tag.
    /// </summary>
    class AppointmentViewHolder : Java.Lang.Object
    {
        public TextView Subject { get; set; }
        public TextView Name { get; set; }
        public View UIColor { get; set; }
    }
}
