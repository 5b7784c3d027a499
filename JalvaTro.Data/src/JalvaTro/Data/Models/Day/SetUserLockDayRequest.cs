/*
 * Carries a nullable lock flag, so null stays distinct from false.
 */
namespace JalvaTro.Data.Models.Day
{
    public class SetUserLockDayRequest
    {
        public bool? Lock { get; set; }
    }
}
