namespace fallover
{
    /// <summary>
    /// An entry of an interface list: Text is shown, Value is the name that commands carry.
    /// </summary>
    public class ComboboxItem
    {
        public string Text { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
