// Stand-in for NR4B, the maker's numeric library: a target (marker) found in an image.
namespace NR4B
{
    /// <summary>
    /// A target seen in an image: its position in pixels, its number and the surface it lies on.
    /// The DLT calibration reads x and y as image coordinates with the origin at the bottom-left
    /// corner and y pointing up.
    /// </summary>
    public class Target
    {
        public int x;
        public int y;
        public int id;
        public int surface;

        public Target(int x, int y, int id, int surface)
        {
            this.x = x;
            this.y = y;
            this.id = id;
            this.surface = surface;
        }
    }
}
