// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework
{
    // X, Y and Z are the only instance fields: callers assign them one by one on an unassigned local.
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 One { get { return new Vector3(1, 1, 1); } }
        public static Vector3 Up { get { return new Vector3(0, 1, 0); } }

        public void Normalize() { this *= 1f / (float)Math.Sqrt(Dot(this, this)); }

        public static Vector3 Normalize(Vector3 v) { v.Normalize(); return v; }
        public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        public static Vector3 Clamp(Vector3 v, Vector3 min, Vector3 max) { return new Vector3(MathHelper.Clamp(v.X, min.X, max.X), MathHelper.Clamp(v.Y, min.Y, max.Y), MathHelper.Clamp(v.Z, min.Z, max.Z)); }
        public static float Distance(Vector3 a, Vector3 b) { Vector3 d = a - b; return (float)Math.Sqrt(Dot(d, d)); }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static void Cross(ref Vector3 a, ref Vector3 b, out Vector3 result) { result = Cross(a, b); }

        public static void Lerp(ref Vector3 a, ref Vector3 b, float amount, out Vector3 result) { result = a + (b - a) * amount; }

        public static Vector3 Transform(Vector3 v, Matrix m)
        {
            return new Vector3(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                               v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                               v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 v) { return new Vector3(-v.X, -v.Y, -v.Z); }
        public static Vector3 operator *(Vector3 v, float s) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }
        public static Vector3 operator *(float s, Vector3 v) { return v * s; }
        public static Vector3 operator /(Vector3 v, float s) { return new Vector3(v.X / s, v.Y / s, v.Z / s); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Vector3 && this == (Vector3)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 31 ^ Z.GetHashCode() * 961; }
    }
}
