/*
 * Copies diary-day data between the server response model, the in-memory Day and the SQLite row
 * DayOfflineModel. Each Map overload writes into the target it is given and returns that same
 * instance. Server and local loads set Source to match. The offline round trip keeps only the
 * fields the row has columns for.
 */
using System;
using System.Collections.Generic;
using JalvaTro.Data.Helpers;
using JalvaTro.Data.Models.Day;

namespace JalvaTro.Data.DbModels
{
    public class DayMapper
    {
        /// <summary>
        /// Fills a Day from a server response. Both lists are rebuilt on every call, so earlier
        /// contents are dropped, and a null source list gives an empty list rather than null.
        /// </summary>
        public static Day Map(Day target, DayResponseModel source)
        {
            target.Date = source.Date;
            // UpdatedAt is overwritten only when the text parses; otherwise the target keeps its
            // old value.
            if (DateTime.TryParse(source.UpdatedAt, out var updatedAt))
            {
                target.UpdatedAt = updatedAt; 
            }

            target.DiaryId = source.DiaryId;
            target.HasAnyData = source.HasAnyData;
            target.NonWorkingDay = source.NonWorkingDay;
            target.LockInfo = source.LockInfo;
            target.Source = DataSource.Server;
            target.PublicNote = source.PublicNote;
            target.PrivateNote = source.PrivateNote;

            target.DailyReportSignatures = new List<DailyReportSignature>();
            if (source.DailyReportSignatures != null)
            {
                foreach (var item in source.DailyReportSignatures)
                {
                    var daily = new DailyReportSignature {Name = item.Name};
                    if (item.SignedAt.HasValue)
                    {
                        daily.SignedAt = item.SignedAt.Value;
                    }
                
                    target.DailyReportSignatures.Add(daily);
                }
            }

            target.SectionsHasAnyData = new List<DaySectionDataInfo>();
            if (source.SectionsHasAnyData != null)
            {
                foreach (var item in source.SectionsHasAnyData)
                {
                    var sectionsHasAny = new DaySectionDataInfo
                    {
                        HasAnyData = item.HasAnyData,
                        SectionId = item.SectionId,
                        Type = item.Type
                    };

                    target.SectionsHasAnyData.Add(sectionsHasAny);
                }
            }

            return target;
        }

        /// <summary>
        /// Saves a Day into its offline row; signatures, section flags and UpdatedAt are not
        /// stored.
        /// </summary>
        public static DayOfflineModel Map(DayOfflineModel target, Day source)
        {
            // The key joins diary and date: DiaryId 7 gives "7." plus the eight-digit yyyyMMdd
            // date, so the same diary day always maps to the same key.
            target.Id = source.DiaryId + "." + source.Date.ToString("yyyyMMdd");
            target.Date = source.Date;
            target.DiaryId = source.DiaryId;
            target.HasAnyData = source.HasAnyData;
            target.NonWorkingDay = source.NonWorkingDay;
            target.EditState = source.EditState;
            // Without LockInfo the three lock columns keep what the target already held.
            if (source.LockInfo != null)
            {
                // Lock is a flags enum, so combined bits survive the cast: TemporaryLock plus
                // UserLock is stored as 10.
                target.Lock = (byte)source.LockInfo.Lock;
                target.TemporaryLockedByUser = source.LockInfo.TemporaryLockedBy;
                target.TemporaryLockSince = source.LockInfo.TemporaryLockedAt;
            }

            target.DataState = (byte)source.DataState;
            target.PublicNote = source.PublicNote;
            target.PrivateNote = source.PrivateNote;

            return target;
        }

        /// <summary>
        /// LockInfo is always recreated, so a row with Lock 0 comes back as Lock.None, and members
        /// without columns keep the target's values.
        /// </summary>
        public static Day Map(Day target, DayOfflineModel source)
        {
            target.Date = source.Date;
            target.DiaryId = source.DiaryId;
            target.HasAnyData = source.HasAnyData;
            target.NonWorkingDay = source.NonWorkingDay;
            target.EditState = source.EditState;
            target.LockInfo = new LockInfo()
            {
                Lock = (Lock)source.Lock,
                TemporaryLockedBy = source.TemporaryLockedByUser,
                TemporaryLockedAt = source.TemporaryLockSince
            };
            target.Source = DataSource.Local;
            target.DataState = (DataState)source.DataState;
            target.PublicNote = source.PublicNote;
            target.PrivateNote = source.PrivateNote;
            return target;
        }

        private static DateTime? ParseDate(string source)
        {

            DateTime? result = default(DateTime?);
            if (DateTime.TryParse(source, out DateTime resultTemp))
            {
                result = resultTemp;
            }

            return result;
        }
    }
}
