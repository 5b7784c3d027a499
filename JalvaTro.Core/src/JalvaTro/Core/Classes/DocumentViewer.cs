/*
 * Declares an abstract base type that has no members to inherit.
 */
namespace JalvaTro.Core.Classes
{
    public abstract class DocumentViewer
    {
    }
}
