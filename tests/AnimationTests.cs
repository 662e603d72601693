/*
 * Checks AnimationPlayer against the three-bone chain. It covers what the asset readers put into
 * SkinningData, and playback started by name, index, clip object or frame window, with looping. It
 * also covers clip changes blended step by step, bone matrices set locally, in world space or at
 * once, with their resets, and the palettes, dual quaternions and textures prepared for skinning
 * shaders. Most cases run twice through Step, once with Update and once with UpdateBoneTransform,
 * and read bone 0's X translation to tell the clip time shown. Chain composes the asset text, and
 * Near compares matrices entry by entry within 1e-3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RalveRio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Skinned animation on a three-bone chain b0-b1-b2, 10 apart along Y, loaded as a
    /// model asset so the project's readers build its SkinningData. The "ramp" clips key b0 every
    /// 100 ms at x = t / 100, so b0's x tells which time a player shows.
    /// </summary>
    public class AnimationTests
    {
        static TimeSpan Ms(double ms) { return TimeSpan.FromMilliseconds(ms); }

        static Matrix T(float x, float y, float z) { return Matrix.CreateTranslation(new Vector3(x, y, z)); }

        /// <summary>
        /// A quarter turn about Z in XNA's row-vector order, which sends +Y to -X: (0, 10, 0)
        /// becomes (-10, 0, 0).
        /// </summary>
        static Matrix RotZ90 { get { return Matrix.CreateRotationZ((float)Math.PI / 2); } }

        static AnimationClip Ramp(string name, bool perBone)
        {
            // Forty keys for bone 0 at 0, 100, ..., 3900 ms with x 0 to 39, inside a 4000 ms clip.
            // The per-bone form puts them in Keyframes2 slot 0 and leaves the flat list empty; the
            // other form does the reverse.
            Keyframe[] keys = Enumerable.Range(0, 40).Select(i => new Keyframe(0, Ms(i * 100), T(i, 0, 0))).ToArray();
            return perBone ? new AnimationClip(Ms(4000), new List<Keyframe>(), new[] { keys }) { Name = name }
                : new AnimationClip(Ms(4000), keys.ToList(), new Keyframe[0][]) { Name = name };
        }

        static AnimationClip Hold(string name, Matrix b0)
        {
            // A single key at 0 ms, so the clip shows the pose b0 for its whole 1000 ms.
            return new AnimationClip(Ms(1000), new List<Keyframe> { new Keyframe(0, Ms(0), b0) }, new Keyframe[0][]) { Name = name };
        }

        static Model Chain(string meshes, params AnimationClip[] clips)
        {
            // Parents are -1, 0 and 1, so world bind positions are y 0, 10 and 20. The inverse
            // bind matrices passed to Skinning undo exactly those, which makes every skin
            // transform identity in the bind pose.
            Matrix[] bind = { Matrix.Identity, T(0, 10, 0), T(0, 10, 0) };
            return TestAssets.Load<Model>("bones 3 -1 " + TestAssets.M(bind[0]) + " 0 " + TestAssets.M(bind[1])
                + " 1 " + TestAssets.M(bind[2]) + "\nmeshes " + meshes + "\ntag "
                + TestAssets.Skinning(new[] { -1, 0, 1 }, bind, new[] { Matrix.Identity, T(0, -10, 0), T(0, -20, 0) }, clips));
        }

        /// <summary>
        /// No meshes. Clip order fixes the indices: take 0, move 1, bones 2. The move clip holds b0
        /// at x 10, so any blend toward it can be read on X.
        /// </summary>
        static Model Chain() { return Chain("0", Ramp("take", false), Hold("move", T(10, 0, 0)), Ramp("bones", true)); }

        // A game drives a player either with Update or with UpdateBoneTransform (then UpdateSkinTransform).
        static void Step(AnimationPlayer p, bool boneTransform, double ms)
        {
            if (boneTransform) p.UpdateBoneTransform(Ms(ms), true);
            else p.Update(Ms(ms), true, Matrix.Identity);
        }

        /// <summary>
        /// M41 is the translation X of bone 0's local transform. With a ramp clip it equals the
        /// shown time divided by 100 ms.
        /// </summary>
        static float X(AnimationPlayer p) { return p.GetBoneTransforms(0).M41; }

        static void Near(Matrix expected, Matrix actual)
        {
            float[] e = { expected.M11, expected.M12, expected.M13, expected.M14, expected.M21, expected.M22, expected.M23, expected.M24,
                expected.M31, expected.M32, expected.M33, expected.M34, expected.M41, expected.M42, expected.M43, expected.M44 };
            float[] a = { actual.M11, actual.M12, actual.M13, actual.M14, actual.M21, actual.M22, actual.M23, actual.M24,
                actual.M31, actual.M32, actual.M33, actual.M34, actual.M41, actual.M42, actual.M43, actual.M44 };
            // The message names the failing entry from its flat index: i = 5 gives row 5 / 4 + 1 =
            // 2 and column 5 % 4 + 1 = 2, so M22.
            for (int i = 0; i < 16; i++) Assert.True(Math.Abs(e[i] - a[i]) < 1e-3, "M" + (i / 4 + 1) + (i % 4 + 1) + ": " + e[i] + " != " + a[i]);
        }

        /// <summary>
        /// Both vectors are wrapped as translations so the matrix overload can compare them; only
        /// M41 to M43 can differ.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) { Near(Matrix.CreateTranslation(expected), Matrix.CreateTranslation(actual)); }

        [Fact]
        public void ReadersBuildSkinningDataFromTheModelAsset()
        {
            SkinningData s = (SkinningData)Chain().Tag;
            // AnimationIndex maps position to name in the order the clips were handed to Chain.
            Assert.Equal(new[] { "take", "move", "bones" }, new[] { s.AnimationIndex[0], s.AnimationIndex[1], s.AnimationIndex[2] });
            Assert.Equal(new[] { -1, 0, 1 }, s.SkeletonHierarchy);
            Assert.Equal(2, s.BoneMap["b2"]);
            // BoneMap goes from name to index and BoneMaprever from index back to name.
            Assert.Equal("b1", s.BoneMaprever[1]);
            Near(T(0, 10, 0), s.BindPose[1]);
            Near(T(0, -20, 0), s.InverseBindPose[2]);
            AnimationClip take = s.AnimationClips["take"];
            Assert.Equal(Ms(4000), take.Duration);
            Assert.Equal(0, take.Keyframes[5].Bone);
            // Key 5 sits at 5 × 100 = 500 ms with x 5, as Ramp builds it.
            Assert.Equal(Ms(500), take.Keyframes[5].Time);
            Near(T(5, 0, 0), take.Keyframes[5].Transform);
            Assert.Empty(take.Keyframes2);
            // The per-bone clip keeps its keys under bone 0's slot, so key 7 there carries x 7.
            Near(T(7, 0, 0), s.AnimationClips["bones"].Keyframes2[0][7].Transform);
        }

        // Also fails on GetNowFrame dividing milliseconds by FPS, and on per-bone clips indexing the
        // flat keyframe list by bone.
        [Fact]
        public void PlaysClipsStartedByNameIndexOrClipAndLoops()
        {
            Model model = Chain();
            AnimationPlayer p = new AnimationPlayer(model);
            p.StartClip("take");
            p.Update(Ms(300), true, T(0, 0, 5));
            Near(T(3, 0, 0), p.GetBoneTransforms(0));
            // The world transform chains b2's local T(0, 10, 0), b1's T(0, 10, 0) and b0's T(3, 0,
            // 0), then the root T(0, 0, 5), which gives (3, 20, 5).
            Near(T(3, 20, 5), p.GetWorldTransforms("b2"));
            // The skin transform is the inverse bind T(0, -20, 0) followed by that world, (3, 20,
            // 5), which leaves (3, 0, 5).
            Near(T(3, 0, 5), p.GetSkinTransforms(2));
            p.Update(Ms(200), true, Matrix.Identity);
            // At 60 frames a second, 300 ms × 60 / 1000 = 18.
            Assert.Equal(18, p.GetNowFrame(60));  // the time before this update's advance, 300 ms
            p.Update(Ms(3700), true, Matrix.Identity);
            // The total is 300 + 200 + 3700 = 4200 ms, which passes the 4000 ms duration once and
            // leaves 200 ms, x 2, with one loop counted.
            Assert.Equal(2, X(p));  // 4200 ms looped to 200
            Assert.Equal(1, p.loopCount);

            AnimationPlayer bones = new AnimationPlayer(model);
            // Index 2 is the per-bone clip, bones.
            bones.StartClip(2);
            bones.Update(Ms(300), true, Matrix.Identity);
            Assert.Equal(3, X(bones));
            Near(T(0, 10, 0), bones.GetBoneTransforms(1));  // no Keyframes2 for b1: keeps its pose
            bones.Update(Ms(3800), true, Matrix.Identity);
            // The total is 300 + 3800 = 4100 ms, which wraps once to 100 ms, x 1.
            Assert.Equal(1, X(bones));

            AnimationPlayer clip = new AnimationPlayer(model);
            // The clip object is handed over directly. Move holds x 10 from 0 ms, so 16 ms already
            // shows 10.
            clip.StartClip(model, ((SkinningData)model.Tag).AnimationClips["move"]);
            clip.Update(Ms(16), true, Matrix.Identity);
            Assert.Equal(10, X(clip));
        }

        // Also fails on the blend weight passing 1 and the switch coming after it (Update and
        // UpdateBoneTransform).
        [Fact]
        public void ChangeClipBlendsOverFblendSteps()
        {
            Model model = Chain();
            foreach (bool boneTransform in new[] { false, true })
            {
                AnimationPlayer p = new AnimationPlayer(model);
                p.StartClip("take");
                Step(p, boneTransform, 100);
                p.ChangeClip("move", 0.4f);
                Step(p, boneTransform, 100);
                // The weight grows 0.4 per step. Take at 200 ms is x 2, and 40% of the way to
                // move's 10 is 2 + 8 × 0.4 = 5.2.
                Assert.Equal(2 + 8 * 0.4f, X(p), 3);
                Step(p, boneTransform, 100);
                // Take at 300 ms is x 3, and the weight is now 0.8: 3 + 7 × 0.8 = 8.6.
                Assert.Equal(3 + 7 * 0.8f, X(p), 3);
                Step(p, boneTransform, 100);
                Assert.Equal(10, X(p), 3);  // weight 1, not 1.2: "move" now plays

                p.ChangeClip(0, 0.5f);
                Step(p, boneTransform, 100);
                // With weight 0.5, move's 10 and take's pose at 0 ms, x 0, meet at 5.
                Assert.Equal(5, X(p), 3);  // halfway to "take" at 0 ms
                Step(p, boneTransform, 100);
                Step(p, boneTransform, 100);
                // After two more 100 ms steps the change is complete and take shows 100 ms, x 1.
                Assert.Equal(1, X(p), 3);  // "take" restarted

                p.ChangeClip(((SkinningData)model.Tag).AnimationClips["move"], 1f);
                // A step of 1 completes the change in one update.
                Step(p, boneTransform, 100);
                Assert.Equal(10, X(p), 3);

                // each made clip is its own copy of clip 0 under its name, so a change between two goes ahead
                AnimationPlayer made = new AnimationPlayer(model);
                AnimationClip a = made.CreatAnimationClip(model, "a"), b = made.CreatAnimationClip(model, "b");
                made.StartClip(model, a);
                // 500 ms into a gives x 5 before the change.
                Step(made, boneTransform, 500);
                made.ChangeClip(b, 1f);
                Step(made, boneTransform, 100);
                Assert.Equal(0, X(made), 3);  // "b" restarted at 0 ms
            }
        }

        // A change toward a per-bone clip blends toward that clip's bones, not the bind pose
        [Fact]
        public void ChangeClipBlendsTowardAPerBoneClip()
        {
            // Slot 0 is null, so b0 has no per-bone keys. Slot 1 gives b1 a quarter turn ahead of
            // its bind offset.
            Keyframe[][] turn = { null, new[] { new Keyframe(1, Ms(0), RotZ90 * T(0, 10, 0)) } };
            Model model = Chain("0", Hold("still", Matrix.Identity), new AnimationClip(Ms(1000), new List<Keyframe>(), turn) { Name = "bones" });
            foreach (bool boneTransform in new[] { false, true })
            {
                AnimationPlayer p = new AnimationPlayer(model);
                p.StartClip("still");
                Step(p, boneTransform, 100);
                p.ChangeClip("bones", 0.5f);
                Step(p, boneTransform, 100);
                // Halfway from still's unturned b1 to the quarter turn is 45 degrees. The
                // translation (0, 10, 0) is the same at both ends, so it stays.
                Near(Matrix.CreateRotationZ((float)Math.PI / 4) * T(0, 10, 0), p.GetBoneTransforms(1));
                Step(p, boneTransform, 100);
                // The second step brings the weight to 1, leaving b1 at the full quarter turn.
                Near(RotZ90 * T(0, 10, 0), p.GetBoneTransforms(1));
            }
        }

        // Also fails on the window's start not being taken over on a change, and on the literal 60
        // in place of FPS (Update and UpdateBoneTransform).
        [Fact]
        public void AnimationSetWindowsStartChangeAndLoopAtFps120()
        {
            Model model = Chain();
            foreach (bool boneTransform in new[] { false, true })
            {
                AnimationPlayer p = new AnimationPlayer(model);
                p.FPS = 120;
                // At 120 frames a second, frame 60 is 60 / 120 s = 500 ms.
                p.StartClip(new AnimationSet { startTime = 0, endTime = 60 });  // 0-500 ms
                Step(p, boneTransform, 300);
                Assert.Equal(3, X(p));
                Step(p, boneTransform, 300);
                Assert.Equal(1, X(p));  // 600 ms looped to 100
                p.ChangeClip(new AnimationSet { startTime = 120, endTime = 180 }, 1f);  // 1000-1500 ms
                Step(p, boneTransform, 100);
                // The change completes in this step, and the window shows its own start, 1000 ms,
                // x 10.
                Assert.Equal(10, X(p), 3);
                Step(p, boneTransform, 300);
                // 1000 + 300 = 1300 ms, x 13.
                Assert.Equal(13, X(p));
                Step(p, boneTransform, 300);
                Assert.Equal(11, X(p));  // 1600 ms looped to 1100
            }
        }

        // Also fails on ResetBoneMatrixP keeping the queue, and on UpdateSkinTransform setting every
        // bone without a manipulator to identity.
        [Fact]
        public void BoneMatricesTheirResetsAndUpdateSkinTransform()
        {
            AnimationPlayer p = new AnimationPlayer(Chain());
            p.StartClip("take");
            p.SetBoneMatrix("b0", T(0, 0, 7));
            p.Update(Ms(100), true, Matrix.Identity);
            // The matrix set on b0 is combined with the clip's x 1 at 100 ms, giving T(1, 0, 7).
            Near(T(1, 0, 7), p.GetBoneTransforms(0));
            p.SetBoneMatrix(0, T(0, 0, 7));
            p.ResetBoneMatrix();
            p.Update(Ms(100), true, Matrix.Identity);
            // After ResetBoneMatrix the z offset is gone, even though it was set again just
            // before; 200 ms shows x 2.
            Near(T(2, 0, 0), p.GetBoneTransforms(0));

            p.SetWorldBoneMatrix("b1", T(5, 5, 5));
            p.Update(Ms(100), true, Matrix.Identity);
            // The world matrix set for b1 replaces its computed world transform outright.
            Near(T(5, 5, 5), p.GetWorldTransforms(1));
            // The skin is b1's inverse bind T(0, -10, 0) followed by the set world T(5, 5, 5),
            // giving (5, -5, 5).
            Near(T(5, -5, 5), p.GetSkinTransforms(1));
            p.SetWorldBoneMatrix(1, T(5, 5, 5));
            p.ResetWorldBoneMatrix();
            p.Update(Ms(100), true, Matrix.Identity);
            // With the world override reset, b1's world is its bind offset y 10 on top of b0 at
            // 400 ms, x 4.
            Near(T(4, 10, 0), p.GetWorldTransforms(1));

            p.SetBoneMatrixP(0, T(0, 0, 7));
            // Unlike SetBoneMatrix, this shows in GetBoneTransforms at once, before any update.
            Near(T(0, 0, 7), p.GetBoneTransforms(0));
            p.ResetBoneMatrixP();
            p.Update(Ms(100), true, Matrix.Identity);
            // After the reset and one more update, 500 ms shows x 5 with no z offset.
            Near(T(5, 0, 0), p.GetBoneTransforms(0));

            p.UpdateBoneTransform(Ms(100), true);
            p.SetBoneMatrix("b1", RotZ90 * T(0, 10, 0));
            // The local matrix set after UpdateBoneTransform is taken into account by
            // UpdateSkinTransform, with root T(0, 0, 1).
            p.UpdateSkinTransform(T(0, 0, 1), false);
            // b2's offset (0, 10, 0) turned by b1 becomes (-10, 0, 0). Adding b1's (0, 10, 0),
            // b0's x 6 at 600 ms and the root's z 1 gives (-4, 10, 1).
            Near(new Vector3(-4, 10, 1), p.GetWorldTransforms(2).Translation);  // b0 at x 6, b1 turned
            p.UpdateBoneTransform(Ms(100), true);
            p.SetBoneMatrix("b2", RotZ90 * T(9, 9, 9));
            p.UpdateSkinTransform(Matrix.Identity, true);
            Near(RotZ90 * T(0, 10, 0), p.GetBoneTransforms(2));  // its rotation, its own translation
            // b1 is still turned by the matrix set at 431, so the same sum at 700 ms gives -10 + 7
            // = -3 on X.
            Near(new Vector3(-3, 10, 0), p.GetWorldTransforms(2).Translation);
        }

        [Fact]
        public void ShaderPalettesDualQuaternionsMeshPalettesAndSkinTextures()
        {
            // A single mesh whose MeshBoneName lists b2 then b1. Each of its three vertices is a
            // position followed by four index bytes, 16 bytes each: (0, 0, 0) has 2 1 0 0, (0, 10,
            // 0) has 1 0 0 0, and (0, 20, 0) has 2 2 0 0.
            Model model = Chain("1 0 16 tag Dictionary<string,object> 1 MeshBoneName string[] 2 b2 b1 parts 1 colors 1 1 1 0 0 0 0 0 0 "
                + "elements 2 0 Vector3 Position 0 12 Byte4 BlendIndices 0 vertices 3 0 0 0 2 1 0 0 0 10 0 1 0 0 0 0 20 0 2 2 0 0 indices 3 0 1 2",
                Ramp("take", false));
            Game game = new Game();
            // The manager gives the game its GraphicsDevice, which the player needs to make skin
            // textures.
            new GraphicsDeviceManager(game);
            AnimationPlayer p = new AnimationPlayer(model, game.GraphicsDevice);
            p.StartClip("take");
            p.SetWorldBoneMatrix("b2", T(0, 20, 4));
            p.Update(Ms(300), true, RotZ90);
            Matrix[] skin = p.GetSkinTransforms();
            // Bone 0's inverse bind is identity, so its skin is the local x 3 at 300 ms followed
            // by the root turn.
            Near(T(3, 0, 0) * RotZ90, skin[0]);
            // b2's world override stands in place of the root-turned chain, so its skin is T(0,
            // -20, 0) followed by T(0, 20, 4): T(0, 0, 4), with no turn.
            Near(T(0, 0, 4), skin[2]);

            Vector3 v = new Vector3(1, 2, 3);
            Vector4 v1 = new Vector4(v, 1);
            Vector4[] rows = p.GetSkinTransformVector4();
            Quaternion[] dq = p.GetSkinTransformQuaternion();
            for (int i = 0; i < 3; i++)
            {
                Near(Vector3.Transform(v, skin[i]),
                    new Vector3(Vector4.Dot(v1, rows[i * 3]), Vector4.Dot(v1, rows[i * 3 + 1]), Vector4.Dot(v1, rows[i * 3 + 2])));
                // Two quaternions per bone: a rotation q and a dual part d.
                Quaternion q = dq[i * 2], d = dq[i * 2 + 1];
                Vector3 qv = new Vector3(q.X, q.Y, q.Z), dv = new Vector3(d.X, d.Y, d.Z);
                float length2 = Quaternion.Dot(q, q);
                // The translation is recovered as 2(d.xyz q.w - q.xyz d.w + q.xyz × d.xyz) divided
                // by |q|², so q need not be unit length.
                Near(skin[i].Translation, (dv * q.W - qv * d.W + Vector3.Cross(qv, dv)) * (2 / length2));
                Matrix rotation = skin[i];
                rotation.Translation = Vector3.Zero;
                // The rotation part, with translation cleared, must equal q scaled to unit length.
                Near(rotation, Matrix.CreateFromQuaternion(q * (1 / (float)Math.Sqrt(length2))));
            }

            ModelMesh mesh = model.Meshes[0];
            Matrix[] palette = p.GetMeshSkinTransforms(mesh);
            // The mesh palette is bone 0, then b2, then b1, in that order.
            Assert.Equal(new[] { skin[0], skin[2], skin[1] }, palette);
            // Mesh entry 1 is b2, so its first row sits at 1 × 3 = 3 and equals bone 2's first
            // row, rows[2 × 3].
            Assert.Equal(rows[6], p.GetMeshSkinTransformsVector4(mesh)[3]);
            // Index 3 is mesh entry 1's dual part (1 × 2 + 1), and b2's dual part in the full list
            // is dq[2 × 2 + 1] = dq[5].
            Assert.Equal(dq[5], p.GetMeshSkinTransformsQuaternion(mesh)[3]);
            p.ChengeBoneIndex(model);
            byte[] bytes = new byte[mesh.VertexBuffer.SizeInBytes];
            mesh.VertexBuffer.GetData(bytes);
            // The index bytes sit after the 12-byte position at 12, 28 and 44. Bones are
            // renumbered to their palette places: 2 → 1, 1 → 2, 0 → 0. So 2 1 0 0 becomes 1 2 0 0,
            // 1 0 0 0 becomes 2 0 0 0, and 2 2 0 0 becomes 1 1 0 0.
            Assert.Equal(new byte[] { 1, 2, 0, 0, 2, 0, 0, 0, 1, 1, 0, 0 }, new[] { 12, 28, 44 }.SelectMany(o => bytes.Skip(o).Take(4)));

            // One texel per bone across, in one row.
            Assert.Equal(new Vector2(3, 1), p.GetSkinTextureSize());
            Texture2D[] textures = p.GetSkinTexture();
            Quaternion[] rotations = new Quaternion[3];
            Vector4[] translations = new Vector4[3];
            textures[0].GetData(rotations);
            textures[1].GetData(translations);
            // Texture 0 holds each bone's rotation quaternion and texture 1 its translation. The
            // skin is that rotation followed by that translation.
            Near(skin[0], Matrix.CreateFromQuaternion(rotations[0]) * T(translations[0].X, translations[0].Y, translations[0].Z));
            Assert.Equal(1, translations[2].W);
            Near(skin[2], Matrix.CreateFromQuaternion(rotations[2]) * T(translations[2].X, translations[2].Y, translations[2].Z));
        }

        // Slips: per-bone (Keyframes2) clips tested the flat keyframe list, and an AnimationSet change
        // on them blended toward an all-zero pose (Update), toward the flat pose (UpdateBoneTransform
        // with one per-bone array), or moved bones without an array toward zero.
        [Fact]
        public void PerBoneClip_WindowChangeBlendsTowardTheWindowStartPose()
        {
            Model model = Chain("0", Ramp("take", true));
            foreach (bool boneTransform in new[] { false, true })
            {
                AnimationPlayer p = new AnimationPlayer(model);
                p.StartClip(new AnimationSet { startTime = 0, endTime = 60 });
                // The window 0 to 60 frames is read at 60 frames a second here, 0 to 1000 ms, so
                // 300 ms shows x 3.
                Step(p, boneTransform, 300);
                Assert.Equal(3, X(p));
                p.ChangeClip(new AnimationSet { startTime = 120, endTime = 180 }, 0.5f);  // from 2000 ms
                Step(p, boneTransform, 100);
                // At 400 ms take shows x 4, and the new window's start at 2000 ms shows x 20.
                // Weight 0.5 gives (4 + 20) / 2 = 12.
                Assert.Equal((4 + 20) / 2f, X(p), 3);
                // Ramp gives only bone 0 a per-bone array, so b1 keeps its bind offset rather than
                // moving toward zero.
                Near(T(0, 10, 0), p.GetBoneTransforms(1));
            }
        }
    }
}
