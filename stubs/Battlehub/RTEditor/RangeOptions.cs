// Stand-in for Battlehub's RangeOptions: the named options that an OptionsEditor offers.
namespace Battlehub.RTEditor
{
    public class RangeOptions
    {
        public class Option
        {
            public Option(string text, object value = null) { Text = text; Value = value; }

            public string Text { get; }
            public object Value { get; }
        }
    }
}
