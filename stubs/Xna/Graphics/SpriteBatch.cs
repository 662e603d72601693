// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using SD = System.Drawing;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteFont
    {
        internal readonly SD.FontFamily Family;
        internal readonly float Size; // in pixels
        internal SpriteFont(string family, float size)
        {
            try { Family = new SD.FontFamily(family); }
            catch (System.ArgumentException) { Family = SD.FontFamily.GenericSansSerif; }
            Size = size;
        }
    }

    // Draws straight into the device's back buffer.
    public class SpriteBatch
    {
        readonly GraphicsDevice device;
        public SpriteBatch(GraphicsDevice graphicsDevice) { device = graphicsDevice; }
        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            using (SD.Bitmap bitmap = texture.ToBitmap(color))
            using (SD.Graphics g = SD.Graphics.FromImage(device.BackBuffer))
            {
                g.InterpolationMode = SD.Drawing2D.InterpolationMode.NearestNeighbor;
                g.PixelOffsetMode = SD.Drawing2D.PixelOffsetMode.Half;
                g.DrawImage(bitmap, new SD.Rectangle(destinationRectangle.X, destinationRectangle.Y, destinationRectangle.Width, destinationRectangle.Height));
            }
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            using (SD.Graphics g = SD.Graphics.FromImage(device.BackBuffer))
            using (SD.Font font = new SD.Font(spriteFont.Family, spriteFont.Size, SD.GraphicsUnit.Pixel))
            using (SD.Brush brush = new SD.SolidBrush(GraphicsDevice.ToDrawing(color)))
                g.DrawString(text, font, brush, position.X, position.Y);
            device.Strings.Add(new System.Collections.Generic.KeyValuePair<string, Vector2>(text, position));
        }
    }
}
