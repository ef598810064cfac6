/*
 * Declares contracts for reading a display line by index and for producing a TextLineDisplay.
 */
using XamarinTest;
using NoRA.Model;
using NoRA.View;

namespace NoRA.Controller
{
    public interface ITextLineDisplay { string GetLine(int index); }
    public interface INotifierDisplayPrinter
    {
        TextLineDisplay PrintDisplay();
    }
}
