// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
// The back buffer is a bitmap that Clear and SpriteBatch draw into; 3D draws and states are kept, not rasterized.
using System;
using System.Collections.Generic;
using SD = System.Drawing;

namespace Microsoft.Xna.Framework.Graphics
{
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
    }

    public class RenderState
    {
        public CullMode CullMode { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public bool DepthBufferEnable { get; set; }
    }

    public class DepthStencilBuffer { }

    public class GraphicsDevice
    {
        internal readonly SD.Bitmap BackBuffer;
        internal readonly List<KeyValuePair<string, Vector2>> Strings = new List<KeyValuePair<string, Vector2>>(); // drawn since the last Clear
        internal readonly RenderTarget2D[] RenderTargets = new RenderTarget2D[4];
        // The last DrawPrimitives/DrawIndexedPrimitives/DrawUserIndexedPrimitives call: its int arguments in order, and copies of its user data.
        internal PrimitiveType LastPrimitiveType;
        internal int[] LastDrawArguments;
        internal Array LastVertices;
        internal short[] LastIndices;

        internal GraphicsDevice()
        {
            // The back buffer is always 800 by 600 here, whatever is later set in
            // PresentationParameters.
            PresentationParameters = new PresentationParameters { BackBufferWidth = 800, BackBufferHeight = 600, BackBufferFormat = SurfaceFormat.Color };
            BackBuffer = new SD.Bitmap(800, 600);
            Viewport = new Viewport { Width = 800, Height = 600, MaxDepth = 1 };
            RenderState = new RenderState();
            Vertices = new VertexStreamCollection();
        }

        public PresentationParameters PresentationParameters { get; private set; }
        public Viewport Viewport { get; set; }
        public RenderState RenderState { get; private set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public VertexStreamCollection Vertices { get; private set; }

        public void Clear(Color color)
        {
            // This always fills the back buffer, even while a render target is set, whereas XNA
            // clears the current target.
            using (SD.Graphics g = SD.Graphics.FromImage(BackBuffer)) g.Clear(ToDrawing(color));
            Strings.Clear();
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget) { RenderTargets[renderTargetIndex] = renderTarget; }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            Keep(primitiveType, null, null, startVertex, primitiveCount);
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
            Keep(primitiveType, null, null, baseVertex, minVertexIndex, numVertices, startIndex, primitiveCount);
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, short[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
            Keep(primitiveType, (T[])vertexData.Clone(), (short[])indexData.Clone(), vertexOffset, numVertices, indexOffset, primitiveCount);
        }

        void Keep(PrimitiveType primitiveType, Array vertices, short[] indices, params int[] arguments)
        {
            LastPrimitiveType = primitiveType;
            LastVertices = vertices;
            LastIndices = indices;
            LastDrawArguments = arguments;
        }

        // Copies the back buffer into the texture's data.
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget) { resolveTarget.SetData(Texture2D.FromBitmap(BackBuffer)); }

        internal static SD.Color ToDrawing(Color c) { return SD.Color.FromArgb(c.A, c.R, c.G, c.B); }
    }
}
