namespace JalvaTro.Core.Classes
{
    /// <summary>
    /// Holds a string in a reference type: an item of the autocomplete lists and the result the
    /// description editor returns on closing. ToString gives the text, so a list shows it as is.
    /// </summary>
    public class TextObject
    {
        public TextObject(string text)
        {
            Text = text;
        }
        public string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
