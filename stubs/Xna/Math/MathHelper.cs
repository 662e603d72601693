// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float Pi = 3.14159265f;

        public static float Clamp(float value, float min, float max) { return value > max ? max : value < min ? min : value; }

        public static float ToRadians(float degrees) { return degrees * (Pi / 180f); }
    }
}
