/*
 * Checks the shadow-map helpers by geometry: LiSPSM's gathering of points and the matrix it builds
 * from them, and PSSM's per-split light matrices, camera projections and viewports. Points go
 * through a matrix and a divide by w in Clip, then are compared with the clip volume, which is
 * -1..1 in x and y and 0..1 in z. LiSPSM keeps its points in vecList: CalcPointsOfViewBolume and
 * CheckIntersect add to it, and CalcLispMatrix leaves it empty. That is why the view volume is
 * gathered again before each matrix is built.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RalveRio;
using Xunit;

namespace Tests
{
    public class ShadowTests
    {
        static readonly Vector3 Eye = new Vector3(0, 10, 20);
        const float Fov = (float)Math.PI / 4;

        // Divided by w: a point in clip space.
        static Vector3 Clip(Vector3 p, Matrix m)
        {
            // A perspective matrix leaves w other than 1; for example (2,4,1,2) becomes (1,2,0.5).
            Vector4 h = Vector4.Transform(p, m);
            return new Vector3(h.X / h.W, h.Y / h.W, h.Z / h.W);
        }

        /// <summary>
        /// Asserts to three places that the points reach exactly the edges of the clip volume on
        /// every axis.
        /// </summary>
        static void Fills(Vector3[] clip)
        {
            Assert.Equal(-1, clip.Min(c => c.X), 3);
            Assert.Equal(1, clip.Max(c => c.X), 3);
            Assert.Equal(-1, clip.Min(c => c.Y), 3);
            Assert.Equal(1, clip.Max(c => c.Y), 3);
            Assert.Equal(0, clip.Min(c => c.Z), 3);
            Assert.Equal(1, clip.Max(c => c.Z), 3);
        }

        // The fit comes after the warp, and the fit's Z row maps to 0..1 alone.
        [Fact]
        public void LispMatrixPutsTheGatheredViewVolumeInTheClipVolume()
        {
            var lisp = new LiSPSM();
            // The arguments are aspect 4:3, near 1 and far 100, and the same values are reused for
            // the check below.
            lisp.CalcPointsOfViewBolume(Eye, Vector3.Zero, Vector3.Up, Fov, 4f / 3, 1, 100);
            Vector3[] corners = lisp.vecList.ToArray();

            // The left-handed view of the same camera, then CreatProLH, gives the clip volume's corners.
            Matrix lh = Matrix.CreateLookAt(Eye, Vector3.Zero, Vector3.Up) * new Matrix(-1, 0, 0, 0, 0, 1, 0, 0, 0, 0, -1, 0, 0, 0, 0, 1);
            Fills(corners.Select(c => Clip(c, lh * lisp.CreatProLH(Fov, 4f / 3, 1, 100))).ToArray());

            Vector3 viewDir = Vector3.Normalize(-Eye);
            // The first pass runs with offset 1 and useNewVector false, and the second with the
            // values set at the end of the loop.
            foreach (bool fixedView in new[] { true, false })
            {
                // This refills vecList, which the previous CalcLispMatrix emptied.
                lisp.CalcPointsOfViewBolume(Eye, Vector3.Zero, Vector3.Up, Fov, 4f / 3, 1, 100);
                lisp.SetLiSPSMParam(Eye, viewDir, Vector3.Normalize(new Vector3(0.3f, -1, 0.2f)));
                if (fixedView) { lisp.offset = 1; lisp.useNewVector = false; }
                Matrix m = lisp.CalcLispMatrix();
                Fills(corners.Select(c => Clip(c, m)).ToArray());
                Assert.Empty(lisp.vecList);
                // These are the settings the second iteration runs with.
                lisp.offset = 1.7f; lisp.useNewVector = true;
            }
        }

        /// <summary>
        /// One part of three position-only vertices; the caller appends the coordinates.
        /// </summary>
        const string Mesh = "0 16 tag null parts 1 colors 1 1 1 0 0 0 0 0 0 elements 1 0 Vector3 Position 0 vertices 3 ";

        // Only what lies in the frustum is gathered, as the corners of its bounds.
        [Fact]
        public void CheckIntersectGathersWhatTheFrustumSees()
        {
            // One triangle lies at z = -10 and the other at z = 50.
            Model model = TestAssets.Load<Model>("bones 1 -1 " + TestAssets.M(Matrix.Identity) + " meshes 2 "
                + Mesh + "-1 0 -10 1 0 -10 0 2 -10 indices 3 0 1 2 "
                + Mesh + "-1 0 50 1 0 50 0 2 50 indices 3 0 1 2 tag null");
            // The camera sits at the origin looking down -z with near 1 and far 100, so z = -10 is
            // inside the frustum and z = 50 is behind the camera.
            var frustum = new BoundingFrustum(Matrix.CreateLookAt(Vector3.Zero, new Vector3(0, 0, -1), Vector3.Up)
                * Matrix.CreatePerspectiveFieldOfView(Fov, 1, 1, 100));
            var lisp = new LiSPSM();

            lisp.CheckIntersect(frustum, model);
            // For a Model, only the mesh in view is gathered, as the eight corners of the box
            // around its bounding sphere.
            Assert.Equal(BoundingBox.CreateFromSphere(model.Meshes[0].BoundingSphere).GetCorners(), lisp.vecList);

            lisp.vecList.Clear();
            lisp.CheckIntersect(frustum, new CollisionModel(model));
            // A CollisionModel gives the tighter box of the triangle itself, which is flat at z =
            // -10.
            Assert.Equal(new BoundingBox(new Vector3(-1, 0, -10), new Vector3(1, 2, -10)).GetCorners(), lisp.vecList);

            lisp.CheckIntersect(frustum, new BoundingBox(-Vector3.One, Vector3.One));
            lisp.CheckIntersect(frustum, new BoundingSphere(new Vector3(0, 0, -200), 10));
            // The box around the origin reaches the near plane and adds eight corners; the sphere
            // lies beyond far 100 and adds none, so 8 + 8 = 16.
            Assert.Equal(16, lisp.vecList.Count);
        }

        static readonly BoundingBox Bounds = new BoundingBox(new Vector3(-50, 0, -50), new Vector3(50, 10, 50));

        /// <summary>
        /// Builds a PSSM with one scene box, a light at (100,200,100) with a 90° field, and a
        /// camera at (0,10,60) with near 1 and far 1000, then reads the results out.
        /// </summary>
        static void Pssm(int splitCount, out Matrix[] light, out float[] lightFar, out Matrix[] view, out Matrix[] proj, out Viewport[] viewports)
        {
            var game = new Game();
            new GraphicsDeviceManager(game);
            var pssm = new PSSM(game.GraphicsDevice) { splitCount = splitCount };
            pssm.AddBoundingBox(Bounds);
            pssm.SetLightParam(new Vector3(100, 200, 100), Vector3.Zero, Vector3.Up, 2 * Fov, 1, 500);
            pssm.SetCameraParam(new Vector3(0, 10, 60), Vector3.Zero, Vector3.Up, 4f / 3, Fov, 1, 1000);
            pssm.ReturnPSSMLightMatrix(out light, out lightFar, 1);
            pssm.ReturnPSSMCameraMatrix(out view, out proj, out viewports);
            Assert.Equal(1, game.GraphicsDevice.Viewport.MaxDepth);
        }

        // The splits run from near to just past the bounds; one light matrix and one viewport each.
        [Fact]
        public void PssmGivesOneLightMatrixAndViewportPerSplit()
        {
            Matrix[] light, view, proj;
            float[] lightFar;
            Viewport[] viewports;
            Pssm(3, out light, out lightFar, out view, out proj, out viewports);
            Assert.Equal(3, light.Length);
            Assert.Equal(3, lightFar.Length);
            Assert.Equal(3, view.Length);

            // View space looks down -z, so the distance to the farthest corner of the box is its
            // -Z; one unit is added.
            float far = -Bounds.GetCorners().Min(c => Vector3.Transform(c, view[0]).Z) + 1;
            float near = 1;
            for (int i = 0; i < 3; i++)
            {
                // In XNA's perspective matrix, M33 = f/(n-f) and M43 = nf/(n-f), so M43/M33 = n
                // and M43/(M33+1) = f. For n = 1 and f = 10, both entries are -10/9, giving 1 and
                // 10.
                float splitNear = proj[i].M43 / proj[i].M33, splitFar = proj[i].M43 / (proj[i].M33 + 1);
                Assert.Equal(near, splitNear, 2);
                Assert.InRange(splitFar, splitNear + 1, far + 0.01f);
                // The next split has to start where this one ends.
                near = splitFar;
                Assert.Equal(i / 3f, viewports[i].MinDepth, 5);
                // The viewports split depth evenly; for example, split 1 gets 1/3..2/3.
                Assert.Equal((i + 1) / 3f, viewports[i].MaxDepth, 5);

                // The split's frustum fills the light matrix's x and y range.
                Matrix back = Matrix.Invert(view[i] * proj[i]);
                // The inverse of view times projection carries the clip-box corners back to world
                // space, giving the corners of this split's frustum.
                Vector3[] slice = new BoundingBox(new Vector3(-1, -1, 0), Vector3.One).GetCorners().Select(c => Clip(c, back)).ToArray();
                Vector3[] clip = slice.Select(c => Clip(c, light[i])).ToArray();
                Assert.Equal(-1, clip.Min(c => c.X), 3);
                Assert.Equal(1, clip.Max(c => c.Y), 3);
            }
            // The last split ends at the far distance worked out above.
            Assert.Equal(far, near, 2);
        }

        // A split count of 0 is raised to 1 before the split distances are made.
        [Fact]
        public void PssmTakesASplitCountOfZeroAsOne()
        {
            Matrix[] light, view, proj, light1, view1, proj1;
            float[] lightFar, lightFar1;
            Viewport[] viewports, viewports1;
            Pssm(0, out light, out lightFar, out view, out proj, out viewports);
            Pssm(1, out light1, out lightFar1, out view1, out proj1, out viewports1);
            Assert.Single(light);
            Assert.Single(viewports);
            Assert.Equal(light1, light);
            Assert.Equal(lightFar1, lightFar);
            Assert.Equal(view1, view);
            Assert.Equal(proj1, proj);
            Assert.Equal(0, viewports[0].MinDepth);
            // The single split still starts at the camera's near distance of 1.
            Assert.Equal(1, proj[0].M43 / proj[0].M33, 2);
        }
    }
}
