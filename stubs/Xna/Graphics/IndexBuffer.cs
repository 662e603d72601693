// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>Keeps a mesh's indices as bytes, 16 or 32 bits each.</summary>
    public class IndexBuffer
    {
        readonly byte[] data;

        internal IndexBuffer(IndexElementSize indexElementSize, byte[] data)
        {
            IndexElementSize = indexElementSize;
            this.data = data;
        }

        public IndexElementSize IndexElementSize { get; private set; }

        public int SizeInBytes { get { return data.Length; } }

        public void GetData<T>(T[] data) where T : struct
        {
            GetData(0, data, 0, data.Length);
        }

        /// <summary>Copies elementCount elements from offsetInBytes into data from startIndex on.</summary>
        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount) where T : struct
        {
            Raw.Copy(data, startIndex, elementCount, this.data, offsetInBytes, 0, false);
        }
    }
}
