/*
 * Pairs a value with its display text; ToString returns that text.
 */
namespace GalroVan.Data
{
    public class LookupItemViewModel<T>
    {
        public T Value { get; set; }
        public string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
