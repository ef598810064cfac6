/*
 * Holds string constants for four arrow glyphs and a soft hyphen (U+00AD) named SPACE.
 */
namespace NoRA.Helper
{
    public class Arrow
    {
        public const string UP = "▲";
        public const string DOWN = "▼";
        public const string RIGHT = "►";
        public const string LEFT = "◄";
        public const string SPACE = "\u00AD";
    }
}
