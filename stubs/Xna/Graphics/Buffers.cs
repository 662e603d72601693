// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    // Copies elements of a struct array to or from raw bytes: element k at offset + k * stride.
    internal static class Raw
    {
        internal static void Copy<T>(T[] items, int startIndex, int count, byte[] bytes, int offset, int stride, bool toBytes) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            if (stride == 0) stride = size;
            GCHandle handle = GCHandle.Alloc(items, GCHandleType.Pinned);
            try
            {
                for (int k = 0; k < count; k++)
                {
                    IntPtr item = handle.AddrOfPinnedObject() + (startIndex + k) * size;
                    if (toBytes) Marshal.Copy(item, bytes, offset + k * stride, size);
                    else Marshal.Copy(bytes, offset + k * stride, item, size);
                }
            }
            finally { handle.Free(); }
        }
    }

    // Keeps its bytes; the device may be null (content loading).
    public class VertexBuffer
    {
        internal readonly byte[] Data;
        /// <summary>
        /// The device and usage are ignored and a null device is accepted, unlike XNA, whose
        /// VertexBuffer needs a device.
        /// </summary>
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage) { Data = new byte[sizeInBytes]; }
        public int SizeInBytes { get { return Data.Length; } }
        public void GetData<T>(T[] data) where T : struct { Raw.Copy(data, 0, data.Length, Data, 0, 0, false); }
        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            Raw.Copy(data, startIndex, elementCount, Data, offsetInBytes, vertexStride, false);
        }
        public void SetData<T>(T[] data) where T : struct { Raw.Copy(data, 0, data.Length, Data, 0, 0, true); }
    }

    public class VertexDeclaration
    {
        readonly VertexElement[] elements;
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { this.elements = (VertexElement[])elements.Clone(); }
        public VertexElement[] GetVertexElements() { return (VertexElement[])elements.Clone(); }

        public static int GetVertexStrideSize(VertexElement[] elements, int stream)
        {
            int stride = 0;
            foreach (VertexElement e in elements)
                if (e.Stream == stream) stride = Math.Max(stride, e.Offset + FormatSize(e.VertexElementFormat));
            return stride;
        }

        static int FormatSize(VertexElementFormat format)
        {
            switch (format)
            {
                case VertexElementFormat.Vector2: return 8;
                case VertexElementFormat.Vector3: return 12;
                case VertexElementFormat.Vector4: return 16;
                default: return 4; // Color, Byte4
            }
        }
    }

    public sealed class VertexStream
    {
        internal VertexBuffer Source;
        internal int OffsetInBytes, VertexStride;
        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
            Source = vertexBuffer;
            OffsetInBytes = offsetInBytes;
            VertexStride = vertexStride;
        }
    }

    public sealed class VertexStreamCollection
    {
        readonly VertexStream[] streams = { new VertexStream(), new VertexStream(), new VertexStream(), new VertexStream() };
        public VertexStream this[int index] { get { return streams[index]; } }
    }
}
