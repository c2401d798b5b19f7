// Stand-in for NR4B, the maker's numeric library: a point in the plane or in space, in double precision.
namespace NR4B
{
    /// <summary>
    /// Point with double coordinates; Z stays 0 for a point built from two coordinates.
    /// </summary>
    public class PointD
    {
        /// <summary>
        /// Point in the plane (Z = 0).
        /// </summary>
        public PointD(double x, double y)
            : this(x, y, 0)
        {
        }

        /// <summary>
        /// Point in space.
        /// </summary>
        public PointD(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }
}
