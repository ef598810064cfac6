namespace ZenteRen
{
    /// <summary>
    /// A platform-neutral RGB colour; cast it to Xamarin.Forms.Color where a view needs one.
    /// </summary>
    public class UniColor
    {
        public int R { get; private set; }
        public int G { get; private set; }
        public int B { get; private set; }

        /// <summary>
        /// Each part from 0 to 255.
        /// </summary>
        public static UniColor RGB(int _r, int _g, int _b)
        {
            return new UniColor() { R = _r, G = _g, B = _b };
        }

        public static explicit operator Xamarin.Forms.Color(UniColor _color)
        {
            return Xamarin.Forms.Color.FromRgb(_color.R, _color.G, _color.B);
        }
    }
}
