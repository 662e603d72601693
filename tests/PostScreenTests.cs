/*
 * Checks PostScreenHelper against the test graphics device. Every Draw overload runs passes of a
 * two-pass effect, and the test reads each pass's BeginCount after each call. It also checks the
 * device state the draw leaves: the full-screen quad, the triangle strip, the culling, and which
 * render target and depth buffer are bound. Finally it checks which texture each overload returns
 * and the shape of ComputeWeight's output. BeginCount adds up over the whole test, so each count
 * check depends on every Draw before it.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RalveRio;
using Xunit;

namespace Tests
{
    public class PostScreenTests
    {
        // Each Draw binds the full-screen quad and runs the effect's passes; the render target
        // overloads switch the target and return the texture drawn into; ComputeWeight.
        [Fact]
        public void DrawBindsTheQuadAndSwitchesTheRenderTarget()
        {
            var game = new Game();
            // The manager has to exist before game.GraphicsDevice can return a device.
            new GraphicsDeviceManager(game);
            GraphicsDevice device = game.GraphicsDevice;
            var helper = new PostScreenHelper(device);
            Effect effect = TestAssets.Load<Effect>("2");
            // Both passes are kept so that their counts can be read after each Draw.
            EffectPass[] passes = { effect.CurrentTechnique.Passes[0], effect.CurrentTechnique.Passes[1] };
            var target = new RenderTarget2D(device, 4, 4, 1, SurfaceFormat.Color);
            var target2 = new RenderTarget2D(device, 4, 4, 1, SurfaceFormat.Color);
            var depth = new DepthStencilBuffer();

            helper.Draw(effect);
            // With no pass index, Draw runs every pass once.
            Assert.Equal(new[] { 1, 1 }, passes.Select(p => p.BeginCount));
            helper.Draw(effect, 1);
            // With index 1, only the second pass runs, so the counts go from 1,1 to 1,2.
            Assert.Equal(new[] { 1, 2 }, passes.Select(p => p.BeginCount));
            Assert.Equal(PrimitiveType.TriangleStrip, device.LastPrimitiveType);
            // Start vertex 0 and two primitives, which are the two triangles that a four-vertex
            // strip makes.
            Assert.Equal(new[] { 0, 2 }, device.LastDrawArguments);
            Assert.Equal(CullMode.CullCounterClockwiseFace, device.RenderState.CullMode);
            Assert.Equal(VertexPositionTexture.SizeInBytes, device.Vertices[0].VertexStride);
            Assert.Equal(VertexPositionTexture.VertexElements, device.VertexDeclaration.GetVertexElements());
            var quad = new VertexPositionTexture[4];
            device.Vertices[0].Source.GetData(quad);
            // The corners come top-left, top-right, bottom-left, bottom-right, the zigzag order a
            // strip needs to cover the square.
            Assert.Equal(new[] { -1f, 1, 1, 1, -1, -1, 1, -1 }, quad.SelectMany(v => new[] { v.Position.X, v.Position.Y }));
            // V is flipped against Y, so corner (-1,-1) samples (0,1) and corner (-1,1) samples
            // (0,0).
            Assert.All(quad, v => Assert.Equal(new Vector2((v.Position.X + 1) / 2, (1 - v.Position.Y) / 2), v.TextureCoordinate));

            // The first render target is the source whose texture is returned; the second and the
            // depth buffer are bound.
            Assert.Same(target.GetTexture(), helper.Draw(effect, target, target2, depth));
            Assert.Same(target2, device.RenderTargets[0]);
            Assert.Same(depth, device.DepthStencilBuffer);
            // A null destination puts the back buffer back, so RenderTargets[0] reads null.
            Assert.Same(target2.GetTexture(), helper.Draw(effect, target2, null));
            Assert.Null(device.RenderTargets[0]);
            // The two all-pass draws since the last check add one to each pass: 1,2 becomes 3,4.
            Assert.Equal(new[] { 3, 4 }, passes.Select(p => p.BeginCount));
            Assert.Same(target2.GetTexture(), helper.Draw(effect, 0, target2, target, null));
            Assert.Same(target, device.RenderTargets[0]);
            Assert.Null(device.DepthStencilBuffer);
            Assert.Same(target.GetTexture(), helper.Draw(effect, 1, target, target2));
            Assert.Same(target2, device.RenderTargets[0]);
            // One pass-0 draw and one pass-1 draw since the last check: 3,4 becomes 4,5.
            Assert.Equal(new[] { 4, 5 }, passes.Select(p => p.BeginCount));

            // The blur weights fall off from the centre and, counted on both sides, sum to 1.
            float[] weights = helper.ComputeWeight(4);
            // An argument of 4 gives 8 weights.
            Assert.Equal(8, weights.Length);
            Assert.Equal(1, 2 * weights.Sum(), 5);
            // Pairing each weight with the next proves a strict decrease, so index 0 holds the
            // centre weight.
            Assert.True(weights.Zip(weights.Skip(1), (a, b) => a > b).All(x => x));
        }
    }
}
