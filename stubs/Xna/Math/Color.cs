// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    // Four bytes in the order R, G, B, A; the components are internal, read by the stand-in's graphics.
    [StructLayout(LayoutKind.Sequential)]
    public struct Color
    {
        internal byte R, G, B, A;

        internal Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }

        // Components from 0 to 1; alpha is opaque.
        public Color(Vector3 v) : this(Pack(v.X), Pack(v.Y), Pack(v.Z), 255) { }

        public static Color CornflowerBlue { get { return new Color(100, 149, 237, 255); } }
        public static Color White { get { return new Color(255, 255, 255, 255); } }

        static byte Pack(float f) { return (byte)Math.Round(MathHelper.Clamp(f, 0, 1) * 255f); }
    }
}
