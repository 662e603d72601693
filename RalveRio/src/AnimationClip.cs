/*
 * Holds a named animation clip: a duration, a flat keyframe list and per-bone keyframe arrays.
 * getTransform looks up a bone's transform at a given time without interpolating. It splits the
 * bone's array at its middle key, then scans one half linearly.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveRio
{
    public class AnimationClip
    {
        public string Name;
        private TimeSpan durationValue;
        private IList<Keyframe> keyframesValue;          
        /// <summary>
        /// Indexed by bone number. A null entry means the bone has no keys, and getTransform
        /// returns Matrix.Identity for it.
        /// </summary>
        private Keyframe[][] keyframesValue2;

        /// <summary>
        /// Constructs a new animation clip object.
        /// </summary>
        public AnimationClip(TimeSpan duration,IList<Keyframe> keyframes,Keyframe[][] keyframes2)
        {
            durationValue = duration;
            keyframesValue = keyframes;
            keyframesValue2 = keyframes2;
        }

        /// <summary>
        /// Gets the total length of the animation.
        /// </summary>
        public TimeSpan Duration
        {
            get { return durationValue; }
        }

        /// <summary>
        /// Gets the list of keyframes.
        /// </summary>
        public IList<Keyframe> Keyframes
        {
            get { return keyframesValue; }
        }

        public Keyframe[][] Keyframes2
        {
            get { return keyframesValue2; }
        }

        internal Matrix getTransform(int bone, TimeSpan time)
        {
            if (keyframesValue2[bone] != null)
            {   
                return binarySearch(keyframesValue2[bone].Length / 2, bone, time);                        
            }
           return Matrix.Identity;
        }

        /// <summary>
        /// Example with key times 0,10,20,30: index is 2 (time 20). Time 25 scans from index 3 and
        /// returns key 3. Time 5 scans indices 0 to 2 and returns key 1. This relies on keys being
        /// ordered by Time.
        /// </summary>
        private Matrix binarySearch(int index, int bone, TimeSpan time)
        {
            switch (time.CompareTo(keyframesValue2[bone][index].Time))
            {
                case 1:
                    return linearSearch(bone, time, index + 1, keyframesValue2[bone].Length);
                case -1:
                    return linearSearch(bone, time, 0, index + 1);
                case 0:
                    return keyframesValue2[bone][index].Transform;
            }
            return keyframesValue2[bone][index].Transform;
        }       

        /// <summary>
        /// Returns the first key in [from, to) whose Time is at or after the given time. If none
        /// qualifies, it falls back to key 0, so a time past the last key yields the first key.
        /// </summary>
        private Matrix linearSearch(int bone, TimeSpan time, int from, int to)
        {
            for (int i = from; i < to; i++)
            {
                if (time <= keyframesValue2[bone][i].Time)
                {
                    return keyframesValue2[bone][i].Transform;
                }
            }
            return keyframesValue2[bone][0].Transform;
        }       
    }
}
