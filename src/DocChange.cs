/*
 * Reasons a document change is reported, each passed to docChangeDlg callbacks with an untyped
 * payload object.
 */
namespace Ralralin
{
    public delegate void docChangeDlg(kDocChgReasons reason, object obj);

    /// <summary>
    /// Values are explicit and run from 1 to 22 with no gaps, so a default-initialized value of 0
    /// matches no member.
    /// </summary>
    public enum kDocChgReasons
    {
        NewCurrentTime = 1,
        NewCurrentIm = 2,
        EnterStopAnimation = 3,
        NewCurrentSearchIm = 4,
        AnimBackward = 5,
        AnimForward = 6,
        NewVideoTime = 7,
        ChannelTabChanged = 8,
        NewDataCollected = 9,
        NewPhoto = 10,
        QTOffsetChanged = 11,
        FPChanged = 12,
        AllDataChanged = 13,
        PDChanged = 14,
        PDImagChanged = 15,
        NewTempVideoRecorded = 16,
        NameChanged = 17,
        TestNumberChanged = 18,
        BlueChannelsChanged = 19,
        NewVideoSyncOffset = 20,
        VideoFilesTempWillMove = 21,
        VideoFilesSaved = 22
    }
}
