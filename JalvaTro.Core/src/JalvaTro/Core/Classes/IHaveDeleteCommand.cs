/*
 * Declares a Delete action paired with a CanDelete flag that callers can check first.
 */
namespace JalvaTro.Core.Classes
{
    public interface IHaveDeleteCommand
    {
        void Delete();
        bool CanDelete { get; }
    }
}
