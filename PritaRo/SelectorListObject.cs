namespace PritaRo
{
    public class SelectorListObject
    {
        public string text { get; set; }

        // With no ItemTemplate, ListView shows each row's ToString().
        public override string ToString() => text;
    }
}
