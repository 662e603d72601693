using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using RalveRio;
using Xunit;
using SD = System.Drawing;

namespace Tests
{
    public class ScreenTests
    {
        // Once its content has loaded, RenderScreen hands the device a quad over -1..1 whose
        // texture coordinates fit its corners, as two clockwise triangles (kept by counter-clockwise
        // culling) that cover it; DrawScreen draws the texture tinted over the whole back buffer.
        [Fact]
        public void RenderScreenAndDrawScreen()
        {
            Game game = new Game();
            new GraphicsDeviceManager(game);
            GraphicsDevice device = game.GraphicsDevice;
            ScreenRender screen = new ScreenRender(game);
            game.Components.Add(screen);
            screen.Initialize();
            screen.RenderScreen();

            Assert.Equal(VertexPositionTexture.VertexElements, device.VertexDeclaration.GetVertexElements());
            Assert.Equal(new[] { 0, 4, 0, 2 }, device.LastDrawArguments);
            VertexPositionTexture[] v = (VertexPositionTexture[])device.LastVertices;
            foreach (VertexPositionTexture p in v)
            {
                Assert.Equal(new Vector2(1, 1), new Vector2(Math.Abs(p.Position.X), Math.Abs(p.Position.Y)));
                Assert.Equal(new Vector2((p.Position.X + 1) / 2, (1 - p.Position.Y) / 2), p.TextureCoordinate);
            }
            Assert.Equal(4, v.Select(p => p.Position).Distinct().Count());
            int[] ix = device.LastIndices.Select(i => (int)i).ToArray();
            Assert.Equal(6, ix.Length);
            for (int i = 0; i < 6; i += 3)
            {
                Vector3 a = v[ix[i]].Position, b = v[ix[i + 1]].Position, c = v[ix[i + 2]].Position;
                Assert.True((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X) < 0);
            }
            // The corners left out of the two triangles are opposite, so they share a diagonal.
            Vector3 out1 = v[Enumerable.Range(0, 4).Except(ix.Take(3)).Single()].Position;
            Vector3 out2 = v[Enumerable.Range(0, 4).Except(ix.Skip(3)).Single()].Position;
            Assert.Equal(-out1, out2);

            Texture2D texture = new Texture2D(device, 1, 1, 1, TextureUsage.None, SurfaceFormat.Color);
            texture.SetData(new[] { Color.White });
            ScreenHelper.DrawScreen(new SpriteBatch(device), texture, 800, 600, TestAssets.Load<Effect>("1"), new Color(new Vector3(1, 0.5f, 0)));
            foreach (SD.Point at in new[] { new SD.Point(0, 0), new SD.Point(799, 599) })
                Assert.Equal(SD.Color.FromArgb(255, 255, 128, 0).ToArgb(), device.BackBuffer.GetPixel(at.X, at.Y).ToArgb());
        }

        [Fact]
        public void GetFPSAfterASecond()
        {
            FpsComponent fps = new FpsComponent(new Game());
            for (int i = 0; i < 90; i++)
                fps.Update(new GameTime(TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60)));
            Assert.Equal(60, fps.GetFPS(), 1);
        }

        // Presses PrintScreen on updates 2 and 4, releases it on 3 and 5, exits on 6; each frame
        // clears to a red that tells its number.
        class Presser : DrawableGameComponent
        {
            int frame;
            public Presser(Game game) : base(game) { }
            public override void Update(GameTime gameTime)
            {
                frame++;
                if (frame >= 2 && frame <= 5)
                    Keyboard.SetKey(Keys.PrintScreen, frame % 2 == 0);
                if (frame == 6)
                    Game.Exit();
            }
            public override void Draw(GameTime gameTime)
            {
                GraphicsDevice.Clear(new Color(new Vector3(frame / 10f, 0.5f, 1)));
            }
        }

        // Each release saves the frame last drawn as the next numbered .bmp, in a
        // ScreenShot folder made when missing.
        [Fact]
        public void ReleasingPrintScreenSavesTheFrame()
        {
            string folder = Path.Combine(StorageContainer.TitleLocation, "ScreenShot");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Game game = new Game();
            new GraphicsDeviceManager(game);
            game.Components.Add(new Presser(game));
            game.Components.Add(new ScreenShotComponent(game, game.GraphicsDevice));
            game.Run();

            Assert.Equal(2, Directory.GetFiles(folder).Length);
            for (int n = 0; n < 2; n++)
                using (SD.Bitmap shot = new SD.Bitmap(Path.Combine(folder, " Screenshot 000" + n + ".bmp")))
                {
                    Assert.Equal(new SD.Size(800, 600), shot.Size);
                    Assert.Equal(SD.Color.FromArgb(255, 51 * (n + 1), 128, 255).ToArgb(), shot.GetPixel(400, 300).ToArgb());
                }
        }
    }
}
