/*
 * Carries the settings for a date picker: a mode, the selected section ids, the allowed diary date
 * range and the sections. The constructor fills every property from its arguments, except the
 * selected date, which it sets itself.
 */
using System;
using System.Collections.Generic;
using JalvaTro.Data;
namespace JalvaTro.Core.ViewModels
{
    public class DatePickerParams
    {
        public DatePickerParamsMode Mode { get; set; }
        public List<int> SelectedSectionIds { get; set; }
        public DateTime SelectedDate { get; set; }
        public DateTime MinDiaryDate { get; set; }
        public DateTime MaxDiaryDate { get; set; }
        public List<Section> Sections { get; set; }

        public DatePickerParams(DatePickerParamsMode mode, List<int> sectionIds, DateTime minDiaryDate, DateTime? maxDiaryDate, List<Section> sections)
        {
            this.Mode = mode;
            this.SelectedSectionIds = sectionIds;
            // MinValue stands for "no date picked yet" until a caller assigns one.
            this.SelectedDate = DateTime.MinValue;
            this.MinDiaryDate = minDiaryDate;
            // With no maximum given, the upper bound is the local time at construction.
            this.MaxDiaryDate = !maxDiaryDate.HasValue ? DateTime.Now : maxDiaryDate.Value;
            this.Sections = sections;
        }


    }
}
