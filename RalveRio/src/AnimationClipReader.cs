/*
 * Rebuilds an AnimationClip from compiled content by reading a duration, a keyframe list and a
 * jagged keyframe array, then passing them to its constructor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace RalveRio
{
    public class AnimationClipReader : ContentTypeReader<AnimationClip>
    {
        protected override AnimationClip Read(ContentReader input, AnimationClip existingInstance)
        {
            // Each ReadObject takes the next object in the stream, so the three reads must keep
            // their written order.
            TimeSpan duration = input.ReadObject<TimeSpan>();
            IList<Keyframe> keyframes = input.ReadObject<IList<Keyframe>>();
            Keyframe[][] boneframeList = input.ReadObject<Keyframe[][]>();

            return new AnimationClip(duration, keyframes, boneframeList);
        }
    }
}
