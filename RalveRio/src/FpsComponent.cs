/*
 * Measures frames per second: each Update adds the frame's elapsed game time and counts one frame,
 * and once more than a second has built up it stores frames divided by seconds and starts a new
 * window, so GetFPS returns 0 until the first window closes.
 */
using Microsoft.Xna.Framework;

namespace RalveRio
{
    public class FpsComponent : GameComponent
    {
		private float totalTime;
        private float numFrames;
        private float fps;

        public FpsComponent(Game game)
            : base(game)
        {
            totalTime = 0.0f;
            numFrames = 0;
            fps = 0;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            totalTime += (float) gameTime.ElapsedGameTime.TotalSeconds;
            numFrames++;
            // For example, 61 updates totalling 1.02 seconds give an fps of about 59.8, and both
            // counters go back to zero.
            if(totalTime > 1.0f)
            {
                fps = numFrames / totalTime;
                totalTime = 0.0f;
                numFrames = 0;
            }
            base.Update(gameTime);
        }

        public float GetFPS()
        {
            return fps;
        }

    }
}
