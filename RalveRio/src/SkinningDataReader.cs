/*
 * Rebuilds a SkinningData from compiled content by reading seven objects: animation clips by name,
 * bind pose, inverse bind pose, an integer list, two bone-name maps and a clip-name map. These are
 * then passed to its constructor.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace RalveRio
{
    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            // Each ReadObject takes the next object in the stream, so these reads must keep the
            // order in which the data was written.
            IDictionary<string, AnimationClip> aniClip = input.ReadObject<IDictionary<string, AnimationClip>>();
            IList<Matrix> bindPose = input.ReadObject<IList<Matrix>>();
            IList<Matrix> inverseBindPose = input.ReadObject<IList<Matrix>>();

            IList<int> heirList = input.ReadObject<IList<int>>();
            IDictionary<string, int> boneDic = input.ReadObject<IDictionary<string, int>>();
            IDictionary<int, string> boneDicN = input.ReadObject<IDictionary<int, string>>();
            // The clip names by clip number, read last but passed before the bone maps.
            Dictionary<int, string> animationIndex = input.ReadObject<Dictionary<int, string>>();

            return new SkinningData(aniClip, bindPose, inverseBindPose, heirList, animationIndex, boneDic, boneDicN);

        }
    }
}
