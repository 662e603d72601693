// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
namespace Microsoft.Xna.Framework.Graphics
{
    public enum BufferUsage { WriteOnly }
    public enum CullMode { CullCounterClockwiseFace }
    public enum ImageFileFormat { Bmp }
    public enum IndexElementSize { SixteenBits, ThirtyTwoBits }
    public enum PrimitiveType { TriangleList, TriangleStrip }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteBlendMode { None }
    public enum SpriteSortMode { Deferred, Immediate }
    public enum SurfaceFormat { Color, Vector4 }
    public enum TextureUsage { None, Linear }
    /// <summary>
    /// This holds only five of XNA's vertex element formats.
    /// </summary>
    public enum VertexElementFormat { Vector2, Vector3, Vector4, Color, Byte4 }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, Normal, TextureCoordinate, Color, Binormal, Tangent, BlendIndices, BlendWeight }
}
