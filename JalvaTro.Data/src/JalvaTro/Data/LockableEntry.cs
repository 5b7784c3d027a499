/*
 * Base for records that carry a Lock value, plus who set a temporary or full lock and when.
 */
using System;
using GalroVan.Data;

namespace JalvaTro.Data
{
	public abstract class LockableEntry : BaseEditableSyncModel
	{
		public Lock Lock { get; set; }

		public DateTime? TemporaryLockedAt { get; set; }

		public string TemporaryLockedBy { get; set; }

		public DateTime? LockedAt { get; set; }

		public string LockedBy { get; set; }
	}
}
