/*
 * Rebuilds a Keyframe from compiled content by reading a bone number, a time and a matrix, in that
 * order.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace RalveRio
{
    public class KeyframeReader : ContentTypeReader<Keyframe>
    {
        protected override Keyframe Read(ContentReader input, Keyframe existingInstance)
        {
            int bone = input.ReadObject<Int32>();
            TimeSpan time = input.ReadObject<TimeSpan>();
            Matrix matrix = input.ReadObject<Matrix>();

            return new Keyframe(bone, time, matrix);

        }
    }
}
