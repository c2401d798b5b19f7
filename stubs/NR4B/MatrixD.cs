// Stand-in for NR4B, the maker's numeric library: a dense matrix of doubles stored as rows.
namespace NR4B
{
    /// <summary>
    /// Dense matrix of doubles stored as an array of rows, so m[i][j] reads or writes row i, column j.
    /// </summary>
    public class MatrixD
    {
        double[][] rows;

        /// <summary>
        /// Matrix of the given size, all zero.
        /// </summary>
        public MatrixD(int rows, int cols)
        {
            this.rows = new double[rows][];

            for (int i = 0; i < rows; i++)
            {
                this.rows[i] = new double[cols];
            }

            ColumnCount = cols;
        }

        /// <summary>
        /// The row itself, not a copy: writing into it changes the matrix.
        /// </summary>
        public double[] this[int row]
        {
            get { return rows[row]; }
        }

        internal int RowCount
        {
            get { return rows.Length; }
        }

        internal int ColumnCount { get; private set; }

        /// <summary>
        /// The product AᵀA, a square matrix of ColumnCount rows.
        /// </summary>
        public MatrixD ATxA()
        {
            int n = ColumnCount;
            MatrixD result = new MatrixD(n, n);

            for (int i = 0; i < n; i++)
            {
                for (int j = i; j < n; j++)
                {
                    double sum = 0;

                    foreach (double[] row in rows)
                    {
                        sum += row[i] * row[j];
                    }

                    result.rows[i][j] = sum;
                    result.rows[j][i] = sum;
                }
            }

            return result;
        }

        /// <summary>
        /// The product Aᵀv, a vector of ColumnCount values; v has RowCount values.
        /// </summary>
        public VectorD ATxV(VectorD v)
        {
            VectorD result = new VectorD(ColumnCount);

            for (int j = 0; j < ColumnCount; j++)
            {
                double sum = 0;

                for (int i = 0; i < rows.Length; i++)
                {
                    sum += rows[i][j] * v[i];
                }

                result[j] = sum;
            }

            return result;
        }

        /// <summary>
        /// Copy of the block of the given size (rows, cols) whose top-left entry is (row, col).
        /// </summary>
        public MatrixD GetSubMatrix(int row, int col, int rows, int cols)
        {
            MatrixD result = new MatrixD(rows, cols);

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    result.rows[i][j] = this.rows[row + i][col + j];
                }
            }

            return result;
        }

        /// <summary>
        /// Copy of one column.
        /// </summary>
        public VectorD GetColumn(int col)
        {
            VectorD result = new VectorD(rows.Length);

            for (int i = 0; i < rows.Length; i++)
            {
                result[i] = rows[i][col];
            }

            return result;
        }
    }
}
