// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
namespace Microsoft.Xna.Framework
{
    // The fields are internal: only the stand-in's SpriteBatch reads them.
    public struct Rectangle
    {
        internal int X, Y, Width, Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
    }
}
