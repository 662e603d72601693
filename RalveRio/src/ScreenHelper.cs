/*
 * Draws a texture stretched across a width-by-height rectangle from the top-left corner, for
 * backgrounds or for running an effect over a whole image. Overloads with an effect open the
 * sprite batch in Immediate mode and draw inside pass 0 or a given pass. Overloads without an
 * effect use Deferred mode and the batch's own shader. All of them tint with white unless a color
 * is passed, and all of them replace the target pixels without blending.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace RalveRio
{
    /// <summary>
    /// 画面全体をシーンや背景として描画するためのクラス
    /// </summary>
    public static class ScreenHelper
    {
        /// <summary>
        /// 画面全体に引数指定した情報を描画するメソッド（只管描きたい時）
        /// </summary>
        /// <param name="spriteBatch">SpriteBatchのインスタンス名</param>
        /// <param name="texture">描画する画像名</param>
        /// <param name="width">画面全体になるので画像の横サイズを指定してください（解像度）</param>
        /// <param name="height">画面全体になるので画像の縦サイズを指定してください（解像度）</param>
        /// /// <param name="effect">エフェクトを当てる時に指定して下さい</param>
        /// <param name="color">色も指定できます。ただし、少し暗くなります</param>
        static public void DrawScreen(SpriteBatch spriteBatch, Texture2D texture,int width,int height,Effect effect,Color color)
        {
            // With SpriteBlendMode.None the texture overwrites the destination, and its alpha does
            // not blend with what was already drawn.
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            // Immediate sorting sets the batch's own shader at Begin, so the pass started after it
            // keeps its shader for the sprite; Deferred would set the batch's shader again at End.
            effect.Begin();

            effect.CurrentTechnique.Passes[0].Begin();
            // The destination rectangle is given in pixels, so the texture is scaled to width by
            // height whatever its own size.
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), color);
            // End comes before the pass is closed, so a sprite the batch still holds is drawn
            // with the shader.
            spriteBatch.End();
            effect.CurrentTechnique.Passes[0].End();

            effect.End();
        }
        static public void DrawScreen(SpriteBatch spriteBatch, Texture2D texture, int width, int height,Effect effect)
        {
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            effect.Begin();

            effect.CurrentTechnique.Passes[0].Begin();
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
            effect.CurrentTechnique.Passes[0].End();

            effect.End();
        }
        /// <summary>
        /// The same steps are used, but with the chosen pass instead of pass 0.
        /// </summary>
        static public void DrawScreen(SpriteBatch spriteBatch, Texture2D texture, int width, int height, Effect effect,int passNo)
        {
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            effect.Begin();

            effect.CurrentTechnique.Passes[passNo].Begin();
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
            effect.CurrentTechnique.Passes[passNo].End();

            effect.End();
        }
        static public void DrawScreen(SpriteBatch spriteBatch, Texture2D texture, int width, int height, Effect effect,Color color,int passNo)
        {
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            effect.Begin();

            effect.CurrentTechnique.Passes[passNo].Begin();
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), color);
            spriteBatch.End();
            effect.CurrentTechnique.Passes[passNo].End();

            effect.End();
        }
        /// <summary>
        /// No custom shader is used here, so Deferred sorting is enough: the sprite is drawn with
        /// the batch's own shader when End is called.
        /// </summary>
        static public void DrawScreen(SpriteBatch spriteBatch, Texture2D texture, int width, int height, Color color)
        {
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), color);
            spriteBatch.End();
        }
        static public void DrawScreen(SpriteBatch spriteBatch, Texture2D texture, int width, int height)
        {
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            // White is the neutral tint, so the texture's colors are drawn unchanged.
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
        }
    }   // ROF:public static class ScreenHelper
}   // ROF:namespace RalveRio
