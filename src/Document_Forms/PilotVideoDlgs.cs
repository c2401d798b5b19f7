/*
 * Callback signature that delivers a ClapEventArg along with its source.
 */
namespace Ralralin.Document_Forms
{
    public delegate void PilotVideoDlg(object source, ClapEventArg clapEventArg);

}
