/*
 * Progress stages and outcomes of building and compressing an AVI.
 */
namespace Ralralin.InOut
{
    public enum AviMakerStatus
    {
        NoError = 0,
        /// <summary>
        /// Later members count up from here: StartBuildingAvi is 2 and UnknownError is 9.
        /// </summary>
        Started = 1,
        StartBuildingAvi,
        StartCompressAvi,
        InProgress,
        Ended,
        BuildFailled,
        CompressorNotFound,
        CompressionFailled,
        UnknownError
    }
}
