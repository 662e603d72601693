using System;
using Microsoft.Xna.Framework;

namespace RalveRio
{
    /// <summary>
    /// A box with its own axes, built by Jacobi.CreateOBB where the points are; Rotation places it
    /// (a bone's skin matrix) and is Identity until set.
    /// </summary>
    public class OrientedBoundingBox
    {
        Vector3 center;
        Vector3[] axis;
        float[] extents;
        Matrix rotation = Matrix.Identity;

        internal OrientedBoundingBox(Vector3 center, Vector3[] axis, float[] extents)
        {
            this.center = center;
            this.axis = axis;
            this.extents = extents;
        }

        public Vector3 Center
        {
            get { return center; }
        }

        public Matrix Rotation
        {
            set { rotation = value; }
        }

        /// <summary>
        /// Separating-axis test of the two boxes, each placed by its own Rotation: the boxes'
        /// face normals and the cross products of their edges.
        /// </summary>
        public bool Intersects(OrientedBoundingBox obb)
        {
            Vector3[] a = Axes();
            Vector3[] b = obb.Axes();
            Vector3 d = Vector3.Transform(obb.center, obb.rotation) - Vector3.Transform(center, rotation);

            Vector3[] tests = new Vector3[15];
            for (int i = 0; i < 3; i++)
            {
                tests[i] = a[i];
                tests[i + 3] = b[i];
                for (int j = 0; j < 3; j++)
                {
                    tests[6 + i * 3 + j] = Vector3.Cross(a[i], b[j]);
                    // parallel edges give no axis
                    if (Vector3.Dot(tests[6 + i * 3 + j], tests[6 + i * 3 + j]) <= 1e-6f * Vector3.Dot(a[i], a[i]) * Vector3.Dot(b[j], b[j]))
                        tests[6 + i * 3 + j] = Vector3.Zero;
                }
            }
            foreach (Vector3 l in tests)
            {
                float r = 0f;
                for (int i = 0; i < 3; i++)
                {
                    r += extents[i] * Math.Abs(Vector3.Dot(a[i], l)) + obb.extents[i] * Math.Abs(Vector3.Dot(b[i], l));
                }
                if (Math.Abs(Vector3.Dot(d, l)) > r)
                    return false;
            }
            return true;
        }

        // The axes turned (and scaled) by Rotation.
        Vector3[] Axes()
        {
            Vector3[] h = new Vector3[3];
            for (int i = 0; i < 3; i++)
            {
                h[i] = Vector3.Transform(axis[i], rotation) - rotation.Translation;
            }
            return h;
        }
    }
}
