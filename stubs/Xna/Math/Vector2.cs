// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero { get { return new Vector2(0, 0); } }
        public static Vector2 One { get { return new Vector2(1, 1); } }
        public static Vector2 UnitX { get { return new Vector2(1, 0); } }

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }

        public void Normalize()
        {
            float s = 1f / Length();
            X *= s; Y *= s;
        }

        public static float Dot(Vector2 a, Vector2 b) { return a.X * b.X + a.Y * b.Y; }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator -(Vector2 v) { return new Vector2(-v.X, -v.Y); }
        public static Vector2 operator *(Vector2 v, float s) { return new Vector2(v.X * s, v.Y * s); }
        public static Vector2 operator *(float s, Vector2 v) { return v * s; }
    }
}
