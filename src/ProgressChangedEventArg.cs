/*
 * Callback signature for progress updates, carrying the sender and a ProgressChangedEventArg.
 */
namespace Ralralin
{
    public delegate void ProgressChangedDlg(object sender, ProgressChangedEventArg progressChangedEventArgs);
}
