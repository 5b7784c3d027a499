/*
 * Diary day record holding date, notes, signatures and per-section data flags, plus a lock state
 * that two read-only checks interpret.
 */
using System;
using System.Collections.Generic;
using GalroVan.Data;
using GalroVan.Data.Classes;
using GalroVan.Data.Models;
using JalvaTro.Data.Classes;
using JalvaTro.Data.Models.Day;

namespace JalvaTro.Data
{
	public class Day : BaseEditableSyncModel
	{
		public int DiaryId { get; set; }

		public DateTime Date { get; set; }

		public bool NonWorkingDay { get; set; }

		public bool HasAnyData { get; set; }

		/// <summary>
		/// A null LockInfo counts as locked. Otherwise any Lock value other than None locks the
		/// day.
		/// </summary>
		public bool IsLocked => this.LockInfo == null || this.LockInfo.Lock != Lock.None;

	    /// <summary>
	    /// Same as IsLocked, except a Lock of exactly UserLock gives false. Because &amp;&amp;
	    /// binds before ||, a null LockInfo still gives true.
	    /// </summary>
	    public bool IsLockedExceptUserLock => this.LockInfo == null || this.LockInfo.Lock != Lock.None && !(this.LockInfo.Lock == Lock.UserLock);
        
	    public DataState DataState { get; set; } = DataState.Done;

		public LockInfo LockInfo { get; set; }

		public string PublicNote { get; set; }
		public string PrivateNote { get; set; }

		public List<DailyReportSignature> DailyReportSignatures { get; set; }

		public List<DaySectionDataInfo> SectionsHasAnyData { get; set; }

		public DataSource Source { get; set; }
    }
}
