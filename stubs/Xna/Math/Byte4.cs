// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    // Four unsigned bytes; X is the lowest byte of PackedValue.
    [StructLayout(LayoutKind.Sequential)]
    public struct Byte4
    {
        public uint PackedValue { get; set; }

        public Byte4(Vector4 v) : this() { PackedValue = Pack(v.X) | Pack(v.Y) << 8 | Pack(v.Z) << 16 | Pack(v.W) << 24; }

        public Vector4 ToVector4()
        {
            uint p = PackedValue;
            return new Vector4(p & 255, p >> 8 & 255, p >> 16 & 255, p >> 24);
        }

        static uint Pack(float f) { return (uint)Math.Round(MathHelper.Clamp(f, 0, 255)); }
    }
}
