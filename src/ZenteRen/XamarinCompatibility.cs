/*
 * Subclasses Editor and Button; the editor subclass turns spell checking off as soon as it is
 * constructed.
 */
using Xamarin.Forms;

namespace ZenteRen
{
    public class MyEditor : Editor
    {
        public MyEditor()
        {
            this.IsSpellCheckEnabled = false;
        }
    }

    public class MyButton : Button
    {
        public MyButton()
        {

        }

    }


}
