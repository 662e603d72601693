// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System.Runtime.InteropServices;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    // Row vectors (v * M), translation in M41..M43, right-handed; System.Numerics has the same conventions.
    [StructLayout(LayoutKind.Sequential)]
    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14; M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34; M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static Matrix Identity { get { return FromN(N.Matrix4x4.Identity); } }

        public Vector3 Translation
        {
            get { return new Vector3(M41, M42, M43); }
            set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
        }

        public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            N.Vector3 s, t;
            N.Quaternion r;
            bool done = N.Matrix4x4.Decompose(ToN(this), out s, out r, out t);
            scale = FromN(s); rotation = FromN(r); translation = FromN(t);
            return done;
        }

        public float Determinant() { return ToN(this).GetDeterminant(); }

        public static Matrix CreateFromQuaternion(Quaternion q) { return FromN(N.Matrix4x4.CreateFromQuaternion(ToN(q))); }
        public static void CreateFromQuaternion(ref Quaternion q, out Matrix result) { result = CreateFromQuaternion(q); }

        public static Matrix CreateLookAt(Vector3 position, Vector3 target, Vector3 up)
        {
            return FromN(N.Matrix4x4.CreateLookAt(ToN(position), ToN(target), ToN(up)));
        }

        // Depth is mapped to 0..1.
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float near, float far)
        {
            return FromN(N.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, near, far));
        }

        public static Matrix CreateRotationY(float radians) { return FromN(N.Matrix4x4.CreateRotationY(radians)); }
        public static Matrix CreateRotationZ(float radians) { return FromN(N.Matrix4x4.CreateRotationZ(radians)); }
        public static Matrix CreateTranslation(Vector3 v) { return FromN(N.Matrix4x4.CreateTranslation(ToN(v))); }

        public static Matrix Invert(Matrix m)
        {
            N.Matrix4x4 r;
            N.Matrix4x4.Invert(ToN(m), out r);
            return FromN(r);
        }

        public static Matrix Transpose(Matrix m) { return FromN(N.Matrix4x4.Transpose(ToN(m))); }

        public static Matrix operator *(Matrix a, Matrix b) { return FromN(ToN(a) * ToN(b)); }
        public static Matrix operator /(Matrix m, float d) { return FromN(ToN(m) * (1f / d)); }
        public static bool operator ==(Matrix a, Matrix b) { return ToN(a) == ToN(b); }
        public static bool operator !=(Matrix a, Matrix b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Matrix && this == (Matrix)obj; }
        public override int GetHashCode() { return ToN(this).GetHashCode(); }

        internal static N.Matrix4x4 ToN(Matrix m)
        {
            return new N.Matrix4x4(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                                   m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
        }

        internal static Matrix FromN(N.Matrix4x4 m)
        {
            return new Matrix(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                              m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
        }

        internal static N.Vector3 ToN(Vector3 v) { return new N.Vector3(v.X, v.Y, v.Z); }
        internal static Vector3 FromN(N.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }
        internal static N.Quaternion ToN(Quaternion q) { return new N.Quaternion(q.X, q.Y, q.Z, q.W); }
        internal static Quaternion FromN(N.Quaternion q) { return new Quaternion(q.X, q.Y, q.Z, q.W); }
    }
}
