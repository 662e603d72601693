using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

namespace RalveRio
{
    /// <summary>
    /// Custom content type stores all the animation keyframes needed to
    /// animate an entire 3D model hierarchy.
    /// </summary>
    public class SkinningData
    {

        /// <summary>
        /// Stores the given collections by reference, so later changes the caller makes to them
        /// show through the properties below.
        /// </summary>
        public SkinningData(IDictionary<string, AnimationClip> animationClips,
                            IList<Matrix> bindPose, IList<Matrix> inverseBindPose,
                            IList<int> skeletonHierarchy, Dictionary<int, string> animationIn, IDictionary<string, int> boneMap,
                            IDictionary<int, string> boneMaprever)
        {
            this.boneMap = boneMap;
            this.boneMaprever = boneMaprever;
            animationClipsValue = animationClips;
            bindPoseValue = bindPose;
            inverseBindPoseValue = inverseBindPose;
            skeletonHierarchyValue = skeletonHierarchy;
            animationIndex = animationIn;

            // Holds the same clips as animationClips, in the order the dictionary enumerates its
            // values.
            animationClipsValueList = new List<AnimationClip>();

            foreach (AnimationClip ac in animationClips.Values)
            {
                animationClipsValueList.Add(ac);
            }
        }
        IDictionary<string, int> boneMap;
        IDictionary<int, string> boneMaprever;

        public IDictionary<string, int> BoneMap
        {
            get { return boneMap; }
        }
        public IDictionary<int, string> BoneMaprever
        {
            get { return boneMaprever; }
        }

        IDictionary<string, AnimationClip> animationClipsValue;

        public IDictionary<string, AnimationClip> AnimationClips
        {
            get { return animationClipsValue; }
        }

        IList<Matrix> bindPoseValue;
        IList<Matrix> inverseBindPoseValue;

        /// <summary>
        /// Gets the bind pose bone transforms.
        /// </summary>
        public IList<Matrix> BindPose
        {
            get { return bindPoseValue; }
        }

        /// <summary>
        /// Gets the bone transforms that transform from mesh space to bone space
        /// in the bind pose.
        /// </summary>
        public IList<Matrix> InverseBindPose
        {
            get { return inverseBindPoseValue; }
        }

        IList<int> skeletonHierarchyValue;

        /// <summary>
        /// Gets the heirarchy of bones that make up the skeleton.
        /// </summary>
        public IList<int> SkeletonHierarchy
        {
            get { return skeletonHierarchyValue; }
        }

        IList<AnimationClip> animationClipsValueList;

        public IList<AnimationClip> AnimationClipList
        {
            get { return animationClipsValueList; }
        }

        /// <summary>
        /// Returned as the same instance that was passed in, not a copy.
        /// </summary>
        Dictionary<int, string> animationIndex;

        public Dictionary<int, string> AnimationIndex
        {
            get { return animationIndex; }
        }
    }
}
