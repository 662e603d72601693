/*
 * Draws a full-screen quad through an effect for post-processing, and computes Gaussian blur
 * weights. The constructor fills a four-vertex buffer once. Every Draw overload first binds that
 * buffer, its declaration and cull mode, then runs either all passes or one chosen pass. The
 * overloads that take render targets switch render target 0 to renderTarget2 afterwards and return
 * renderTarget's texture. The overloads taking a depth buffer also restore that depth buffer after
 * the passes have run.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace RalveRio
{
    public class PostScreenHelper
    {
        VertexDeclaration Declaration;
        VertexBuffer VertexBuffer;
        VertexPositionTexture[] Vertices = new VertexPositionTexture[4];
        GraphicsDevice GraphicsDevice;
        /// <summary>
        /// This is the number of taps per side that ComputeWeight produces. It is public and
        /// mutable, and the weight array length follows it.
        /// </summary>
        public int NUM_WEIGHT = 8;
        public PostScreenHelper(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;

            Declaration = new VertexDeclaration(GraphicsDevice, VertexPositionTexture.VertexElements);
            VertexBuffer = new VertexBuffer(GraphicsDevice, VertexPositionTexture.SizeInBytes * 4, BufferUsage.WriteOnly);

            // The corners are in clip space, so the quad covers the viewport exactly with no
            // world, view or projection matrix.
            Vertices[0].Position = new Vector3(-1, 1, 0);
            Vertices[1].Position = new Vector3(1, 1, 0);
            Vertices[2].Position = new Vector3(-1, -1, 0);
            Vertices[3].Position = new Vector3(1, -1, 0);

            // Screen top-left (-1,1) maps to texture (0,0), so the image's first row appears at
            // the top of the screen.
            Vertices[0].TextureCoordinate = new Vector2(0, 0);
            Vertices[1].TextureCoordinate = new Vector2(1, 0);
            Vertices[2].TextureCoordinate = new Vector2(0, 1);
            Vertices[3].TextureCoordinate = new Vector2(1, 1);

            VertexBuffer.SetData(Vertices);
        }

        void Bind()
        {
            GraphicsDevice.VertexDeclaration = Declaration;
            GraphicsDevice.Vertices[0].SetSource(VertexBuffer, 0,
                VertexPositionTexture.SizeInBytes);
            // In strip order the first triangle runs 0→1→2, which is top-left, top-right,
            // bottom-left: clockwise on screen. Culling counter-clockwise faces therefore keeps
            // both triangles.
            GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

        void Draw()
        {
            // Four strip vertices make two triangles, starting at vertex 0.
            GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        }
        public void Draw(Effect effect)
        {
            Bind();

            // SaveState restores the device states that the passes change when End is called.
            effect.Begin(SaveStateMode.SaveState);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();

                Draw();

                pass.End();
            }

            effect.End();
        }

        public void Draw(Effect effect, int passNo)
        {
            Bind();

            effect.Begin(SaveStateMode.SaveState);

            EffectPass pass = effect.CurrentTechnique.Passes[passNo];

            pass.Begin();

            Draw();

            pass.End();

            effect.End();
        }
        
        /// <summary>
        /// エフェクトのかかったテクスチャを描画する。描画先は、DepthBufferとRenderTarget2D
        /// </summary>
        public Texture2D Draw(Effect effect, RenderTarget2D renderTarget, RenderTarget2D renderTarget2,DepthStencilBuffer depthBuffer)
        {
            Bind();

            effect.Begin(SaveStateMode.SaveState);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();

                Draw();

                pass.End();
            }

            effect.End();

            // Back To Original DepthStencilBuffer
            GraphicsDevice.DepthStencilBuffer = depthBuffer;

            // Switching target 0 resolves the target that was bound before, which is why the
            // switch comes before GetTexture. The returned texture holds the quad only if the
            // caller had bound renderTarget before calling.
            GraphicsDevice.SetRenderTarget(0, renderTarget2);

            return renderTarget.GetTexture();
        }

        /// <summary>
        /// エフェクトのかかったテクスチャを描画する。DepthBufferは指定なし
        /// </summary>
        public Texture2D Draw(Effect effect, RenderTarget2D renderTarget, RenderTarget2D renderTarget2)
        {
            Bind();

            effect.Begin(SaveStateMode.SaveState);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();

                Draw();

                pass.End();
            }

            effect.End();

            GraphicsDevice.SetRenderTarget(0, renderTarget2);

            return renderTarget.GetTexture();
        }

        public Texture2D Draw(Effect effect,int passNo, RenderTarget2D renderTarget, RenderTarget2D renderTarget2, DepthStencilBuffer depthBuffer)
        {
            Bind();

            effect.Begin(SaveStateMode.SaveState);
            EffectPass pass = effect.CurrentTechnique.Passes[passNo];

            pass.Begin();

            Draw();

            pass.End();

            effect.End();

            // Back To Original DepthStencilBuffer
            GraphicsDevice.DepthStencilBuffer = depthBuffer;

            GraphicsDevice.SetRenderTarget(0, renderTarget2);

            return renderTarget.GetTexture();
        }

        /// <summary>
        /// エフェクトのかかったテクスチャを描画する。しかも、テクニック指定して
        /// Effectのかかったテクスチャを描画する用
        /// </summary>
        public Texture2D Draw(Effect effect, int passNo, RenderTarget2D renderTarget, RenderTarget2D renderTarget2)
        {
            Bind();

            effect.Begin(SaveStateMode.SaveState);

            EffectPass pass = effect.CurrentTechnique.Passes[passNo];

            pass.Begin();

            Draw();

            pass.End();

            effect.End();

            GraphicsDevice.SetRenderTarget(0, renderTarget2);

            return renderTarget.GetTexture();
        }

        /// <summary>
        /// GaussianBlur用に使います
        /// ブラーをかけるウェイトを計算
        /// </summary>
        /// <param name="dispertion">分散</param>
        public float[] ComputeWeight(double dispertion)
        {
            float total = 0.0f;

            float[] weight = new float[NUM_WEIGHT];

            for (int i = 0; i < NUM_WEIGHT; i++)
            {
                // For NUM_WEIGHT 8 the sample distance runs 1, 3, 5, …, 15.
                double pos = 1.0 + 2.0 * i;
                weight[i] = (float)Math.Exp(-0.5 * (pos * pos) / dispertion);
                // Each weight is counted twice because the blur applies it on both sides of the
                // centre, so the normalised weights over both sides sum to 1.
                total += 2.0f * weight[i];
            }

            // 規格化
            float invTotal = 1.0f / total;
            // Worked example with dispertion 1: the raw weights are about 0.6065, 0.0111 and
            // 0.0000037, with the rest near 0. The total is about 1.2353, so weight[0] becomes
            // about 0.491 and weight[1] about 0.009. With dispertion 0 every exponent is negative
            // infinity, each weight is 0, the total is 0, and the weights become NaN.
            for (int i = 0; i < NUM_WEIGHT; i++)
            {
                weight[i] *= invTotal;
            }

            return weight;
        }
    }   // ROF:public class PostScreenHelper
}   // ROF:namespace RalveRio
