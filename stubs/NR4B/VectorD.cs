// Stand-in for NR4B, the maker's numeric library: a dense vector of doubles.
using System;

namespace NR4B
{
    /// <summary>
    /// Dense vector of doubles, indexed from 0.
    /// </summary>
    public class VectorD
    {
        double[] values;

        /// <summary>
        /// Vector of the given size, all zero.
        /// </summary>
        public VectorD(int size)
        {
            values = new double[size];
        }

        /// <summary>
        /// Vector holding a copy of the given values.
        /// </summary>
        public VectorD(double[] values)
        {
            this.values = (double[])values.Clone();
        }

        public double this[int i]
        {
            get { return values[i]; }
            set { values[i] = value; }
        }

        /// <summary>
        /// A copy of the values.
        /// </summary>
        public static explicit operator double[](VectorD v)
        {
            return (double[])v.values.Clone();
        }

        /// <summary>
        /// Euclidean length.
        /// </summary>
        public double Norm()
        {
            double sum = 0;

            foreach (double x in values)
            {
                sum += x * x;
            }

            return Math.Sqrt(sum);
        }

        public VectorD Copy()
        {
            return new VectorD(values);
        }

        /// <summary>
        /// Multiplies every value in place by factor.
        /// </summary>
        public void Scale(double factor)
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] *= factor;
            }
        }
    }
}
