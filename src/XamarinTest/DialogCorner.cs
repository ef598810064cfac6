/*
 * Declares dialog outcome states and an interface that exposes a dialog's result.
 */
namespace XamarinTest
{
    public enum DialogResult_e
    {
        Pending,
        Abort,
        Success
    }
    

    public interface IDialogResult
    {
        DialogResult_e Result { get; }
    }


}
