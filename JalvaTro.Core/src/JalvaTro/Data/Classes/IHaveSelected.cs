/*
 * Marks types that expose a settable Selected flag for selection state.
 */
namespace JalvaTro.Data.Classes
{
    public interface IHaveSelected
    {
        bool Selected { get; set; }
    }
}
