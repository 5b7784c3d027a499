/*
 * Declares one method for types that render themselves as an HTML string.
 */
namespace JalvaTro.Core.ApiService
{
    public interface IHtmlString
    {
        string ToHtmlString();
    }
}
