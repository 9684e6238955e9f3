/*
 * Pairs display text with an optional integer value for a selection list. ToString shows the text,
 * or an empty string when it is null.
 */
namespace CydaRio
{
    public class OurSelectListItemInt
    {
        public string Text { get; set; }
        /// <summary>
        /// Null only when left unset after the parameterless constructor or when assigned null.
        /// </summary>
        public int? Value { get; set; }

        public OurSelectListItemInt()
        {
        }

        public OurSelectListItemInt(string text, int value) : this()
        {
            Text = text;
            Value = value;
        }

        public override string ToString()
        {
            return Text ?? "";
        }
    }
}
