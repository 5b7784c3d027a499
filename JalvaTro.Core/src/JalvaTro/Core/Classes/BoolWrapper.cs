/*
 * Holds one bool in a mutable object that callers can share.
 */
namespace JalvaTro.Core.Classes
{
    public class BoolWrapper
    {
        public BoolWrapper(bool value)
        {
            Value = value;
        }
        public bool Value { get; set; }
    }
}
