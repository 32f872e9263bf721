/*
 * Pairs display text with any value for list controls, which show each item through ToString, here
 * the Text.
 */
namespace AppTrackerUtilities.Helpers
{
    public class ComboObjectItem
    {
        public string Text;
        public object Value;

        public ComboObjectItem(string Text, object Value)
        {
            this.Text = Text;
            this.Value = Value;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
