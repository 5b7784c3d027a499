/*
 * Concrete lock record, since LockableEntry itself is abstract. Day uses it.
 */
namespace JalvaTro.Data
{
	public class LockInfo : LockableEntry
	{
	}
}
