// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
namespace Microsoft.Xna.Framework.Graphics
{
    public struct VertexElement
    {
        internal readonly short Stream;
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }
        public short Offset { get; private set; }
        public VertexElementFormat VertexElementFormat { get; private set; }
        public VertexElementUsage VertexElementUsage { get; private set; }
        public byte UsageIndex { get; private set; }
    }

    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;
        public const int SizeInBytes = 20;
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }
}
