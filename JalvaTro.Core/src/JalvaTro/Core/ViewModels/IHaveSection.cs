/*
 * Marks types that carry a settable Section from JalvaTro.Data.
 */
namespace JalvaTro.Core.ViewModels
{
    public interface IHaveSection
    {
        JalvaTro.Data.Section Section { get; set; }
    }
}
