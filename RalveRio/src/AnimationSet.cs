namespace RalveRio
{
    /// <summary>
    /// A frame window inside the model's first take. Frames are converted to time through the
    /// player's FPS.
    /// </summary>
    public class AnimationSet
    {
        public float startTime;

        public float endTime;
    }
}
