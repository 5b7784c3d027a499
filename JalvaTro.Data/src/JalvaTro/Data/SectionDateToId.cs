using System;

namespace JalvaTro.Data
{
    /// <summary>
    /// Packs a section and a date into one int as SSSSYMMDD. For example, section 12 and 2024-03-07
    /// give 120000+4000+300+7, which is 124307.
    /// </summary>
    public static class SectionDateToId
    {
        /// <summary>
        /// Generates record ID for supplied section ID and date
        /// </summary>
        /// <param name="sectionId">Diary section ID</param>
        /// <param name="date">Date of record</param>
        public static int ToInt(int sectionId, DateTime date)
        {
            // Only the last 4 digits of the section and the last digit of the year are kept, so
            // years ten apart collide. Section 12345 on 2024-03-07 uses 2345 and gives 23454307.
            return (sectionId % 10000) * 10000 + (date.Year % 10) * 1000 + date.Month * 100 + date.Day;
        }
    }
}
