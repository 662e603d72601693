// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Vector4(Vector3 v, float w) : this(v.X, v.Y, v.Z, w) { }

        public static float Dot(Vector4 a, Vector4 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W; }

        public static Vector4 Transform(Vector3 v, Matrix m)
        {
            return new Vector4(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                               v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                               v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43,
                               v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44);
        }
    }
}
