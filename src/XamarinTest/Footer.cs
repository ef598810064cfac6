/*
 * Plain data holder for one footer entry, with text, key, line, alignment, value and time.
 */
namespace XamarinTest
{
    public class Footer
    {
        public string Text { get; set; }
        public string Key { get; set; }
        public int Line { get; set; }
        public Alignment_e Alignment { get; set; }
        public string Value { get; set; }
        public string Time { get; set; }
    }
}
