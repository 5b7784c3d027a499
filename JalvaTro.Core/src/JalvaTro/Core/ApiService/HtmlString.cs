/*
 * Wraps a string as IHtmlString; both ToHtmlString and ToString return it unchanged, null
 * included.
 */
namespace JalvaTro.Core.ApiService
{
    public class HtmlString : IHtmlString
    {
        string value = null;

        public HtmlString(string value)
        {
            this.value = value;
        }
        public string ToHtmlString()
        {
            return value;
        }

        public override string ToString()
        {
            return value;
        }
    }
}
