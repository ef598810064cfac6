/*
 * Holds the Comming and Going switches together with a Layerid.
 */
using Xamarin.Forms;

namespace ZenteRen
{
    class LayerSwitches
    {

        internal Switch Comming { get; set; }
        internal Switch Going { get; set; }
        internal int Layerid { get; set; }

    }
}
