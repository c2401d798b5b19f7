// Stand-in for RiffGT, the maker's RIFF/AVI header reader: the decoded main AVI header.
namespace RiffGT
{
    /// <summary>
    /// Main header of an AVI file, as read by RiffParser.GetAviHeader.
    /// </summary>
    public class DecodeHeader
    {
        uint microSecPerFrame;

        internal DecodeHeader(uint microSecPerFrame)
        {
            this.microSecPerFrame = microSecPerFrame;
        }

        /// <summary>
        /// Frames per second, 1e6 / dwMicroSecPerFrame: 40000 µs gives 25 fps.
        /// </summary>
        public double VideoDataRate
        {
            get { return 1e6 / microSecPerFrame; }
        }
    }
}
