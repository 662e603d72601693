/*
 * Saves the back buffer to a numbered bitmap in a ScreenShot folder under the title location,
 * triggered when the PrintScreen key is released. Initialize finds the first number with no file,
 * and Update raises that number after each save. The press flag makes holding the key produce one
 * shot at release.
 */
#region Using Statements

using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

#endregion

namespace RalveRio
{
    /// <summary>
    /// Tracks the PrintScreen key and the next free screenshot file number; releasing the key saves
    /// the back buffer as that numbered .bmp.
    /// </summary>
    public class ScreenShotComponent : GameComponent
    {
        // ファイル名用、現在のスクリーンショットの次の数が入る。
        int screenShotNum;
        // スクリーンショット撮影中はキーを押し続けても再度スクリーンショットを撮影しないように。
        bool press;
        public GraphicsDevice graphics;
        
        public ScreenShotComponent(Game game,GraphicsDevice g) : base(game)
        {
            graphics = g;
        }

        public override void Initialize()
        {
            // ゲーム開始時に既存のファイルに上書きしないように、既に存在するファイル名の次の番号から始める。
            screenShotNum = GetCurrentScreenshotNum();
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // PrintScreen が押されたかを調べる。押し続けても何度も反応しない。
            if (Keyboard.GetState().IsKeyDown(Keys.PrintScreen))
                press = true;
            else if (press == true)
            {
                // The shot is taken on the first update after the key comes up, not while it is
                // held, and the flag is cleared so it fires once per press.
                press = false;
                PresentationParameters pp = graphics.PresentationParameters;
                ResolveTexture2D texture = new ResolveTexture2D(graphics, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat);
                graphics.ResolveBackBuffer(texture);
                Directory.CreateDirectory(Path.Combine(StorageContainer.TitleLocation, "ScreenShot"));
                // The post-increment saves under the current number and then moves on. For
                // example, with 7 the file is "… ScreenShot\ Screenshot 0007.bmp" and the next
                // shot uses 8.
                texture.Save(ScreenshotNameBuilder(screenShotNum++), ImageFileFormat.Bmp);
            }
            base.Update(gameTime);
        }

        // スクリーンショットの現在の番号を調べ返す
        private int GetCurrentScreenshotNum()
        {
            // The scan stops at the first missing number, so files after a gap (for example 0 and
            // 1 exist, 2 is missing, 3 exists) are not counted, and numbering continues from 2.
            int i = 0;
            while (File.Exists(ScreenshotNameBuilder(i)))
                i++;
            return i;
        }

        // スクリーンショットのファイル名を組み立てる
        private string ScreenshotNameBuilder(int num)
        {
            // "0000" pads to four digits, so 12 becomes "0012"; numbers above 9999 simply get more
            // digits. The literal puts a space on both sides of "Screenshot" in the name.
            return System.IO.Path.Combine(StorageContainer.TitleLocation, "ScreenShot") + "\\ Screenshot " + num.ToString("0000") + ".bmp";
        }
    }   // ROF:public class ScreenShotComponent : GameComponent
}   // ROF:namespace RalveRio
