using System.Collections.Generic;

namespace ZenteRen.Api
{
    /// <summary>
    /// Object licences sent by the box: object ("FAT", "FBF", "Bed", "NF3x/5x") to right ("r",
    /// "w") to "1" (granted) or "0". Reading a missing object or right gives a refused "0" instead
    /// of throwing.
    /// </summary>
    public class ObjektLizenzen : Dictionary<string, ObjektLizenzen.Rechte>
    {
        public new Rechte this[string _obj]
        {
            get
            {
                Rechte r;
                if (TryGetValue(_obj, out r) && r != null)
                {
                    return r;
                }
                return new Rechte();
            }
            set
            {
                base[_obj] = value;
            }
        }

        public class Rechte : Dictionary<string, string>
        {
            public new string this[string _right]
            {
                get
                {
                    string v;
                    if (TryGetValue(_right, out v) && v != null)
                    {
                        return v;
                    }
                    return "0";
                }
                set
                {
                    base[_right] = value;
                }
            }
        }
    }

    /// <summary>
    /// End rules of revision and test mode; 0 means the rule is off.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class EndState
    {
        public int RevisionEndWith;
        public int TestModeEndWith;
        public int EinzelTestModeWirktAufAlle;
    }
}
