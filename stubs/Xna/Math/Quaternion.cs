// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System.Runtime.InteropServices;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Quaternion
    {
        public float X, Y, Z, W;

        /// <summary>
        /// The constructor is internal here, so only this assembly and Tests can call it; XNA's
        /// four-float Quaternion constructor is public.
        /// </summary>
        internal Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public static float Dot(Quaternion a, Quaternion b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W; }

        public static Quaternion CreateFromRotationMatrix(Matrix m)
        {
            return Matrix.FromN(N.Quaternion.CreateFromRotationMatrix(Matrix.ToN(m)));
        }

        public static void CreateFromRotationMatrix(ref Matrix m, out Quaternion result) { result = CreateFromRotationMatrix(m); }

        // Component-wise, taking the shorter way round, then normalized.
        public static void Lerp(ref Quaternion a, ref Quaternion b, float amount, out Quaternion result)
        {
            result = Matrix.FromN(N.Quaternion.Lerp(Matrix.ToN(a), Matrix.ToN(b), amount));
        }

        public static Quaternion operator *(Quaternion q, float s) { return new Quaternion(q.X * s, q.Y * s, q.Z * s, q.W * s); }
    }
}
