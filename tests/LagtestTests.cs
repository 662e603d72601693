using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using RalveRio;
using Xunit;

namespace Tests
{
    public class LagtestTests
    {
        // Presses and releases keys on given updates, as a player would, and notes what the game showed.
        class Player : GameComponent
        {
            public int Updates;
            public int BoundUpdates;
            public List<int> Countdown = new List<int>();
            public Song AfterFarLunge, AfterHit;
            public KeyValuePair<string, Vector2>[] AtEnd;
            public int Pixel;
            public int HitAt = 160;
            public Player(Game game) : base(game) { }

            void Key(Keys key, int down, int up)
            {
                if (Updates == down || Updates == up) Keyboard.SetKey(key, Updates == down);
            }

            public override void Update(GameTime gameTime)
            {
                Updates++;
                Key(Keys.Up, 10, 30);      // run 20 updates away from the target (600 units)
                Key(Keys.Space, 40, 42);   // lunge from 600 units away
                Key(Keys.Left, 70, 106);   // turn 36 * 5 degrees
                Key(Keys.Up, 110, 150);    // run 40 updates back to the target
                Key(Keys.Space, HitAt, HitAt + 2); // lunge at it
                if (Updates == 100) AfterFarLunge = MediaPlayer.Playing;
                if (Updates == 170) AfterHit = MediaPlayer.Playing;
                var device = Game.GraphicsDevice;
                foreach (var s in device.Strings)
                    if (s.Value.Equals(new Vector2(100, 100))) Countdown.Add(int.Parse(s.Key));
                if (Updates == 1300)
                {
                    AtEnd = device.Strings.ToArray();
                    Pixel = device.BackBuffer.GetPixel(0, 0).ToArgb();
                }
                var mato = (AnimationPlayer)typeof(Lagtest.Game1).GetField("animationmato", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
                if ((string)typeof(AnimationPlayer).GetField("AnimationSetName", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mato) == "bound")
                    BoundUpdates++;
                if (Updates == 2000) Game.Exit(); // only if the game never exits by itself
            }
        }

        static Player Play(int hitAt)
        {
            MediaPlayer.Playing = null;
            Player player;
            using (var game = new Lagtest.Game1())
            {
                player = new Player(game) { HitAt = hitAt };
                game.Components.Add(player);
                game.Run();
            }
            return player;
        }

        [Fact]
        public void PlaysARound()
        {
            Player player = Play(160);
            Assert.Equal(Enumerable.Range(0, 1200).Reverse(), player.Countdown);
            Assert.Null(player.AfterFarLunge);
            Assert.Equal("bound", player.AfterHit.Name);
            Assert.Equal(60, player.BoundUpdates); // the target's clip lasts its whole bounce
            Assert.Equal(new[] { new KeyValuePair<string, Vector2>("1!", new Vector2(500, 500)) }, player.AtEnd);
            Assert.Equal(System.Drawing.Color.CornflowerBlue.ToArgb(), player.Pixel);
            Assert.Equal(1381, player.Updates); // 1200 updates of the round, 180 of the score, then Exit
        }

        // A lunge at the target while the score is shown adds no point
        [Fact]
        public void NoPointAfterTheRound()
        {
            Assert.Equal(new[] { new KeyValuePair<string, Vector2>("0!", new Vector2(500, 500)) }, Play(1210).AtEnd);
        }
    }
}
