/*
 * Holds a ring of textures that share one size and format and exposes one at a time. Flip moves to
 * the next texture and wraps back to the first, and Dispose releases every texture.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace RalveRio
{
    class FlipTexture2D : IDisposable
    {
        Texture2D[] textures;

        /// <summary>
        /// Slot of the current texture; Flip keeps it inside the array.
        /// </summary>
        int index = 0;

        public Texture2D Texture
        {
            get { return this.textures[this.index]; }
        }

        public FlipTexture2D(GraphicsDevice graphicsDeivce, int width, int height, int numberLevels, TextureUsage textureUsage, SurfaceFormat format, int numberTextures)
        {
            textures = new Texture2D[numberTextures];

            for (int i = 0; i < this.textures.Length; i++)
            {
                textures[i] = new Texture2D(graphicsDeivce, width, height, numberLevels, textureUsage, format);
            }
        }

        /// <summary>
        /// Defaults to two textures, so Flip alternates between them.
        /// </summary>
        public FlipTexture2D(GraphicsDevice graphicsDeivce, int width, int height, int numberLevels, TextureUsage textureUsage, SurfaceFormat format)
            : this(graphicsDeivce, width, height, numberLevels, textureUsage, format, 2)
        {
        }

        public void Flip()
        {
            this.index++;

            // With three textures the index runs 0, 1, 2, 0.
            if (this.index >= this.textures.Length)
            {
                this.index = 0;
            }
        }

        public void Dispose()
        {
            for (int i = 0; i < this.textures.Length; i++)
            {
                if (this.textures[i] != null)
                {
                    this.textures[i].Dispose();
                    // Nulling each slot makes a second Dispose skip it; Texture then returns null.
                    this.textures[i] = null;
                }
            }
        }
    }
}
