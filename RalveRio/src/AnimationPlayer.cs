/*
 * Drives skeletal animation for a model whose Tag holds SkinningData. It keeps a local matrix per
 * bone (boneTransforms), composes those down the parent hierarchy with a root matrix into
 * worldTransforms, and multiplies by the inverse bind pose to get skinTransforms for skinning.
 * Poses come from the playing clip, either from a flat keyframe list read forward in time or from
 * per-bone Keyframes2 sampled by time; an AnimationSet instead plays a frame window of the first
 * clip. ChangeClip queues a target, and each Update or UpdateBoneTransform blends toward it by
 * fBlend until blend reaches 1, then swaps it in. Queued bone and world manipulators apply on the
 * next update and are then cleared, and SetUpMesh derives per-bone collision volumes from vertex
 * buffers that UpdateBoneCollision moves with the skin transforms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace RalveRio
{
    /// <summary>
    /// Helper for playing back and manipulating skinning animation.
    /// This class is used in conjunction with the SkinningData class,
    /// which stores the skeleton hierarchy and animation keyframes.
    /// </summary>
    public class AnimationPlayer
    {
        /// <summary>
        /// Clip being played. Every StartClip overload assigns it only while it is null, so once
        /// set it is replaced only when a named-clip blend completes in Update or
        /// UpdateBoneTransform. While it is null, Update skips timing and keyframes and only
        /// recomposes world and skin matrices.
        /// </summary>
        AnimationClip currentClipValue;
        /// <summary>
        /// Incoming clip queued by the name or clip overloads of ChangeClip. GetCurBonetransforms
        /// samples it during the blend, and it is set back to null when the blend completes.
        /// </summary>
        AnimationClip currentClipValue1;

        /// <summary>
        /// Playback position in currentClipValue. Update compares each new time against it; a
        /// smaller time means playback moved backwards, which forces the incremental keyframe scan
        /// to start again from the bind pose.
        /// </summary>
        TimeSpan currentTimeValue = TimeSpan.Zero;
        TimeSpan currentTimeValue1 = TimeSpan.Zero;
        /// <summary>
        /// Playback window used in AnimationSet mode, converted from the set's frame numbers
        /// through FPS. Relative updates wrap back into this window instead of wrapping over the
        /// whole clip.
        /// </summary>
        TimeSpan startTime;
        TimeSpan endTime;
        /// <summary>
        /// Start time of the AnimationSet queued by ChangeClip. During the blend the target pose is
        /// sampled at this time, and when the blend completes it becomes the new startTime and
        /// playback position.
        /// </summary>
        TimeSpan curstartTime;

        /// <summary>
        /// Set from the model's Tag by the constructors and replaced by StartClip(Model,
        /// AnimationClip); all bone name and index lookups go through it.
        /// </summary>
        public  SkinningData skinningDataValue;
        /// <summary>
        /// Index of the next entry to read in the flat keyframe list. Reading is incremental, so it
        /// must return to 0 whenever time goes backwards or a new clip takes over, or earlier
        /// keyframes would be skipped.
        /// </summary>
        int currentKeyframe;
        int currentKeyframe1;
        /// <summary>
        /// Name of the clip playing, which ChangeClip compares against to ignore a request for the
        /// motion already running; curAnimationSetName holds the queued name until the blend
        /// completes.
        /// </summary>
        string AnimationSetName;
        string curAnimationSetName;
        /// <summary>
        /// Frames per second used to turn AnimationSet frame numbers into times by dividing by FPS
        /// and multiplying by 1000 milliseconds.
        /// </summary>
        public   int FPS =60;

        /// <summary>
        /// These three arrays are all sized to the bind pose count: local transforms relative to
        /// the parent, world transforms composed with parents and the root, and skin transforms
        /// that are the inverse bind pose times world.
        /// </summary>
        Matrix[] boneTransforms;
        Matrix[] worldTransforms;
        Matrix[] skinTransforms;
        
        /// <summary>
        /// Pose of the incoming motion during a blend; BlendTransforms mixes each entry of
        /// boneTransforms toward the matching entry here.
        /// </summary>
        Matrix[] curboneTransforms;
        Matrix[] curworldTransforms;

        /// <summary>
        /// Current blend weight from 0 to 1 toward the incoming pose; fBlend is the amount added to
        /// it on each update while a change is pending.
        /// </summary>
        float blend;
        float fBlend = 0.01f;

        /// <summary>
        /// AnimationSet whose window is playing, and the one queued by ChangeClip, which moves into
        /// animationSet when the blend completes.
        /// </summary>
        AnimationSet animationSet;
        AnimationSet currentAnimationSet;
        /// <summary>
        /// True while a change is blending; every ChangeClip overload returns without doing
        /// anything while it is set, so a second request cannot interrupt a blend in progress.
        /// </summary>
        bool MotionChange;

        /// <summary>
        /// setMatrix is true once a world manipulator has been queued and gates their application;
        /// isFBX selects the AnimationSet window path instead of whole-clip playback.
        /// </summary>
        bool setMatrix;
        bool isFBX;
        /// <summary>
        /// numFlame is the playback position in milliseconds taken before each relative step and
        /// reset to 0 on a wrap or a change; loopCount counts wraps; MaxAnimeList is the number of
        /// clips in the skinning data.
        /// </summary>
        public int numFlame;
        public int loopCount;
        public int MaxAnimeList;
        /// <summary>
        /// Number of relative updates since the last wrap or motion change.
        /// </summary>
        int flame;

        /// <summary>
        /// Overall sphere that starts at (1,1,1) with radius 1; SetUpMesh merges every bone sphere
        /// into it, and each update moves its center to the root bone's world translation without
        /// changing its radius.
        /// </summary>
        public BoundingSphere boundingShere = new BoundingSphere(Vector3.One, 1f);
        /// <summary>
        /// Per-bone collision data, null until SetUpMesh runs; the GetBoneInfo, CheckCollision and
        /// UpdateBoneCollision methods all index into it.
        /// </summary>
        BoneInfo[] boneinfo;
        List<int> meshBoneIndex = new List<int>();

        /// <summary>
        /// Per-bone rotation and translation split out of the skin transforms by Dis and uploaded
        /// to the two textures; only the GraphicsDevice constructor allocates these arrays.
        /// </summary>
        public Quaternion[] skinRotations;
        public Vector4[] skinTranslations;
        /// <summary>
        /// One-row textures with one texel per bone; texSkin, set only by the GraphicsDevice
        /// constructor, makes every update refresh and upload them.
        /// </summary>
        FlipTexture2D rotationTexture;
        FlipTexture2D translationTexture;
        bool texSkin;

        /// <summary>
        /// Constructs a new animation player.
        /// </summary>
        public AnimationPlayer(Model model)
        {

            // Look up the skinning data.
            SkinningData skinningData = model.Tag as SkinningData;

            // The as-cast yields null for any Tag that is not SkinningData, so a model without
            // skinning data fails here instead of later.
            if (skinningData == null)
                throw new ArgumentNullException("skinningData");

            skinningDataValue = skinningData;

            // Create a matrix array for the desired bone transforms.

            MaxAnimeList = skinningDataValue.AnimationClipList.Count;
            // Every per-bone array is sized to BindPose.Count, so any bone index used later, from
            // keyframes, BoneMap or blend indices, must be below that count.
            boneTransforms = new Matrix[skinningData.BindPose.Count];
            worldTransforms = new Matrix[skinningData.BindPose.Count];
            skinTransforms = new Matrix[skinningData.BindPose.Count];

            curboneTransforms = new Matrix[skinningData.BindPose.Count];
            curworldTransforms = new Matrix[skinningData.BindPose.Count];

            // Starting from the bind pose means an update before any StartClip still composes a
            // valid bind-pose skeleton.
            skinningDataValue.BindPose.CopyTo(boneTransforms, 0);
        }

        /// <summary>
        /// Same setup as the Model-only constructor, plus per-bone rotation and translation arrays
        /// and two Vector4 textures, so each update can also publish the skin pose as textures.
        /// </summary>
        public AnimationPlayer(Model model,GraphicsDevice g)
        {
            // Look up the skinning data.
            SkinningData skinningData = model.Tag as SkinningData;

            if (skinningData == null)
                throw new ArgumentNullException("skinningData");

            skinningDataValue = skinningData;
            
            // Create a matrix array for the desired bone transforms.

            MaxAnimeList = skinningDataValue.AnimationClipList.Count;
            boneTransforms = new Matrix[skinningData.BindPose.Count];
            worldTransforms = new Matrix[skinningData.BindPose.Count];
            skinTransforms = new Matrix[skinningData.BindPose.Count];

            curboneTransforms = new Matrix[skinningData.BindPose.Count];
            curworldTransforms = new Matrix[skinningData.BindPose.Count];

            skinRotations = new Quaternion[skinTransforms.Length];
            skinTranslations = new  Vector4[skinTransforms.Length];

            skinningDataValue.BindPose.CopyTo(boneTransforms, 0);

            // One texel per bone in a single row; for example a 40-bone skeleton gives 40 by 1
            // textures, each texel a quaternion or a translation with w set to 1.
            int width = skinRotations.Length;
            int height = 1;

            rotationTexture = new FlipTexture2D(g,width , height, 1, TextureUsage.Linear, SurfaceFormat.Vector4);
            translationTexture = new FlipTexture2D(g , width ,  height, 1, TextureUsage.Linear, SurfaceFormat.Vector4);
            texSkin = true;
        }
        /// <summary>
        /// Returns the array built by SetUpMesh, or null before it has run; the overloads below
        /// index it by bone number or by the name's BoneMap index.
        /// </summary>
        public BoneInfo[] GetBoneInfo()
        {
            return boneinfo;
        }
        public BoneInfo GetBoneInfo(int BoneNo)
        {
            return boneinfo[BoneNo];
        }
        public BoneInfo GetBoneInfo(string BoneName)
        {
            return boneinfo[skinningDataValue.BoneMap[BoneName]];
        }
        /// <summary>
        /// Builds one BoneInfo per bone and assigns each vertex to every bone it is weighted to at
        /// or above the given threshold, so a vertex can land in up to four bones. It then derives
        /// a box, sphere and oriented box per bone from those points and grows the overall sphere.
        /// </summary>
        public void SetUpMesh(Model model ,float weight)
        {
            boneinfo = new BoneInfo[skinningDataValue.BoneMap.Count];
            for(int i=0;i< boneinfo.Length; i++)
            {
                boneinfo[i] = new BoneInfo();
                boneinfo[i].name = skinningDataValue.BoneMaprever[i];
                boneinfo[i].index = i;
                boneinfo[i].vertexList = new List<Vector3>();
            }
            foreach (ModelMesh mesh in model.Meshes)
            {
                // The whole vertex buffer is copied once per mesh; each part then reads its own
                // range through StreamOffset.
                byte[] bytes = new byte[mesh.VertexBuffer.SizeInBytes];
                mesh.VertexBuffer.GetData(bytes);

                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    List<Vector3> positions = new List<Vector3>();
                    List<Vector4> boneWeights = new List<Vector4>();
                    List<Vector4> boneIndices = new List<Vector4>();
                    // Only usage index 0 in these exact formats is read: Vector3 positions,
                    // Vector4 blend weights and Byte4 blend indices. An element in any other
                    // format leaves its list empty, and then the weight loop below adds no
                    // vertices.
                    foreach (VertexElement ve in part.VertexDeclaration.GetVertexElements())
                    {
                        if (ve.VertexElementUsage == VertexElementUsage.Position && ve.VertexElementFormat == VertexElementFormat.Vector3 && ve.UsageIndex == 0)
                        {
                            // Walks one element through the part's vertices by stride. For
                            // example, stream offset 0, element offset 12, stride 52 and 3
                            // vertices read at 12, 64 and 116 and stop at 168.
                            int vertexStart = part.StreamOffset + ve.Offset;
                            int dataLength = vertexStart + part.NumVertices * part.VertexStride;
                            while (vertexStart < dataLength)
                            {
                                Vector3 temp = new Vector3();
                                // Components are consecutive 4-byte floats at offsets 0, 4 and 8
                                // within the element, decoded in the machine's byte order.
                                temp.X = BitConverter.ToSingle(bytes, vertexStart);
                                temp.Y = BitConverter.ToSingle(bytes, vertexStart + 4);
                                temp.Z = BitConverter.ToSingle(bytes, vertexStart + 8);
                                positions.Add(temp);
                                vertexStart += part.VertexStride;
                            }
                        }
                        if (ve.VertexElementUsage == VertexElementUsage.BlendWeight && ve.VertexElementFormat == VertexElementFormat.Vector4 && ve.UsageIndex == 0)
                        {
                            int vertexStart = part.StreamOffset + ve.Offset;
                            int dataLength = vertexStart + part.NumVertices * part.VertexStride;
                            while (vertexStart < dataLength)
                            {
                                Vector4 temp = new Vector4();
                                temp.X = BitConverter.ToSingle(bytes, vertexStart);
                                temp.Y = BitConverter.ToSingle(bytes, vertexStart + 4);
                                temp.Z = BitConverter.ToSingle(bytes, vertexStart + 8);
                                temp.W = BitConverter.ToSingle(bytes, vertexStart + 12);
                                boneWeights.Add(temp);

                                vertexStart += part.VertexStride;
                            }
                        }
                        if (ve.VertexElementUsage == VertexElementUsage.BlendIndices && ve.VertexElementFormat == VertexElementFormat.Byte4 && ve.UsageIndex == 0)
                        {
                            int vertexStart = part.StreamOffset + ve.Offset;
                            int dataLength = vertexStart + part.NumVertices * part.VertexStride;
                            while (vertexStart < dataLength)
                            {
                                // Byte4 holds the four 8-bit indices in one uint; ToVector4 turns
                                // each byte into a float component from 0 to 255.
                                Byte4 packedvalue = new Byte4();
                                packedvalue.PackedValue = BitConverter.ToUInt32(bytes, vertexStart);
                                boneIndices.Add(packedvalue.ToVector4());

                                vertexStart += part.VertexStride;
                            }
                        }
                    }

                    // The three lists are parallel per vertex, so positions and boneIndices need
                    // at least as many entries as boneWeights. With threshold 0.3 and weights
                    // (0.5, 0.3, 0.2, 0), the vertex goes to the bones named by the X and Y
                    // indices.
                    for (int j = 0; j < boneWeights.Count; j++)
                    {
                        if (boneWeights[j].W >= weight)
                        {
                            boneinfo[((int)boneIndices[j].W)].vertexList.Add(positions[j]);
                        }
                        if (boneWeights[j].X >= weight)
                        {
                            boneinfo[((int)boneIndices[j].X)].vertexList.Add(positions[j]);
                        }
                        if(boneWeights[j].Y >= weight)
                        {
                            boneinfo[((int)boneIndices[j].Y)].vertexList.Add(positions[j]);
                        }
                        if (boneWeights[j].Z >= weight)
                        {
                            boneinfo[((int)boneIndices[j].Z)].vertexList.Add(positions[j]);

                        }
                    }
                }
            }
            // Bones with fewer than two assigned vertices get no box, sphere or oriented box here,
            // and the collision methods that test obb skip them.
            for (int i= 0;i < boneinfo.Length; i++)
            {
                if (boneinfo[i].vertexList.Count >= 2)
                {
                    boneinfo[i].boneBox = BoundingBox.CreateFromPoints(boneinfo[i].vertexList);
                    boneinfo[i].boneSph = BoundingSphere.CreateFromPoints(boneinfo[i].vertexList);
                    // The oriented box is fitted to the bone's vertices, and its rotation takes
                    // skinTransforms for that bone as it stands at this call.
                    boneinfo[i].obb = Jacobi.CreateOBB(boneinfo[i].vertexList);
                    boneinfo[i].obb.Rotation = skinTransforms[i];
                    // Merging starts from the initial sphere at (1,1,1), so the result always
                    // encloses that sphere as well as every bone sphere.
                    boundingShere = BoundingSphere.CreateMerged(boundingShere, boneinfo[i].boneSph);
                }
              }
        }
        /// <summary>
        /// ボーンの付け替え
        /// </summary>
        public void ChengeBoneIndex(Model model)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                byte[] bytes = new byte[mesh.VertexBuffer.SizeInBytes];
                mesh.VertexBuffer.GetData(bytes);

                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    foreach (VertexElement ve in part.VertexDeclaration.GetVertexElements())
                    {
                        if (ve.VertexElementUsage == VertexElementUsage.BlendIndices && ve.VertexElementFormat == VertexElementFormat.Byte4 && ve.UsageIndex == 0)
                        {
                            int vertexStart = part.StreamOffset + ve.Offset;
                            int dataLength = vertexStart + part.NumVertices * part.VertexStride;
                            while (vertexStart < dataLength)
                            {
                                Byte4 packedvalue = new Byte4();
                                packedvalue.PackedValue = BitConverter.ToUInt32(bytes, vertexStart);
                                Vector4 temp = packedvalue.ToVector4();
                                Vector4 curtemp=new Vector4();

                                // Maps skeleton bone index to palette slot for this mesh; it is
                                // rebuilt for every vertex, and its content depends only on the
                                // mesh.
                                Dictionary<int, int> bones=GetMeshBoneIndex(mesh);
                                // Each component whose bone index has a map entry receives that
                                // entry's slot. For example, an index of 5 with the entry 5→2
                                // becomes 2. A component whose index has no entry stays at 0, the
                                // root slot.
                                for(int index = 0; index < boneTransforms.Length; index++)
                                {
                                    if ((int)temp.W == index && bones.ContainsKey(index))
                                    {
                                        curtemp.W = bones[(index)];
                                    }
                                    if ((int)temp.X == index && bones.ContainsKey(index))
                                    {
                                        curtemp.X = bones[(index)];
                                    }
                                    if ((int)temp.Y == index && bones.ContainsKey(index))
                                    {
                                        curtemp.Y = bones[(index)];
                                    }
                                    if ((int)temp.Z == index && bones.ContainsKey(index))
                                    {
                                        curtemp.Z = bones[(index)];
                                    }
                                }
                                Byte4 curpackedvalue = new Byte4(curtemp);
                                // The four remapped indices are written back at the same offset as
                                // Byte4 values. SetData below then uploads the whole buffer.
                                Array.Copy(BitConverter.GetBytes(curpackedvalue.PackedValue), 0, bytes, vertexStart, 4);

                                vertexStart += part.VertexStride;
                            }
                        }
                    }
                }
                // The edited byte copy is written back over the whole vertex buffer after all its
                // parts are processed.
                mesh.VertexBuffer.SetData(bytes);
            }
        }
        /// <summary>
        /// Returns false when the bone has no oriented box from SetUpMesh, otherwise the result of
        /// testing its box against the given one.
        /// </summary>
        public bool CheckCollision(int index, OrientedBoundingBox obb)
        {
            bool flg=false;
            if (boneinfo[index].obb != null)
            {
                flg= boneinfo[index].obb.Intersects(obb);
            }
            return flg;
        }
        public bool CheckCollision(string bonename, OrientedBoundingBox obb)
        {
            bool flg = false;
            if (boneinfo[skinningDataValue.BoneMap[bonename]].obb != null)
            {
                flg = boneinfo[skinningDataValue.BoneMap[bonename]].obb.Intersects(obb);
            }
            return flg;
        }
        /// <summary>
        /// Tests bones in index order and returns true at the first oriented-box hit; bones without
        /// a box are skipped.
        /// </summary>
        public bool CheckCollision(OrientedBoundingBox obb)
        {
            bool flg = false;
            for (int i = 0; i < boneinfo.Length; i++)
            {
                if (boneinfo[i].obb != null)
                {
                    flg = boneinfo[i].obb.Intersects(obb);
                    if (flg)
                    {
                        break;
                    }
                }
            }
            return flg;
        }
        /// <summary>
        /// These two sphere tests do not check whether the bone received volumes in SetUpMesh; they
        /// use boneSph as it stands.
        /// </summary>
        public bool CheckCollision(int index, BoundingSphere bs)
        {
            return boneinfo[index].boneSph.Intersects(bs);
        }
        public bool CheckCollision(string bonename, BoundingSphere bs)
        {
            return boneinfo[skinningDataValue.BoneMap[bonename]].boneSph.Intersects(bs);
        }
        public bool CheckCollision(BoundingSphere bs)
        {
            bool flg = false;
            for (int i = 0; i < boneinfo.Length; i++)
            {
                // Bones SetUpMesh gave no volume are skipped; returns true on the first bone that hits.
                flg = boneinfo[i].obb != null && boneinfo[i].boneSph.Intersects(bs);
                if (flg)
                {
                    break;
                }
            }
            return flg;
        }

        /// <summary>
        /// Moves every bone's collision volumes into the current pose: the oriented box takes the
        /// skin transform as its rotation, and the sphere center is the box center transformed by
        /// it. skinTransforms comes from the last Update or UpdateSkinTransform.
        /// </summary>
        public void UpdateBoneCollision()
        {
            for (int i = 0; i < boneinfo.Length; i++)
            {
                if (boneinfo[i].obb != null)
                {
                    boneinfo[i].obb.Rotation = skinTransforms[i];
                    boneinfo[i].boneSph.Center = Vector3.Transform(boneinfo[i].obb.Center, skinTransforms[i]);
                }
            }
        }
        public void UpdateBoneCollision(int index)
        {
            if (boneinfo[index].obb != null)
            {
                boneinfo[index].obb.Rotation = skinTransforms[index];
                boneinfo[index].boneSph.Center = Vector3.Transform(boneinfo[index].obb.Center, skinTransforms[index]);
            }
        }
        /// <summary>
        /// Finds the bone by a linear search over names and updates every entry whose name matches.
        /// </summary>
        public void UpdateBoneCollision(string bonename)
        {
            for (int i = 0; i < boneinfo.Length; i++)
            {
                if (boneinfo[i].name == bonename)
                {
                    if (boneinfo[i].obb != null)
                    {
                        boneinfo[i].obb.Rotation = skinTransforms[i];
                        boneinfo[i].boneSph.Center = Vector3.Transform(boneinfo[i].obb.Center, skinTransforms[i]);
                    }
                }
            }
        }
        /// <summary>
        /// 動作の開始指定
        /// </summary>
        public void StartClip(string AnimationSet)
        {
            if (currentClipValue == null)
            {
                currentClipValue = skinningDataValue.AnimationClips[AnimationSet];
                currentTimeValue = TimeSpan.Zero;
                currentKeyframe = 0;
                skinningDataValue.BindPose.CopyTo(boneTransforms, 0);

                AnimationSetName = AnimationSet;

                isFBX = false;
            }
        }

        /// <summary>
        /// Also replaces skinningDataValue with the given model's data, while the per-bone arrays
        /// keep the size taken from the constructor's model.
        /// </summary>
        public void StartClip(Model model, AnimationClip animationClip)
        {
            if (currentClipValue == null)
            {
                skinningDataValue = model.Tag as SkinningData;

                currentClipValue = animationClip;
                currentTimeValue = TimeSpan.Zero;
                currentKeyframe = 0;
                skinningDataValue.BindPose.CopyTo(boneTransforms, 0);

                AnimationSetName = animationClip.Name;

                isFBX = false;
            }
        }

        /// <summary>
        /// Translates a clip number into its name through AnimationIndex and starts it by name.
        /// </summary>
        public void StartClip(int AnimationSet)
        {
            string str = skinningDataValue.AnimationIndex[AnimationSet];
            StartClip(str);
        }

        /// <summary>
        /// Plays a frame window of the first clip in AnimationIndex and starts at the window's
        /// start. It does not reset currentKeyframe or the pose, and like the other overloads it
        /// does nothing once a clip is set.
        /// </summary>
        public void StartClip(AnimationSet  AnimationSet)
        {
            if (currentClipValue == null)
            {
                string str = skinningDataValue.AnimationIndex[0] ;
                currentClipValue = skinningDataValue.AnimationClips[str];
                
                startTime = TimeSpan.FromMilliseconds(AnimationSet.startTime / FPS * 1000f);
                endTime = TimeSpan.FromMilliseconds(AnimationSet.endTime / FPS * 1000f);
                currentTimeValue = startTime;

                isFBX = true;

                animationSet = AnimationSet;
            }
        }
        /// <summary>
        /// Builds a new clip from the duration and keyframe data of the model's first clip and
        /// gives it the requested name, so ChangeClip(AnimationClip) can tell it apart by name.
        /// </summary>
        public AnimationClip CreatAnimationClip(Model model ,string name)
        {
            SkinningData skinningData= model.Tag as SkinningData;
            AnimationClip animationClip = skinningData.AnimationClips[skinningData.AnimationIndex[0]];
            animationClip = new AnimationClip(animationClip.Duration, animationClip.Keyframes, animationClip.Keyframes2);
            animationClip.Name = name;
            return animationClip;
        }
        /// <summary>
        /// モーションの変更
        /// </summary>
        public void ChangeClip(string AnimationSet, float fblend)
        {
            if (AnimationSetName != AnimationSet)
            {
                if (!MotionChange)
                {
                    if (blend <= 0)
                    {
                        if (skinningDataValue.AnimationClips.ContainsKey(AnimationSet))
                        {
                            numFlame = 0;
                            flame = 0;
                            loopCount = 0;
                            fBlend = fblend;
                            currentClipValue1 = skinningDataValue.AnimationClips[AnimationSet];
                            MotionChange = true;
                            curAnimationSetName = AnimationSet;
                            currentKeyframe1 = 0;
                            numFlame = 0;
                            blend = 0;
                            isFBX = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as the name overload, without the check that the clip is among the model's clips.
        /// </summary>
        public void ChangeClip(AnimationClip animationClip, float fblend)
        {
            if (AnimationSetName != animationClip.Name)
            {
                if (!MotionChange)
                {
                    if (blend <= 0)
                    {

                        numFlame = 0;
                        flame = 0;
                        loopCount = 0;
                        fBlend = fblend;
                        currentClipValue1 = animationClip;
                        MotionChange = true;
                        curAnimationSetName = animationClip.Name;
                        currentKeyframe1 = 0;
                        numFlame = 0;
                        blend = 0;
                        isFBX = false;
                    }
                }
            }

        }
        /// <summary>
        /// Queues a switch to another window of the same clip; the target pose is sampled at its
        /// start, and the window end is computed only when the blend completes.
        /// </summary>
        public void ChangeClip(AnimationSet AnimationSet, float fblend)
        {
            if (animationSet != AnimationSet)
            {
                if (!MotionChange)
                {
                    if (blend <= 0)
                    {
                        numFlame = 0;
                        flame = 0;
                        fBlend = fblend;
                        MotionChange = true;
                        currentAnimationSet = AnimationSet;
                        curstartTime = TimeSpan.FromMilliseconds(AnimationSet.startTime / FPS * 1000f);
                        blend = 0;
                        loopCount = 0;
                        numFlame = 0;
                        isFBX = true;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the clip number to a name through AnimationIndex and queues it with the name
        /// overload.
        /// </summary>
        public void ChangeClip(int AnimationSet, float fblend)
        {
            string str = skinningDataValue.AnimationIndex[AnimationSet];
            ChangeClip(str,fblend);
        }
        /// <summary>
        /// ボーンに行列を加える
        /// </summary>
        public void SetBoneMatrix(string boneName, Matrix boneTransform)
        {
            boneManipulators.Add(new BoneManipulator(boneName, boneTransform));
        }
        /// <summary>
        /// A bone number missing from BoneMaprever is silently ignored.
        /// </summary>
        public void SetBoneMatrix(int boneNo, Matrix boneTransform)
        {
            if (skinningDataValue.BoneMaprever.ContainsKey(boneNo))
            {
                boneManipulators.Add(new BoneManipulator(skinningDataValue.BoneMaprever[boneNo],
                                                       boneTransform));
            }
        }
        public void ResetBoneMatrix()
        {
            boneManipulators.Clear();
        }
        /// <summary>
        /// ワールド座標系のボーンに行列を加える
        /// </summary>
        public void SetWorldBoneMatrix(string boneName, Matrix worldTransform)
        {
            worldManipulators.Add(new BoneManipulator(boneName,
                                                       worldTransform));
            setMatrix = true;
        }
        public void SetWorldBoneMatrix(int boneNo, Matrix worldTransform)
        {
            if (skinningDataValue.BoneMaprever.ContainsKey(boneNo))
            {
                worldManipulators.Add(new BoneManipulator(skinningDataValue.BoneMaprever[boneNo],
                                                       worldTransform));
                setMatrix = true;
            }
        }
        public void ResetWorldBoneMatrix()
        {
            worldManipulators.Clear();
            setMatrix = false;
        }

        /// <summary>
        /// Queues the manipulator and at once writes every queued manipulator's matrix into
        /// boneTransforms, replacing the current local pose of those bones.
        /// </summary>
        public void SetBoneMatrixP(int boneNo, Matrix boneTransform)
        {
            if (skinningDataValue.BoneMaprever.ContainsKey(boneNo))
            {
                boneManipulators.Add(new BoneManipulator(skinningDataValue.BoneMaprever[boneNo],
                                                       boneTransform));
                for (int i = 0; i < boneManipulators.Count; i++)
                {
                    {
                        boneTransforms[skinningDataValue.BoneMap[boneManipulators[i].BoneName]] =
                 boneManipulators[i].Transform;
                    }
                }
            }
        }
        public void ResetBoneMatrixP()
        {
            boneManipulators.Clear();
        }
        /// <summary>
        /// Bone name paired with the matrix to apply; the local and world queues hold these, and
        /// lookups convert the name to an index through BoneMap.
        /// </summary>
        private struct BoneManipulator
        {
            public string BoneName;
            public Matrix Transform;

            public BoneManipulator(string name, Matrix transform)
            {
                BoneName = name;
                Transform = transform;
            }
        }

        /// <summary>
        /// Both queues are cleared at the end of each update, so each manipulator applies to one
        /// update only unless it is queued again.
        /// </summary>
        private List<BoneManipulator> boneManipulators = new
                                          List<BoneManipulator>();
        private List<BoneManipulator> worldManipulators = new
                                          List<BoneManipulator>();

        /// <summary>
        /// ボーン行列の更新
        /// </summary>
        public void Update(TimeSpan time, bool relativeToCurrentTime,Matrix rootTransform)
        {
           
            // Without a playing clip, timing, keyframes and blending are skipped and only world
            // and skin matrices are recomputed from the current local pose.
            if (currentClipValue != null)
            {

                // Update the animation position.
                if (relativeToCurrentTime)
                {
                    // In relative mode time is a step added to the current position; numFlame
                    // records the position in milliseconds before the step.
                    time += currentTimeValue;
                    flame++;
                    numFlame = (int)currentTimeValue.TotalMilliseconds;
                    
                    // Whole-clip mode wraps over the full duration. For example, a 2 s clip at 1.9
                    // s stepped by 0.2 s becomes 0.1 s and loopCount grows by 1.
                    if (!isFBX)
                    {
                        // If we reached the end, loop back to the start.
                        while (time >= currentClipValue.Duration)
                        {
                            time -= currentClipValue.Duration;
                            numFlame = 0;
                            flame = 0;
                            loopCount++;
                        }
                    }
                    else
                    {
                        // The window end is clamped to the clip duration, and the wrap subtracts
                        // the window length. For example, a window from 1 s to 3 s at 3.1 s goes
                        // back to 1.1 s.
                        if (endTime >= currentClipValue.Duration)
                        {
                            endTime = currentClipValue.Duration;
                        }
                        while (time >= endTime)
                        {
                            time -=  endTime - startTime;
                            numFlame = 0;
                            flame = 0;
                            loopCount++;
                        }
                    }
                }

                // An absolute time outside the clip throws, and so does a wrapped time that lands
                // outside it.
                if ((time < TimeSpan.Zero) || (time >= currentClipValue.Duration))
                    throw new ArgumentOutOfRangeException("time");

                // If the position moved backwards, reset the keyframe index.
                if (time < currentTimeValue)
                {
                    currentKeyframe = 0;
                    skinningDataValue.BindPose.CopyTo(boneTransforms, 0);
                }

                currentTimeValue = time;

                // Read keyframe matrices.
                int frame = currentClipValue.Keyframes2.Length;
                // An empty Keyframes2 selects the flat keyframe list; otherwise each bone is
                // sampled from its own track.
                if (frame < 1)
                {
                    IList<Keyframe> keyframes = currentClipValue.Keyframes;

                    // Reads every keyframe up to the current time that has not yet been read, so
                    // the list has to be sorted by time. Each bone keeps the last matrix read for
                    // it until a later keyframe replaces it.
                    while (currentKeyframe < keyframes.Count)
                    {
                        Keyframe keyframe = keyframes[currentKeyframe];

                        // Stop when we've read up to the current time position.
                        if (keyframe.Time > currentTimeValue)
                            break;
                        Matrix m = Matrix.Identity;
                        // When several manipulators name the same bone, the last one queued wins.
                        foreach (BoneManipulator manipulator in boneManipulators)
                        {
                            if (skinningDataValue.BoneMap[manipulator.BoneName] == keyframe.Bone)
                            {
                                m = manipulator.Transform;
                            }
                        }
                        // Use this keyframe.
                        boneTransforms[keyframe.Bone] = keyframe.Transform * m;

                        currentKeyframe++;
                    }
                }
                else
                {
                    // Bones at or beyond the length of Keyframes2, and bones with null Keyframes2,
                    // keep whatever boneTransforms already held.
                    for (int index = 0; index < boneTransforms.Length; index++)
                    {
                        if (index < currentClipValue.Keyframes2.Length)
                        {
                            if (currentClipValue.Keyframes2[index] != null)
                            {
                                Matrix m = Matrix.Identity;
                                foreach (BoneManipulator manipulator in boneManipulators)
                                {
                                    if (skinningDataValue.BoneMap[manipulator.BoneName] == index)
                                    {
                                        m = manipulator.Transform;
                                    }
                                }
                                boneTransforms[index] = currentClipValue.getTransform(index, currentTimeValue) * m;
                            }
                        }
                    }
                }
                // Manipulators are consumed by this update, so each one applies once.
                boneManipulators.Clear();

                // While a change is pending, blend grows and the incoming pose is rebuilt each
                // update, then mixed into every bone.
                if (MotionChange)
                {
                    blend = Math.Min(blend + fBlend, 1f);
                    
                    if (!isFBX)
                    {
                        GetCurBonetransforms(currentClipValue1);
                    }
                    else
                    {
                        // In AnimationSet mode the target is the same clip sampled at the queued
                        // window's start, read the same way, flat or per bone, as the current
                        // playback.
                        if (frame < 1)
                        {
                            curboneTransforms = GetTransformsFromTime(curstartTime);
                        }
                        else
                        {
                            curboneTransforms = GetTransformsFromTime2(curstartTime);
                        }
                    }


                    // Each bone moves toward the incoming pose with the current blend weight; at
                    // weight 1 the result equals the incoming pose.
                    for (int index = 0; index < skinTransforms.Length; index++)
                    {
                        boneTransforms[index] = BlendTransforms(boneTransforms[index], curboneTransforms[index]);
                    }

                }
                // The switch happens once blend reaches 1. Keyframe reading restarts at 0, and for
                // an AnimationSet playback jumps to the new window's start.
                if (blend >= 1)
                {
                    if (!isFBX)
                    {
                        currentClipValue = currentClipValue1;
                        currentTimeValue = TimeSpan.Zero;

                        AnimationSetName = curAnimationSetName;
                    }
                    else
                    {
                        currentTimeValue = curstartTime;
                        startTime = curstartTime;
                        endTime = TimeSpan.FromMilliseconds(currentAnimationSet.endTime / FPS * 1000f);
                        animationSet = currentAnimationSet;
                        currentAnimationSet = null;
                    }
                    currentKeyframe = 0;
                    currentClipValue1 = null;

                    MotionChange = false;
                    blend = 0;
                }
            }
            // Compute absolute bone transforms.
            worldTransforms[0] = boneTransforms[0] * rootTransform;
            // The overall sphere follows the root bone's world position.
            boundingShere.Center = worldTransforms[0].Translation;
            for (int bone = 1; bone < worldTransforms.Length; bone++)
            {
                // Parents are composed in increasing index order, so each bone's parent index must
                // be below its own for its world matrix to be ready.
                int parentBone = skinningDataValue.SkeletonHierarchy[bone];

                worldTransforms[bone] = boneTransforms[bone] *
                                             worldTransforms[parentBone];
            }

            // World manipulators overwrite the final world matrix of their bones after
            // composition.
            if (setMatrix)
            {
                foreach (BoneManipulator manipulator in worldManipulators)
                {
                    worldTransforms[skinningDataValue.BoneMap[manipulator.BoneName]] =
                                         manipulator.Transform;
                }
            }

            // Skin transform = inverse bind pose times world, which maps bind-pose vertices to
            // their posed positions.
            for (int i = 0; i < skinTransforms.Length; i++)
            {
                skinTransforms[i] = skinningDataValue.InverseBindPose[i] *
                                        worldTransforms[i];
            }

            // Flips each texture, splits every skin transform into rotation and translation, and
            // uploads the two arrays.
            if (texSkin)
            {
                rotationTexture.Flip();
                translationTexture.Flip();
                Dis();
                rotationTexture.Texture.SetData(skinRotations);
                translationTexture.Texture.SetData(skinTranslations);
            }
            // World manipulators last for this update only, while setMatrix stays set until
            // ResetWorldBoneMatrix.
            worldManipulators.Clear();
        }
        /// <summary>
        /// Runs the same timing, keyframe and blend steps as Update, but stops before world and
        /// skin matrices; UpdateSkinTransform finishes the pose. Unlike Update, it throws when no
        /// clip is playing.
        /// </summary>
        public void UpdateBoneTransform(TimeSpan time, bool relativeToCurrentTime)
        {
            if (currentClipValue == null)
                throw new InvalidOperationException(
                            "AnimationPlayer.Update was called before StartClip");
            // Update the animation position.
            if (relativeToCurrentTime)
            {
                time += currentTimeValue;
                flame++;
                numFlame = (int)currentTimeValue.TotalMilliseconds;
        
                if (!isFBX)
                {
                    // If we reached the end, loop back to the start.
                    while (time >= currentClipValue.Duration)
                    {
                        time -= currentClipValue.Duration;
                        numFlame = 0;
                        flame = 0;
                        loopCount++;
                    }
                }
                else
                {
                    if (endTime >= currentClipValue.Duration)
                    {
                        endTime = currentClipValue.Duration;
                    }
                    while (time >= endTime)
                    {
                        time -= endTime - startTime;
                        numFlame = 0;
                        flame = 0;
                        loopCount++;
                    }
                }
            }

            if ((time < TimeSpan.Zero) || (time >= currentClipValue.Duration))
                throw new ArgumentOutOfRangeException("time");

            // If the position moved backwards, reset the keyframe index.
            if (time < currentTimeValue)
            {
                currentKeyframe = 0;
                skinningDataValue.BindPose.CopyTo(boneTransforms, 0);
            }

            currentTimeValue = time;

            // Read keyframe matrices.
            int frame = currentClipValue.Keyframes2.Length;
            if (frame < 1)
            {
                IList<Keyframe> keyframes = currentClipValue.Keyframes;

                while (currentKeyframe < keyframes.Count)
                {
                    Keyframe keyframe = keyframes[currentKeyframe];

                    // Stop when we've read up to the current time position.
                    if (keyframe.Time > currentTimeValue)
                        break;
                    Matrix m = Matrix.Identity;
                    foreach (BoneManipulator manipulator in boneManipulators)
                    {
                        if (skinningDataValue.BoneMap[manipulator.BoneName] == keyframe.Bone)
                        {
                            m = manipulator.Transform;
                        }
                    }
                    // Use this keyframe.
                    boneTransforms[keyframe.Bone] = keyframe.Transform * m;
                
                    currentKeyframe++;
                }
            }
            else
            {
                for (int index = 0; index < boneTransforms.Length; index++)
                {
                    if (index < currentClipValue.Keyframes2.Length)
                    {
                        if (currentClipValue.Keyframes2[index] != null)
                        {
                            Matrix m = Matrix.Identity;
                            
                            foreach (BoneManipulator manipulator in boneManipulators)
                            {
                                if (skinningDataValue.BoneMap[manipulator.BoneName] == index)
                                {
                                    m = manipulator.Transform;
                                }
                            }
                            boneTransforms[index] = currentClipValue.getTransform(index,currentTimeValue) * m;
                        }
                    }
                }
            }
            boneManipulators.Clear();

            if (MotionChange)
            {
                blend = Math.Min(blend + fBlend, 1f);

                if (!isFBX)
                {
                    GetCurBonetransforms(currentClipValue1);
                }
                else {
                    // Same choice as in Update, written in the other order: per-bone sampling when
                    // Keyframes2 has entries, the flat list otherwise.
                    if (frame >= 1) {
                        curboneTransforms = GetTransformsFromTime2(curstartTime);
                    }
                    else {
                        curboneTransforms = GetTransformsFromTime(curstartTime);
                    }
                }


                for (int index = 0; index < skinTransforms.Length; index++)
                {
                    boneTransforms[index] = BlendTransforms(boneTransforms[index], curboneTransforms[index]);
                }

            }
            if (blend >= 1)
            {
                if (!isFBX)
                {
                    currentClipValue = currentClipValue1;
                    currentTimeValue = TimeSpan.Zero;

                    AnimationSetName = curAnimationSetName;
                }
                else
                {
                    currentTimeValue = curstartTime;
                    startTime = curstartTime;
                    endTime = TimeSpan.FromMilliseconds(currentAnimationSet.endTime / FPS * 1000f);
                    animationSet = currentAnimationSet;
                    currentAnimationSet = null;
                }
                currentKeyframe = 0;
                currentClipValue1 = null;

                MotionChange = false;
                blend = 0;
            }
        }
        /// <summary>
        /// With flg false, a local transform is replaced by its manipulator, and a bone with none
        /// keeps its pose. With flg true, only the manipulator's rotation is kept, together with
        /// the bone's current translation.
        /// </summary>
        public void UpdateSkinTransform(Matrix rootTransform,bool flg)
        {
            //ボーン変形の適用
            if (!flg)
            {
                for (int index = 0; index < boneTransforms.Length; index++)
                {
                    Matrix m = boneTransforms[index];
                    foreach (BoneManipulator manipulator in boneManipulators)
                    {
                        if (skinningDataValue.BoneMap[manipulator.BoneName] == index)
                        {
                            m = manipulator.Transform;
                        }
                    }
                    boneTransforms[index] = m;
                }
            }
            else
            {
                for (int index = 0; index < boneTransforms.Length; index++)
                {
                    Matrix m = boneTransforms[index];
                    foreach (BoneManipulator manipulator in boneManipulators)
                    {
                        if (skinningDataValue.BoneMap[manipulator.BoneName] == index)
                        {
                            m = manipulator.Transform;
                        }
                    }
                    Vector3 scale;
                    Quaternion rot;
                    Vector3 translation;
                    // Scale and the manipulator's translation are dropped; only its rotation is
                    // kept.
                    m.Decompose(out scale, out rot, out translation);
                    boneTransforms[index] = Matrix.CreateFromQuaternion(rot) * Matrix.CreateTranslation(boneTransforms[index].Translation);

                }
            }
            // Manipulators are consumed here as in Update; the composition below then follows the
            // same steps.
            boneManipulators.Clear();

            // Compute absolute bone transforms.
            worldTransforms[0] = boneTransforms[0] * rootTransform;
            boundingShere.Center = worldTransforms[0].Translation;
            for (int bone = 1; bone < worldTransforms.Length; bone++)
            {
                int parentBone = skinningDataValue.SkeletonHierarchy[bone];

                worldTransforms[bone] = boneTransforms[bone] *
                                             worldTransforms[parentBone];
            }

            if (setMatrix)
            {
                foreach (BoneManipulator manipulator in worldManipulators)
                {
                    worldTransforms[skinningDataValue.BoneMap[manipulator.BoneName]] =
                                         manipulator.Transform;
                }
            }

            for (int i = 0; i < skinTransforms.Length; i++)
            {
                skinTransforms[i] = skinningDataValue.InverseBindPose[i] *
                                        worldTransforms[i];
            }

            if (texSkin)
            {
                rotationTexture.Flip();
                translationTexture.Flip();
                Dis();
                rotationTexture.Texture.SetData(skinRotations);
                translationTexture.Texture.SetData(skinTranslations);
            }
            worldManipulators.Clear();
        }
        /// <summary>
        /// Returns the rotation texture then the translation texture; both exist only when the
        /// GraphicsDevice constructor was used.
        /// </summary>
        public Texture2D[] GetSkinTexture()
        {
            Texture2D[] temp = new Texture2D[2];
            temp[0] = rotationTexture.Texture;
            temp[1] = translationTexture.Texture;
            return temp;
        }
        public Vector2 GetSkinTextureSize()
        {
            return new Vector2(rotationTexture.Texture.Width , rotationTexture.Texture.Height); 
        }
        public int GetNowFrame(float FPS)
        {
            // numFlame is in milliseconds and the result is truncated. For example, 500 with an
            // FPS of 60 gives 30.
            return (int)(numFlame * FPS / 1000f);
        }
        /// <summary>
        /// Reads the mesh's bone names from the "MeshBoneName" entry of its Tag dictionary and maps
        /// each name's skeleton index to its palette slot. Slot 0 is always bone 0. For example,
        /// names Arm and Hand with skeleton indices 5 and 6 give 0→0, 5→1 and 6→2; a name whose
        /// index is already a key makes Add throw.
        /// </summary>
        private Dictionary<int,int> GetMeshBoneIndex(ModelMesh mesh)
        {
            string[] meshBoneName;
            var tag = mesh.Tag as Dictionary<string, object>;
            meshBoneName = tag["MeshBoneName"] as string[];
            Dictionary<int, int> Bones = new Dictionary<int, int>();
            Bones.Add(0, 0);
            for (int i = 0; i < meshBoneName.Length; i++)
            {
                Bones.Add(skinningDataValue.BoneMap[meshBoneName[i]],i+1);
            }

            return Bones;
        }
        /// <summary>
        /// Builds the mesh's matrix palette in the same slot order as GetMeshBoneIndex: the root
        /// skin transform first, then one entry per listed bone name.
        /// </summary>
        public Matrix[] GetMeshSkinTransforms(ModelMesh mesh)
        {
            string[] meshBoneName;
            var tag = mesh.Tag as Dictionary<string, object>;
            meshBoneName = tag["MeshBoneName"] as string[];

            Matrix[] boneMatrix = new Matrix[meshBoneName.Length+1];
            boneMatrix[0] = skinTransforms[0];
            for (int i = 0; i < meshBoneName.Length; i++)
            {

                boneMatrix[i + 1] = skinTransforms[skinningDataValue.BoneMap[meshBoneName[i]]];

            }
            return boneMatrix;
        }
        /// <summary>
        /// Packs the mesh palette as three Vector4 rows per bone.
        /// </summary>
        public Vector4[] GetMeshSkinTransformsVector4(ModelMesh mesh)
        {
            return GetSkinTransformVector4FromMatrix(GetMeshSkinTransforms(mesh));
        }
        /// <summary>
        /// Packs the mesh palette as two scaled dual-quaternion parts per bone, using the shared
        /// cache.
        /// </summary>
        public Quaternion[] GetMeshSkinTransformsQuaternion(ModelMesh mesh)
        {
            return GetSkinTransformQuaternionFromMatrix(GetMeshSkinTransforms(mesh));
        }
        /// <summary>
        /// These return the internal arrays themselves, which the next update overwrites in place.
        /// </summary>
        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }
        public Matrix[] GetWorldTransforms()
        {
            return worldTransforms;
        }
        public Matrix[] GetBoneTransforms()
        {
            return boneTransforms;
        }
        public Matrix GetBoneTransforms(string boneName)
        {
            return boneTransforms[skinningDataValue.BoneMap[boneName]];
        }
        public Matrix GetWorldTransforms(string boneName)
        {
            return worldTransforms[skinningDataValue.BoneMap[boneName]];
        }
        public Matrix GetSkinTransforms(string boneName)
        {
            return skinTransforms[skinningDataValue.BoneMap[boneName]];
        }
        public Matrix GetBoneTransforms(int boneNO)
        {
            return boneTransforms[boneNO];
        }
        public Matrix GetWorldTransforms(int boneNO)
        {
            return worldTransforms[boneNO];
        }
        public Matrix GetSkinTransforms(int boneNO)
        {
            return skinTransforms[boneNO];
        }
        void GetCurBonetransforms(AnimationClip currentClipValue1)
        {
            // Replays from the bind pose at keyframe 0 on every call, sampling the incoming clip
            // at currentTimeValue1. A per-bone clip is read bone by bone, as Update reads it.
            currentKeyframe1 = 0;
            skinningDataValue.BindPose.CopyTo(curboneTransforms, 0);
            // Per-bone tracks are sampled first, and then flat keyframes up to the sample time are
            // written on top.
            for (int index = 0; index < currentClipValue1.Keyframes2.Length && index < curboneTransforms.Length; index++)
            {
                if (currentClipValue1.Keyframes2[index] != null)
                    curboneTransforms[index] = currentClipValue1.getTransform(index, currentTimeValue1);
            }
            IList<Keyframe> keyframes = currentClipValue1.Keyframes;

            while (currentKeyframe1 < keyframes.Count)
            {
                Keyframe keyframe = keyframes[currentKeyframe1];

                // Stop when we've read up to the current time position.
                if (keyframe.Time > currentTimeValue1)
                    return;

                // Use this keyframe.
                curboneTransforms[keyframe.Bone] = keyframe.Transform;

                currentKeyframe1++;
            }

        }
        /// <summary>
        /// Mixes one bone matrix toward another with weight blend: the rotation as a quaternion
        /// lerp and the translation linearly. It also lerps the difference between each matrix's
        /// diagonal and the diagonal of its pure rotation and adds that back. For example, a
        /// uniform scale of 2 without rotation gives a difference of 1 on each diagonal entry.
        /// </summary>
        Matrix BlendTransforms(Matrix  fromTransforms ,  Matrix  toTransforms)
        {
            Matrix transforms = Matrix.Identity;
            Quaternion fromRotation;
            Quaternion toRotation;
            Quaternion rotation;

            Vector3 fromPosition = Vector3.Zero;
            Vector3 toPosition = Vector3.Zero;
            Vector3 position = Vector3.Zero;
            Vector3 fromRotationVector = Vector3.Zero;
            Vector3 toRotationVector = Vector3.Zero;
            Vector3 rotationVector = Vector3.Zero;

            float scale = blend;
            Matrix from = fromTransforms;
            Matrix to = toTransforms;
            // Equal inputs are returned unchanged whatever the weight, which also skips the
            // decomposition work.
            if (from == to)
            {
                return from;
            }
            Quaternion.CreateFromRotationMatrix(ref from, out fromRotation);
            Quaternion.CreateFromRotationMatrix(ref to, out toRotation);
            // The weight is blend, which grows by fBlend on each update while a change is pending.
            // It stops at 1, which the default 0.01 reaches after about 101 updates, and then the
            // change is completed.
            Quaternion.Lerp(ref fromRotation, ref toRotation, scale, out rotation);
            fromPosition.X = from.M41;
            fromPosition.Y = from.M42;
            fromPosition.Z = from.M43;

            toPosition.X = to.M41;
            toPosition.Y = to.M42;
            toPosition.Z = to.M43;

            Vector3.Lerp(ref fromPosition, ref toPosition, scale, out position);

            Matrix fromRotationMatrix;
            Matrix toRotationMatrix;
            Matrix.CreateFromQuaternion(ref fromRotation, out fromRotationMatrix);
            Matrix.CreateFromQuaternion(ref toRotation, out toRotationMatrix);
            fromRotationVector.X = from.M11 - fromRotationMatrix.M11;
            fromRotationVector.Y = from.M22 - fromRotationMatrix.M22;
            fromRotationVector.Z = from.M33 - fromRotationMatrix.M33;

            toRotationVector.X = to.M11 - toRotationMatrix.M11;
            toRotationVector.Y = to.M22 - toRotationMatrix.M22;
            toRotationVector.Z = to.M33 - toRotationMatrix.M33;

            Vector3.Lerp(ref fromRotationVector, ref toRotationVector, scale, out rotationVector);

            Matrix.CreateFromQuaternion(ref rotation, out transforms);
            transforms.M41 = position.X;
            transforms.M42 = position.Y;
            transforms.M43 = position.Z;
            transforms.M11 = transforms.M11 + rotationVector.X;
            transforms.M22 = transforms.M22 + rotationVector.Y;
            transforms.M33 = transforms.M33 + rotationVector.Z;

            return transforms;
        }

        /// <summary>
        /// Cache shared by both dual-quaternion packers; it is reallocated only when the needed
        /// size changes, so each call overwrites the array returned by the previous one.
        /// </summary>
        Quaternion[] dualQuaternions = new Quaternion[0];
        /// <summary>
        /// Produces two entries per bone, the rotation part and the translation part, each
        /// multiplied by 2; bone i uses slots 2i and 2i+1.
        /// </summary>
        public Quaternion[] GetSkinTransformQuaternion()
        {
            if (dualQuaternions.Length != skinTransforms.Length * 2)
            {
                dualQuaternions = new Quaternion[skinTransforms.Length * 2];
            }

            for(int i = 0; i < skinTransforms.Length; i++)
            {
                DualQuaternion temp = DualQuaternion.QuatTrans2UDQ(Quaternion.CreateFromRotationMatrix(skinTransforms[i]),skinTransforms[i].Translation);

                dualQuaternions[i*2] = temp.Ordinary*2;
                dualQuaternions[i * 2+1] = temp.Dual*2;
            }
            return dualQuaternions;
        }
        Quaternion[] GetSkinTransformQuaternionFromMatrix(Matrix[] boneMatrix)
        {
            if (dualQuaternions.Length != boneMatrix.Length * 2)
            {
                dualQuaternions = new Quaternion[boneMatrix.Length * 2];
            }

            for (int i = 0; i < boneMatrix.Length; i++)
            {
                DualQuaternion temp = DualQuaternion.QuatTrans2UDQ(Quaternion.CreateFromRotationMatrix(boneMatrix[i]), boneMatrix[i].Translation);

                dualQuaternions[i * 2] = temp.Ordinary *2;
                dualQuaternions[i * 2 + 1] = temp.Dual*2;
            }
            return dualQuaternions;
        }
        /// <summary>
        /// A dual quaternion kept as its rotation part and its translation (dual) part.
        /// </summary>
        internal class DualQuaternion
        {
            public Quaternion Ordinary;
            public Quaternion Dual;

            /// <summary>
            /// Dual part = 0.5 × (0, t) × q0, the quaternion product with the translation as a pure
            /// quaternion on the left, so the translation applies after the rotation.
            /// </summary>
            public static DualQuaternion QuatTrans2UDQ(Quaternion q0, Vector3 t)
            {
                DualQuaternion dq = new DualQuaternion();
                dq.Ordinary = q0;
                dq.Dual.W = -0.5f * (t.X * q0.X + t.Y * q0.Y + t.Z * q0.Z);
                dq.Dual.X = 0.5f * (t.X * q0.W + t.Y * q0.Z - t.Z * q0.Y);
                dq.Dual.Y = 0.5f * (-t.X * q0.Z + t.Y * q0.W + t.Z * q0.X);
                dq.Dual.Z = 0.5f * (t.X * q0.Y - t.Y * q0.X + t.Z * q0.W);
                return dq;
            }
            /// <summary>
            /// Rebuilds an affine matrix from a dual quaternion: rotation terms from the rotation
            /// part, translation terms from both parts, all divided by its squared length so a
            /// non-unit input still gives a proper matrix with M44 equal to 1.
            /// </summary>
            public static Matrix UDQToMatrix(DualQuaternion dq)
            {
                Matrix mat=Matrix.Identity;
                float dp=Quaternion.Dot(dq.Ordinary, dq.Ordinary);
                float p0=dq.Ordinary.W;float px=dq.Ordinary.X;
                float py=dq.Ordinary.Y; float pz=dq.Ordinary.Z;

                float q0=dq.Dual.W;float qx=dq.Dual.X;
                float qy=dq.Dual.Y; float qz=dq.Dual.Z;

                mat.M11=p0*p0+px*px-py*py-pz*pz;
                mat.M21=2*px*py-2*p0*pz;
                mat.M31=2*px*pz+2*p0*py;

                mat.M12=2*px*py+2*p0*pz;
                mat.M22=p0*p0+py*py-px*px-pz*pz;
                mat.M32=2*py*pz-2*p0*px;
 
                mat.M13=2*px*pz-2*p0*py;
                mat.M23=2*py*pz+2*p0*px;
                mat.M33=p0*p0+pz*pz-px*px-py*py;

                mat.M41=-2*q0*px+2*p0*qx-2*qy*pz+2*py*qz;
                mat.M42=-2*q0*py+2*qx*pz-2*px*qz+2*p0*qy;
                mat.M43=-2*q0*pz+2*px*qy+2*p0*qz-2*qx*py;

                mat.M14=0;mat.M24=0;mat.M34=0;
                mat.M44=dp;
                mat =mat/ dp;
                return mat;
            }
        }

        /// <summary>
        /// Fills skinRotations and skinTranslations from the current skin transforms, so those
        /// arrays must exist, which only the GraphicsDevice constructor ensures.
        /// </summary>
        public void Dis()
        {
            for (int i = 0; i < skinTransforms.Length; i++)
            {
                DiposeMatrix(skinTransforms[i], out skinRotations[i], out skinTranslations[i]);
            }
        }
        /// <summary>
        /// Keeps only rotation and position from the decomposition, with position stored as a
        /// Vector4 whose w is 1; scale is dropped.
        /// </summary>
        public void DiposeMatrix(Matrix matrix, out Quaternion rotation, out Vector4 translation)
        {
            Vector3 scale;
            Vector3 position;
            matrix.Decompose(out scale, out rotation, out position);
            translation = new Vector4(position, 1.0f);
        }


        /// <summary>
        /// Packs each skin transform as three Vector4s, each taking one of the first three columns,
        /// which carry the rotation terms plus one translation component; bone 2, for example,
        /// fills entries 6 to 8. The fourth column is omitted, since for affine transforms it is 0,
        /// 0, 0, 1.
        /// </summary>
        public Vector4[] GetSkinTransformVector4()
        {
            Vector4[] list = new Vector4[skinTransforms.Length * 3];
            for (int i = 0; i < skinTransforms.Length; i++)
            {
                Matrix m = skinTransforms[i];
                 list[(i*3)] = new Vector4( m.M11 , m.M21 , m.M31  , m.M41);
                 list[(i*3)+1] = new Vector4( m.M12 , m.M22 , m.M32 , m.M42  );
                 list[(i*3)+2] = new Vector4( m.M13 , m.M23 , m.M33 , m.M43 );
            }
            return list;
        }
        Vector4[] GetSkinTransformVector4FromMatrix(Matrix[] boneMatrix)
        {
            Vector4[] list = new Vector4[boneMatrix.Length * 3];
            for (int i = 0; i < boneMatrix.Length; i++)
            {
                Matrix m = boneMatrix[i];
                list[(i * 3)] = new Vector4(m.M11, m.M21, m.M31, m.M41);
                list[(i * 3) + 1] = new Vector4(m.M12, m.M22, m.M32, m.M42);
                list[(i * 3) + 2] = new Vector4(m.M13, m.M23, m.M33, m.M43);
            }
            return list;
        }
        /// <summary>
        /// Builds a fresh pose from the bind pose plus every flat keyframe of the current clip up
        /// to ts, scanning from the first keyframe on every call.
        /// </summary>
        private Matrix[] GetTransformsFromTime(TimeSpan ts)
        {
            Matrix[] transforms = new Matrix[skinningDataValue.BindPose.Count];
            skinningDataValue.BindPose.CopyTo(transforms, 0);
            int index = 0;
  
            IList<Keyframe> keyframes = currentClipValue.Keyframes;
            while (index< keyframes.Count)
            {
                Keyframe keyframe = keyframes[index];
                if (keyframe.Time > ts)
                {
                    break;
                }

                transforms[keyframe.Bone] = keyframe.Transform;
                index++;
            }
            return transforms;
        }
        /// <summary>
        /// Builds a fresh pose from the bind pose, sampling each bone with a non-null per-bone
        /// track of the current clip at ts.
        /// </summary>
        private Matrix[] GetTransformsFromTime2(TimeSpan ts)
        {
            Matrix[] transforms = new Matrix[skinningDataValue.BindPose.Count];
            skinningDataValue.BindPose.CopyTo(transforms, 0);
            for (int index = 0; index < boneTransforms.Length; index++)
            {
                if (index < currentClipValue.Keyframes2.Length)
                {
                    if (currentClipValue.Keyframes2[index] != null)
                    {
                        transforms[index] = currentClipValue.getTransform(index, ts);
                    }
                }

            }

            return transforms;
        }

        /// <summary>
        /// The comparison is strict, so a difference exactly equal to the tolerance counts as not
        /// close.
        /// </summary>
        bool IsCloseTo(float target, float actual, float tolerance)
        {
            return Math.Abs(actual - target) < tolerance;
        }

        /// <summary>
        /// Works on a copy: it clears the translation and normalizes the first three columns, then
        /// requires M times its transpose to be near identity, a determinant near 1, and every pair
        /// of rows and every pair of columns to be near orthogonal as 4-vectors. Because of the
        /// normalization, a uniform scale of 2 passes, while a mirror with determinant -1 fails.
        /// </summary>
        bool IsRigid(Matrix matrix, float tolerance)
        {
            matrix.Translation = Vector3.Zero;
            matrix = Normalize(matrix);
            Matrix trans = matrix * Matrix.Transpose(matrix);
            if (!IsCloseTo(1, trans.M11, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(1, trans.M22, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(1, trans.M33, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(1, trans.M44, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, trans.M12, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, trans.M13, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, trans.M14, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, trans.M12, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, trans.M21, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, trans.M23, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, trans.M24, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, trans.M31, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, trans.M32, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, trans.M34, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, trans.M41, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, trans.M42, tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, trans.M43, tolerance))
            {
                return false;
            }
            float det = matrix.Determinant();
            if (!IsCloseTo(1, det, tolerance))
            {
                return false;
            }

            Vector4 oldX = new Vector4(matrix.M11, matrix.M21, matrix.M31, matrix.M41);
            Vector4 oldY = new Vector4(matrix.M12, matrix.M22, matrix.M32, matrix.M42);
            Vector4 oldZ = new Vector4(matrix.M13, matrix.M23, matrix.M33, matrix.M43);
            Vector4 oldA = new Vector4(matrix.M14, matrix.M24, matrix.M34, matrix.M44);
            if (!IsCloseTo(0, Vector4.Dot(oldX, oldY), tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, Vector4.Dot(oldX, oldZ), tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, Vector4.Dot(oldX, oldA), tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, Vector4.Dot(oldY, oldZ), tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, Vector4.Dot(oldY, oldA), tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, Vector4.Dot(oldZ, oldA), tolerance))
            {
                return false;
            }
            Vector4 newX = new Vector4(matrix.M11, matrix.M12, matrix.M13, matrix.M14);
            Vector4 newY = new Vector4(matrix.M21, matrix.M22, matrix.M23, matrix.M24);
            Vector4 newZ = new Vector4(matrix.M31, matrix.M32, matrix.M33, matrix.M34);
            Vector4 newA = new Vector4(matrix.M41, matrix.M42, matrix.M43, matrix.M44);
            if (!IsCloseTo(0, Vector4.Dot(newX, newY), tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, Vector4.Dot(newX, newZ), tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, Vector4.Dot(newX, newA), tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, Vector4.Dot(newY, newZ), tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, Vector4.Dot(newY, newA), tolerance))
            {
                return false;
            }
            if (!IsCloseTo(0, Vector4.Dot(newZ, newA), tolerance))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Normalizes the first three columns of the upper 3×3 part in place on the copy, leaving
        /// the fourth row and column untouched.
        /// </summary>
        Matrix Normalize(Matrix m)
        {
            Vector3 x = new Vector3(m.M11, m.M21, m.M31);
            x.Normalize();
            m.M11 = x.X;
            m.M21 = x.Y;
            m.M31 = x.Z;
            x = new Vector3(m.M12, m.M22, m.M32);
            x.Normalize();
            m.M12 = x.X;
            m.M22 = x.Y;
            m.M32 = x.Z;
            x = new Vector3(m.M13, m.M23, m.M33);
            x.Normalize();
            m.M13 = x.X;
            m.M23 = x.Y;
            m.M33 = x.Z;
            return m;
        }
    }
}
