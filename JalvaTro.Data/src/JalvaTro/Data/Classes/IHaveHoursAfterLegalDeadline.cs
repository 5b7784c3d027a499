namespace JalvaTro.Data.Classes
{
    /// <summary>
    /// Null where no deadline overrun is recorded for the item.
    /// </summary>
    public interface IHaveHoursAfterLegalDeadline
    {
        /// <summary>
        /// Indicates how many hours the entry/photo report/attendance was created after the legal deadline
        /// </summary>
        int? HoursAfterLegalDeadline { get; set; }
    }
}
