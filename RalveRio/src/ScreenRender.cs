/*
 * Draws a quad covering the full -1..1 clip-space square in X and Y, with texture coordinates laid
 * out so the texture fills the screen upright. LoadContent builds the vertex declaration, the four
 * vertices' texture coordinates and the index list; RenderScreen then fills in the positions and
 * draws two triangles from them. Z is never written, so it stays 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RalveRio
{
    /// <summary>
    /// 전체 화면 사각형을 렌더링하는 컴포넌트.
    /// </summary>
    public class ScreenRender : DrawableGameComponent
    {
        public ScreenRender(Game game)
            : base(game)
        {
        }
        /// <summary>
        /// LoadContent creates vertexDecl, verts (four entries) and ib (six indices, two clockwise
        /// triangles), which RenderScreen reads.
        /// </summary>
        VertexDeclaration vertexDecl;
        VertexPositionTexture[] verts;
        short[] ib;
        protected override void LoadContent()
        {
            vertexDecl = new VertexDeclaration(GraphicsDevice, VertexPositionTexture.VertexElements);
            // Texture coordinates of the corners RenderScreen writes: bottom-right, bottom-left,
            // top-left, top-right.
            verts = new VertexPositionTexture[4];
            verts[0].TextureCoordinate = new Vector2(1, 1);
            verts[1].TextureCoordinate = new Vector2(0, 1);
            verts[2].TextureCoordinate = new Vector2(0, 0);
            verts[3].TextureCoordinate = new Vector2(1, 0);
            ib = new short[] { 0, 1, 2, 2, 3, 0 };
            base.LoadContent();
        }
        /// <summary>
        /// 명시적으로 전체 화면 사각형을 그린다.
        /// </summary>
        public void RenderScreen()
        {
            // The quad's X and Y limits, -1 and 1 on both axes.
            Vector2 fsq_mins = -Vector2.One;
            Vector2 fsq_maxs = Vector2.One;

            // The device is taken from the game's registered graphics service.
            IGraphicsDeviceService graphicsService =
            (IGraphicsDeviceService)Game.Services.GetService(
                    typeof(IGraphicsDeviceService));

            GraphicsDevice device = graphicsService.GraphicsDevice;

            // The declaration built in LoadContent has to be set before the vertex array is drawn.
            device.VertexDeclaration = vertexDecl;

            // Positions are rewritten on each call; paired with LoadContent's texture coordinates,
            // bottom-left (-1, -1) samples (0, 1) and top-right (1, 1) samples (1, 0).
            verts[0].Position.X = fsq_maxs.X;
            verts[0].Position.Y = fsq_mins.Y;

            verts[1].Position.X = fsq_mins.X;
            verts[1].Position.Y = fsq_mins.Y;

            verts[2].Position.X = fsq_mins.X;
            verts[2].Position.Y = fsq_maxs.Y;

            verts[3].Position.X = fsq_maxs.X;
            verts[3].Position.Y = fsq_maxs.Y;

            // Draws the four vertices as two triangles through the six indices.
            device.DrawUserIndexedPrimitives<VertexPositionTexture>(
                PrimitiveType.TriangleList,
                verts,
                0,
                4,
                ib,
                0,
                2);
        }
    }
}
