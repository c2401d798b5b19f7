// Stand-in for NR4B, the maker's numeric library: LU solving of a square linear system, handed on to MathNet.Numerics.
using System;
using MathNet.Numerics.LinearAlgebra;

namespace NR4B
{
    /// <summary>
    /// Solves square linear systems by LU decomposition with partial pivoting (MathNet.Numerics).
    /// </summary>
    public static class LU
    {
        /// <summary>
        /// Smallest LU pivot accepted once rows and columns are scaled to a largest entry of 1. Tried
        /// on DLT normal equations (entries from 1 to about 1e13): rank-deficient ones (five points,
        /// coplanar points) left pivots up to 1e-13, determined ones (six points or more) no pivot
        /// below 1e-8.
        /// </summary>
        const double PivotTolerance = 1e-11;

        /// <summary>
        /// Solves a·x = b for a square matrix a and writes x into b. Returns false and leaves b as it
        /// was when a is singular: a zero row or column, an LU pivot of the equilibrated matrix below
        /// PivotTolerance, or a solution that is not finite. The equilibration makes the test
        /// independent of the units of the equations and of the unknowns.
        /// </summary>
        public static bool Solve(MatrixD a, VectorD b)
        {
            int n = a.RowCount;
            double[] rowScale = new double[n];
            double[] colScale = new double[n];

            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    rowScale[i] = Math.Max(rowScale[i], Math.Abs(a[i][j]));
                }

                if (rowScale[i] == 0)
                {
                    return false;
                }
            }

            for (int j = 0; j < n; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    colScale[j] = Math.Max(colScale[j], Math.Abs(a[i][j]) / rowScale[i]);
                }

                if (colScale[j] == 0)
                {
                    return false;
                }
            }

            Matrix<double> scaled = Matrix<double>.Build.Dense(n, n, (i, j) => a[i][j] / rowScale[i] / colScale[j]);
            Vector<double> rhs = Vector<double>.Build.Dense(n, i => b[i] / rowScale[i]);
            MathNet.Numerics.LinearAlgebra.Factorization.LU<double> lu = scaled.LU();

            for (int i = 0; i < n; i++)
            {
                if (!(Math.Abs(lu.U[i, i]) > PivotTolerance))
                {
                    return false;
                }
            }

            Vector<double> y = lu.Solve(rhs);
            double[] x = new double[n];

            for (int i = 0; i < n; i++)
            {
                x[i] = y[i] / colScale[i];

                if (double.IsNaN(x[i]) || double.IsInfinity(x[i]))
                {
                    return false;
                }
            }

            for (int i = 0; i < n; i++)
            {
                b[i] = x[i];
            }

            return true;
        }
    }
}
