/*
 * NrLibNet: the numerical helpers the analyzer and the program's SmoothingFilter use — the
 * least-squares straight line (CFitResultNet) and the Savitzky-Golay filter coefficients
 * (CNrFilterNet.savgol). Both are plain least-squares computations on managed arrays.
 */
using System;

namespace NrLibNet
{
    /// <summary>
    /// A least-squares line y = Intercept + Slope * x; Fit makes it from a set of points.
    /// </summary>
    public class CFitResultNet
    {
        public double Slope;
        public double Intercept;

        public CFitResultNet()
        {
            Slope = 0;
            Intercept = 0;
        }

        /// <summary>
        /// Fits the line through the first n points (x[i], y[i]). When all x are equal the slope
        /// stays 0 and the intercept is the mean of y.
        /// </summary>
        public static CFitResultNet Fit(double[] x, double[] y, int n)
        {
            CFitResultNet res = new CFitResultNet();
            if (n < 1)
                return res;
            double sx = 0, sy = 0;
            for (int i = 0; i < n; i++)
            {
                sx += x[i];
                sy += y[i];
            }
            double mx = sx / n, my = sy / n, sxx = 0, sxy = 0;
            for (int i = 0; i < n; i++)
            {
                sxx += (x[i] - mx) * (x[i] - mx);
                sxy += (x[i] - mx) * (y[i] - my);
            }
            if (sxx > 0)
                res.Slope = sxy / sxx;
            res.Intercept = my - res.Slope * mx;
            return res;
        }
    }

    public class CNrFilterNet
    {
        /// <summary>
        /// Savitzky-Golay coefficients for a window of nl points left and nr points right of the
        /// centre: c[k] weighs the sample at offset k - nl (window order, left to right), so the
        /// weighted sum gives the ld-th coefficient of the polynomial of order m fitted by least
        /// squares over the window (ld = 0: the smoothed value at the centre). c is (re)allocated
        /// when it holds fewer than np values.
        /// </summary>
        public static void savgol(ref double[] c, int np, int nl, int nr, int ld, int m)
        {
            if (nl < 0 || nr < 0 || np < nl + nr + 1 || ld < 0 || ld > m || m > nl + nr)
                throw new ArgumentException("savgol: bad window, order or derivative");
            int n = m + 1;
            // Normal equations (A^T A) b = e_ld with A[k][i] = k^i over the window offsets k.
            double[,] a = new double[n, n + 1];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                    for (int k = -nl; k <= nr; k++)
                        a[i, j] += Math.Pow(k, i + j);
                a[i, n] = (i == ld) ? 1 : 0;
            }
            // Gauss-Jordan elimination with partial pivoting.
            for (int col = 0; col < n; col++)
            {
                int p = col;
                for (int r = col + 1; r < n; r++)
                    if (Math.Abs(a[r, col]) > Math.Abs(a[p, col]))
                        p = r;
                for (int k = 0; k <= n; k++)
                {
                    double t = a[p, k];
                    a[p, k] = a[col, k];
                    a[col, k] = t;
                }
                for (int r = 0; r < n; r++)
                {
                    if (r == col)
                        continue;
                    double f = a[r, col] / a[col, col];
                    for (int k = col; k <= n; k++)
                        a[r, k] -= f * a[col, k];
                }
            }
            if (c == null || c.Length < np)
                c = new double[np];
            // The coefficient of offset k is b . (1, k, k^2, ..., k^m).
            for (int k = -nl; k <= nr; k++)
            {
                double sum = 0, pw = 1;
                for (int i = 0; i < n; i++)
                {
                    sum += a[i, n] / a[i, i] * pw;
                    pw *= k;
                }
                c[k + nl] = sum;
            }
        }
    }
}
