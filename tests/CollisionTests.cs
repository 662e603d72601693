/*
 * Builds small models from asset text and checks collision queries on them. It covers bone volumes
 * of a skinned AnimationPlayer against spheres and oriented boxes, box against box, segments and
 * rays against mesh triangles, and the cells of QuadTree and OctTree over a pyramid. Part, Mesh
 * and Model compose the text for triangles, meshes and a one-bone model, and Player builds a
 * skinned cube pair and refreshes its bone volumes after Update. Many cases ask the same query
 * through CollisionHelper's static methods and CollisionModel's instance methods and expect the
 * same answer from both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RalveRio;
using Xunit;

namespace Tests
{
    /// <summary>Bone collision, model collision and terrain cells.</summary>
    public class CollisionTests
    {
        /// <summary>
        /// A part with diffuse 1 0 0 reads back as Red and one with 0 1 0 as Green, which tells
        /// which part a hit came from.
        /// </summary>
        static readonly Color Red = new Color(new Vector3(1, 0, 0)), Green = new Color(new Vector3(0, 1, 0));
        /// <summary>
        /// Large enough to reach every mesh in these tests, so the segment alone decides which
        /// triangle is hit.
        /// </summary>
        static readonly BoundingSphere Big = new BoundingSphere(Vector3.Zero, 100);
        // Triangles facing up (+Y), as x y z of each corner.
        static readonly int[] Ground = { -1, 0, -1, 3, 0, -1, -1, 0, 3 };
        /// <summary>
        /// Four faces from the ±10 base square up to the apex (0, 4, 0). The south face rises 0.4
        /// per unit of z, so at z -5 it is 2 high.
        /// </summary>
        static readonly int[] Pyramid = { -10, 0, -10, 10, 0, -10, 0, 4, 0, 10, 0, -10, 10, 0, 10, 0, 4, 0,
                                          10, 0, 10, -10, 0, 10, 0, 4, 0, -10, 0, 10, -10, 0, -10, 0, 4, 0 };

        static string Part(string diffuse, params int[] xyz)
        {
            // Each three numbers make one corner.
            int n = xyz.Length / 3;
            // Indices run 0 to n - 1, so each three consecutive corners form one triangle. The
            // only vertex element is a Vector3 position at offset 0.
            return "colors " + diffuse + " 0 0 0 0 0 0 elements 1 0 Vector3 Position 0 vertices " + n + " "
                + string.Join(" ", xyz) + " indices " + n + " " + string.Join(" ", Enumerable.Range(0, n)) + "\n";
        }

        static string Mesh(params string[] parts)
        {
            // The first number is the mesh's bone; MeshUnderAMovedBoneIsHit puts 1 there to hang a
            // mesh under a moved bone.
            return "0 16 tag null parts " + parts.Length + "\n" + string.Concat(parts);
        }

        static CollisionModel Model(params string[] meshes)
        {
            // One bone at identity and no skinning tag, so every mesh sits where its vertices say.
            return new CollisionModel(TestAssets.Load<Model>("bones 1 -1 " + TestAssets.M(Matrix.Identity) + " meshes "
                + meshes.Length + "\n" + string.Concat(meshes) + "tag null"));
        }

        static CollisionModel TwoMeshes()
        {
            // Mesh 0 is the red Ground at y 0. Mesh 1 is a small green triangle at y 1 over x and
            // z 5 to 6, clear of Ground.
            return Model(Mesh(Part("1 0 0", Ground)), Mesh(Part("0 1 0", 5, 1, 5, 6, 1, 5, 5, 1, 6)));
        }

        static List<Vector3> Corners(Vector3 c, Vector3 h)
        {
            List<Vector3> p = new List<Vector3>();
            for (int i = 0; i < 8; i++)
                p.Add(c + new Vector3(((i & 1) * 2 - 1) * h.X, ((i >> 1 & 1) * 2 - 1) * h.Y, ((i >> 2 & 1) * 2 - 1) * h.Z));
            return p;
        }

        static OrientedBoundingBox Cube(float x, float half)
        {
            // An oriented box fitted by Jacobi.CreateOBB to the eight corners of a cube with
            // half-size half centred at (x, 0, 0).
            return Jacobi.CreateOBB(Corners(new Vector3(x, 0, 0), new Vector3(half, half, half)));
        }

        // Bone 0 is an unweighted root; bones 1 and 2 each own the corners of a 2-unit cube, at x = -3 and x = 3.
        static AnimationPlayer Player(Matrix root)
        {
            StringBuilder v = new StringBuilder();
            for (int i = 0; i < 16; i++)
                v.AppendFormat("{0} {1} {2} 1 0 0 0 {3} 0 0 0\n", (i < 8 ? -3 : 3) + (i & 1) * 2 - 1, (i >> 1 & 1) * 2 - 1, (i >> 2 & 1) * 2 - 1, i < 8 ? 1 : 2);
            Matrix[] bind = { Matrix.Identity, Matrix.CreateTranslation(new Vector3(-3, 0, 0)), Matrix.CreateTranslation(new Vector3(3, 0, 0)) };
            Model model = TestAssets.Load<Model>("bones 1 -1 " + TestAssets.M(Matrix.Identity) + " meshes 1 0 16 tag null parts 1 "
                + "colors 1 1 1 0 0 0 0 0 0 elements 3 0 Vector3 Position 0 12 Vector4 BlendWeight 0 28 Byte4 BlendIndices 0 "
                + "vertices 16 " + v + "indices 3 0 1 2 tag " + TestAssets.Skinning(new[] { -1, 0, 0 }, bind, new[] { bind[0], bind[2], bind[1] }));
            AnimationPlayer player = new AnimationPlayer(model);
            player.SetUpMesh(model, 0.5f);
            // Update runs first so UpdateBoneCollision builds each volume from the current bone
            // transforms.
            player.Update(TimeSpan.Zero, true, root);
            player.UpdateBoneCollision();
            return player;
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            // Points count as equal within a distance of 1e-4.
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"expected {expected.X} {expected.Y} {expected.Z}, got {actual.X} {actual.Y} {actual.Z}");
        }

        static void Box(Vector3 min, Vector3 max, BoundingBox box)
        {
            Near(min, box.Min);
            Near(max, box.Max);
        }

        [Fact]
        public void BoneVolumesHitWhereTheyMeet()
        {
            AnimationPlayer player = Player(Matrix.Identity);
            // No vertex is weighted to bone 0, so it has no box.
            Assert.Null(player.GetBoneInfo(0).obb);
            // b2 owns the eight corners of its cube.
            Assert.Equal(8, player.GetBoneInfo("b2").vertexList.Count);

            // Centred on bone 1's cube, and 6 units from bone 2's.
            BoundingSphere left = new BoundingSphere(new Vector3(-3, 0, 0), 0.5f);
            OrientedBoundingBox right = Cube(3, 0.5f);
            Assert.True(player.CheckCollision(1, left));
            Assert.False(player.CheckCollision(2, left));
            Assert.True(player.CheckCollision("b1", left));
            Assert.False(player.CheckCollision("b2", left));
            // Without a bone, the query tests every bone. (0, 5, 0) is above both cubes, which
            // span y -1 to 1.
            Assert.True(player.CheckCollision(left));
            Assert.False(player.CheckCollision(new BoundingSphere(new Vector3(0, 5, 0), 0.5f)));
            Assert.True(player.CheckCollision(2, right));
            Assert.False(player.CheckCollision(1, right));
            Assert.True(player.CheckCollision("b2", right));
            Assert.False(player.CheckCollision("b1", right));
            Assert.True(player.CheckCollision(right));
            // The cube at the origin spans x -0.5 to 0.5, while the bone cubes start at |x| 2.
            Assert.False(player.CheckCollision(Cube(0, 0.5f)));

            // the model moves 100 along X
            player.Update(TimeSpan.Zero, true, Matrix.CreateTranslation(new Vector3(100, 0, 0)));
            player.UpdateBoneCollision(1);
            // Volumes are refreshed per bone, by index and by name. Bones 1 and 2 now sit at x 97
            // and 103.
            player.UpdateBoneCollision("b2");
            Assert.False(player.CheckCollision(left));
            Assert.False(player.CheckCollision(right));
            Assert.True(player.CheckCollision(1, new BoundingSphere(new Vector3(97, 0, 0), 0.5f)));
            // Rotation also carries translation, so this moves right to x 103 with b2.
            right.Rotation = Matrix.CreateTranslation(new Vector3(100, 0, 0));
            Assert.True(player.CheckCollision("b2", right));
            Assert.False(player.CheckCollision(1, right));
        }

        [Fact]
        public void RotatedBoxesIntersectOnlyWhereTheyTouch()
        {
            // Both turned 45° about Y; along their own X axis they touch at 4 apart. a is fitted to
            // turned points, b is turned by its Rotation; their axis-aligned boxes overlap either way.
            Matrix turn = Matrix.CreateRotationY(MathHelper.Pi / 4);
            OrientedBoundingBox a = Jacobi.CreateOBB(Corners(Vector3.Zero, new Vector3(2, 1, 0.5f)).Select(p => Vector3.Transform(p, turn)).ToList());
            OrientedBoundingBox b = Jacobi.CreateOBB(Corners(Vector3.Zero, new Vector3(2, 1, 0.5f)));
            // b's box is turned, then placed 3.9 along the turned X axis. Half-lengths of 2 each
            // make them overlap by 0.1.
            b.Rotation = turn * Matrix.CreateTranslation(Vector3.Transform(new Vector3(3.9f, 0, 0), turn));
            Assert.True(a.Intersects(b));
            Assert.True(b.Intersects(a));
            // 4.1 apart leaves a 0.1 gap, and the separation must hold from either side.
            b.Rotation = turn * Matrix.CreateTranslation(Vector3.Transform(new Vector3(4.1f, 0, 0), turn));
            Assert.False(a.Intersects(b));
            Assert.False(b.Intersects(a));
        }

        [Fact]
        public void SegmentAgainstTwoMeshModel()
        {
            CollisionModel cm = TwoMeshes();
            Vector3 pos, normal;
            MaterialColors mat;
            float dist;
            // The vertical line through x and z 5.25 crosses mesh 1's triangle but misses Ground,
            // which ends at 3.
            Vector3 top = new Vector3(5.25f, 10, 5.25f), bottom = new Vector3(5.25f, -10, 5.25f);
            Assert.True(CollisionHelper.CheckCollision(new BoundingSphere(new Vector3(5.25f, 1, 5.25f), 1), cm, top, bottom, out pos, out normal, out mat));
            Near(new Vector3(5.25f, 1, 5.25f), pos);
            Near(Vector3.Up, normal);
            Assert.Equal(Green, mat.Diffuse);
            // The instance form is handed the model again, and hits Ground at y 0 from the (-0.5,
            // -0.5) line.
            Assert.True(cm.CheckCollision(new BoundingSphere(new Vector3(-0.5f, 0, -0.5f), 1), cm, new Vector3(-0.5f, 10, -0.5f), new Vector3(-0.5f, -10, -0.5f), out pos, out normal));
            Near(new Vector3(-0.5f, 0, -0.5f), pos);
            // (20, 20) lies outside both triangles.
            Assert.False(cm.CheckCollision(Big, cm, new Vector3(20, 10, 20), new Vector3(20, -10, 20), out pos, out normal, out mat));

            // One triangle per part, one from each mesh.
            Assert.Equal(2, cm.GetModelTriangle().Length);
            Assert.True(CollisionHelper.CheckCollision(cm.GetModelTriangle(), top, -Vector3.Up, out pos, out normal, out dist));
            // The ray starts at y 10 and points down, reaching the green triangle at y 1 after 10
            // - 1 = 9.
            Assert.Equal(9, dist, 4);
            Near(new Vector3(5.25f, 1, 5.25f), pos);
        }

        [Fact]
        public void TerrainCells()
        {
            CollisionModel cm = Model(Mesh(Part("1 0 0", Pyramid)));
            QuadTree quad = new QuadTree(cm, 2);
            OctTree oct = new OctTree(cm, 2);
            Vector3 top = new Vector3(2, 10, -5), bottom = new Vector3(2, -10, -5), pos = Vector3.Zero, normal;
            MaterialColors mat;
            int cell;
            // (2, -5) is on the south face, 2 high; quad cell 1 is x 0..10, z -10..0
            Assert.True(CollisionHelper.CheckCollision(quad, top, bottom, ref pos, out normal, out mat, out cell));
            Near(new Vector3(2, 2, -5), pos);
            // The south face climbs 4 over 10 toward +z, so its upward normal points along (0, 5,
            // -2), normalized.
            Near(Vector3.Normalize(new Vector3(0, 5, -2)), normal);
            Assert.Equal(Red, mat.Diffuse);
            Assert.Equal(1, cell);
            Assert.Equal(1, cm.CheckCellIndex(quad, pos));
            // A box inside cell 1 gives the whole cell's box, whose height 0 to 4 is the
            // pyramid's.
            Box(new Vector3(0, 0, -10), new Vector3(10, 4, 0), CollisionHelper.GetCellsBox(quad, new BoundingBox(new Vector3(1, 0, -6), new Vector3(3, 1, -4))));
            // a box reaching past the tree's corner counts in the corner cell
            BoundingBox past = new BoundingBox(new Vector3(8, 0, -12), new Vector3(12, 1, -8));
            Box(new Vector3(0, 0, -10), new Vector3(10, 4, 0), CollisionHelper.GetCellsBox(quad, past));
            Box(new Vector3(0, 0, -10), new Vector3(10, 4, 0), cm.GetCellsBox(quad, past));
            // The box's corners all map to cell 1, the one beyond the tree's edge included.
            Assert.Equal(new[] { 1, 1, 1, 1 }, CollisionHelper.CheckCellIndex(quad, past));
            Assert.Equal(new[] { 1, 1, 1, 1 }, cm.CheckCellIndex(quad, past));

            // oct cell 3 is the upper half (y 2..4) of that column, cell 4 is -X, lower, +Z
            pos = Vector3.Zero;
            // The point (2, 3, -5) picks the cell, and the hit is still the south face at height
            // 2.
            Assert.True(cm.CheckCollision(oct, new Vector3(2, 3, -5), top, bottom, ref pos, out normal, out mat, out cell));
            Near(new Vector3(2, 2, -5), pos);
            Assert.Equal(3, cell);
            Assert.Equal(3, CollisionHelper.CheckCellIndex(oct, new Vector3(2, 3, -5)));
            // A box between y 2.5 and 3.5 lies in cell 3, the upper half.
            Box(new Vector3(0, 2, -10), new Vector3(10, 4, 0), cm.GetCellsBox(oct, new BoundingBox(new Vector3(1, 2.5f, -6), new Vector3(3, 3.5f, -4))));
            // x -3 to -1, y 0.5 to 1.5 and z 4 to 6 lie in cell 4: -X, lower and +Z.
            Box(new Vector3(-10, 0, 0), new Vector3(0, 2, 10), CollisionHelper.GetCellsBox(oct, new BoundingBox(new Vector3(-3, 0.5f, 4), new Vector3(-1, 1.5f, 6))));
        }

        // The all-bones sphere test skips bones without a volume
        [Fact]
        public void SphereOverAllBonesSkipsBonesWithoutVolume()
        {
            // With the root at x 100 the bone cubes sit at x 97 and 103, so nothing is near the
            // origin except bone 0, which has no volume.
            Assert.False(Player(Matrix.CreateTranslation(new Vector3(100, 0, 0))).CheckCollision(new BoundingSphere(Vector3.Zero, 1)));
        }

        // A hit in mesh 0 survives mesh 1, whose box the sphere also meets
        [Fact]
        public void LaterMeshKeepsTheHit()
        {
            CollisionModel cm = TwoMeshes();
            // The line through (-0.5, -0.5) meets Ground in mesh 0 at y 0 and misses mesh 1's
            // triangle, though Big reaches mesh 1.
            Vector3 a = new Vector3(-0.5f, 10, -0.5f), b = new Vector3(-0.5f, -10, -0.5f), hit = new Vector3(-0.5f, 0, -0.5f), pos, normal;
            MaterialColors mat;
            // Each of the four entry points must return the red Ground hit.
            Assert.True(CollisionHelper.CheckCollision(Big, cm, a, b, out pos, out normal));
            Near(hit, pos);
            Assert.True(CollisionHelper.CheckCollision(Big, cm, a, b, out pos, out normal, out mat));
            Near(hit, pos);
            Assert.Equal(Red, mat.Diffuse);
            Assert.True(cm.CheckCollision(Big, cm, a, b, out pos, out normal));
            Near(hit, pos);
            Assert.True(cm.CheckCollision(Big, cm, a, b, out pos, out normal, out mat));
            Near(hit, pos);
            Assert.Equal(Red, mat.Diffuse);
        }

        // The nearest hit inside the segment is found
        [Fact]
        public void NearestHitInsideTheSegment()
        {
            // a triangle hit beyond the segment's end, then one inside it, farther from the start than the origin is
            CollisionModel deep = Model(Mesh(Part("1 0 0", -1, -10, -1, 3, -10, -1, -1, -10, 3, -1, -3, -1, 3, -3, -1, -1, -3, 3)));
            Vector3 a = new Vector3(-0.5f, 1, -0.5f), b = new Vector3(-0.5f, -5, -0.5f), pos, normal;
            // The lower triangle at y -10 is beyond b at y -5, so only the one at y -3 counts.
            Assert.True(CollisionHelper.CheckCollision(Big, deep, a, b, out pos, out normal));
            Near(new Vector3(-0.5f, -3, -0.5f), pos);
            Assert.True(deep.CheckCollision(Big, deep, a, b, out pos, out normal));
            Near(new Vector3(-0.5f, -3, -0.5f), pos);

            // two triangles sharing an edge through the origin, then a nearer roof
            CollisionModel roof = Model(Mesh(Part("1 0 0", -1, 0, -1, 1, 0, -1, -1, 0, 1, 1, 0, -1, 1, 0, 1, -1, 0, 1, -2, 1, -2, 4, 1, -2, -2, 1, 4)));
            a = new Vector3(0, 10, 0);
            b = new Vector3(0, -10, 0);
            // The two floor triangles share the diagonal from (1, 0, -1) to (-1, 0, 1), which
            // passes through (0, 0). The roof at y 1 covers that point and is reached 9 units from
            // a, before the floor at 10.
            Assert.True(CollisionHelper.CheckCollision(Big, roof, a, b, out pos, out normal));
            Near(Vector3.Up, pos);
            MaterialColors mat;
            int cell;
            pos = Vector3.Zero;
            // The quad tree path must find the same nearer roof hit.
            Assert.True(CollisionHelper.CheckCollision(new QuadTree(roof, 2), a, b, ref pos, out normal, out mat, out cell));
            Near(Vector3.Up, pos);
        }

        // The model's sphere covers the middle mesh too
        [Fact]
        public void ModelSphereCoversEveryMesh()
        {
            CollisionModel cm = Model(Mesh(Part("1 0 0", 0, 0, 0, 1, 0, 0, 0, 0, 1)), Mesh(Part("1 0 0", 10, 0, 0, 11, 0, 0, 10, 0, 1)),
                                      Mesh(Part("1 0 0", -10, 0, 0, -9, 0, 0, -10, 0, 1)));
            Vector3 pos, normal;
            // The sphere touches only the second mesh listed, whose triangle spans x 10 to 11.
            Assert.True(CollisionHelper.CheckCollision(new BoundingSphere(new Vector3(10.25f, 0, 0.25f), 0.5f), cm,
                new Vector3(10.25f, 5, 0.25f), new Vector3(10.25f, -5, 0.25f), out pos, out normal));
        }

        // The model's sphere is placed by the bone transforms, as its triangles are, and holds the
        // mesh alone, not (1, 1, 1)
        [Fact]
        public void MeshUnderAMovedBoneIsHit()
        {
            // Bone 1 sits at (300, 0, 300), and the one mesh, hung under bone 1, is a 20 by 20
            // square at y 5.
            CollisionModel cm = new CollisionModel(TestAssets.Load<Model>("bones 2 -1 " + TestAssets.M(Matrix.Identity)
                + " 0 " + TestAssets.M(Matrix.CreateTranslation(new Vector3(300, 0, 300))) + " meshes 1\n1 16 tag null parts 1\n"
                + Part("1 0 0", -10, 5, -10, 10, 5, -10, -10, 5, 10, 10, 5, -10, 10, 5, 10, -10, 5, 10) + "tag null"));
            var sphere = new BoundingSphere(new Vector3(300, 0, 300), 10);
            Vector3 top = new Vector3(300, 10, 300), bottom = new Vector3(300, -10, 300), pos, normal;
            MaterialColors mat;
            Assert.True(CollisionHelper.CheckCollision(sphere, cm, top, bottom, out pos, out normal, out mat));
            // The square is placed by bone 1, so the line at (300, 300) meets it at (300, 5, 300).
            Near(new Vector3(300, 5, 300), pos);
            Near(Vector3.Up, normal);
            Assert.True(cm.CheckCollision(sphere, cm, top, bottom, out pos, out normal));
            Near(new Vector3(300, 5, 300), pos);
            // Half the square's diagonal is √(10² + 10²) ≈ 14.1, so a sphere around the mesh alone
            // stays under 15.
            Assert.True(cm.bs.Radius < 15);
        }

        // A cell index of Count is no cell, and a point above the top lies in the top layer, not cell 0
        [Fact]
        public void OctCellIndexStaysInTheTree()
        {
            CollisionModel cm = Model(Mesh(Part("1 0 0", Pyramid)));
            OctTree oct = new OctTree(cm, 2);
            Vector3 pos = Vector3.Zero, normal;
            MaterialColors mat;
            int cell;
            // just inside the +X face the cell count rounds up to 2 (in float): Morton number 8, the
            // cell count; CollisionModel answers as CollisionHelper does
            Vector3 edge = new Vector3(9.999999f, 1, -5), a = new Vector3(9.999999f, 10, -5), b = new Vector3(9.999999f, -10, -5);
            Assert.Equal(CollisionHelper.CheckCollision(oct, edge, a, b, ref pos, out normal, out mat, out cell), cm.CheckCollision(oct, edge, a, b, ref pos, out normal, out mat, out cell));
            Assert.Equal(0, cm.CheckCellIndex(oct, new Vector3(10, 1, -5)));
            // y 10 is above the pyramid's top at 4, and the point lands in cell 3, as (2, 3, -5)
            // did.
            Assert.Equal(3, cm.CheckCellIndex(oct, new Vector3(2, 10, -5)));
            Assert.Equal(3, CollisionHelper.CheckCellIndex(oct, new Vector3(2, 10, -5)));
        }

        // Each part reads from its StreamOffset, and the mesh's OBB is built from its parts' vertices only
        [Fact]
        public void EachPartReadsItsOwnVertices()
        {
            CollisionModel cm = Model(Mesh(Part("1 0 0", 5, 0, 5, 6, 0, 5, 5, 0, 6), Part("0 1 0", 8, 1, 8, 9, 1, 8, 8, 1, 9)));
            Vector3 pos, normal;
            MaterialColors mat;
            Assert.True(CollisionHelper.CheckCollision(Big, cm, new Vector3(8.25f, 10, 8.25f), new Vector3(8.25f, -10, 8.25f), out pos, out normal, out mat));
            // Only the second part's vertices lie at y 1 around (8, 8), so a green hit there shows
            // it was read from its own offset.
            Near(new Vector3(8.25f, 1, 8.25f), pos);
            Assert.Equal(Green, mat.Diffuse);
            // Both parts lie between x and z 5 and 9, so the mesh's box stays clear of a half-size
            // 1 cube at the origin.
            Assert.False(cm.obb[0].Intersects(Cube(0, 1)));
        }

        // CheckPointCol is the XZ rectangle from topl, to topr in X and to bottoml in Z
        [Fact]
        public void CheckPointColTestsTheRectangle()
        {
            OctNode node = new OctNode();
            Assert.True(node.CheckPointCol(new Vector3(5, 0, 5), Vector3.Zero, new Vector3(10, 0, 0), new Vector3(0, 0, 10)));
            // z 15 is beyond bottoml's z 10, though x 5 is inside the span from topl to topr.
            Assert.False(node.CheckPointCol(new Vector3(5, 0, 15), Vector3.Zero, new Vector3(10, 0, 0), new Vector3(0, 0, 10)));
        }
    }
}
