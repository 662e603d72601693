using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace RalveRio
{
    /// <summary>
    /// Fits an oriented box to points: its axes are the eigenvectors of the points' covariance,
    /// found by Jacobi rotations; its centre and half-lengths come from the points projected on them.
    /// </summary>
    public static class Jacobi
    {
        public static OrientedBoundingBox CreateOBB(List<Vector3> points)
        {
            // mean of the points
            Vector3 mean = Vector3.Zero;
            foreach (Vector3 p in points)
            {
                mean += p;
            }
            mean = mean * (1f / points.Count);

            // covariance matrix
            double[,] a = new double[3, 3];
            foreach (Vector3 p in points)
            {
                double[] d = { p.X - mean.X, p.Y - mean.Y, p.Z - mean.Z };
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        a[i, j] += d[i] * d[j] / points.Count;
            }

            // Jacobi rotations zero the largest off-diagonal entry in turn; v's columns become the
            // eigenvectors
            double[,] v = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            for (int n = 0; n < 50; n++)
            {
                int p = 0, q = 1;
                if (Math.Abs(a[0, 2]) > Math.Abs(a[p, q])) { p = 0; q = 2; }
                if (Math.Abs(a[1, 2]) > Math.Abs(a[p, q])) { p = 1; q = 2; }
                if (Math.Abs(a[p, q]) < 1e-12)
                    break;
                double theta = 0.5 * Math.Atan2(2 * a[p, q], a[q, q] - a[p, p]);
                double[,] r = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
                r[p, p] = r[q, q] = Math.Cos(theta);
                r[p, q] = Math.Sin(theta);
                r[q, p] = -r[p, q];
                a = Mul(Mul(Transpose(r), a), r);
                v = Mul(v, r);
            }

            // project the points on each axis for the centre and the half-lengths
            Vector3[] axis = new Vector3[3];
            float[] extents = new float[3];
            Vector3 center = Vector3.Zero;
            for (int k = 0; k < 3; k++)
            {
                axis[k] = new Vector3((float)v[0, k], (float)v[1, k], (float)v[2, k]);
                float min = float.MaxValue, max = float.MinValue;
                foreach (Vector3 p in points)
                {
                    float t = Vector3.Dot(p, axis[k]);
                    min = Math.Min(min, t);
                    max = Math.Max(max, t);
                }
                center += axis[k] * ((min + max) * 0.5f);
                extents[k] = (max - min) * 0.5f;
            }
            return new OrientedBoundingBox(center, axis, extents);
        }

        static double[,] Mul(double[,] x, double[,] y)
        {
            double[,] m = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        m[i, j] += x[i, k] * y[k, j];
            return m;
        }

        static double[,] Transpose(double[,] x)
        {
            double[,] m = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    m[i, j] = x[j, i];
            return m;
        }
    }
}
