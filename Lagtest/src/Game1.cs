using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using RalveRio;

namespace Lagtest
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Model playermodel;
        Model matomodel;
        Song boundsong;
        SpriteFont font;
        AnimationPlayer animationplayer;
        AnimationPlayer animationmato;
        Effect skineffect;

        string animationname = "Idle";
        string matoanimationname = "stand";

        Matrix view;
        Matrix projection;
        Matrix modelposition;
        Vector3 modelpos;

        Vector3 camerapos = new Vector3(0f, 2000f, 5000f);
        Vector3 cameratarget = new Vector3(0f, 40f, 0f);
        Vector3 lightdirection = new Vector3(-0.5f, -0.8f, 0.9f);

        Matrix matomodelposition;
        Vector3 matomodelpos;
        
        float runningx;
        float runningz;
        float angle;
        float aspectrasio;
        float runspeed = 15f;
        int attacktime;
        int matomovetime;

        bool attackingstart;
        bool matomovestart;
        bool spaceup;
        bool ending;

        System.Random matoposrandom;

        int alltime;
        string timestring;
        int endingtime;
        int point;
        string pointstring;


        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            // Aspect ratio is fixed to 1024x768 and not taken from the actual back buffer.
            aspectrasio = 1024f / 768f;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            alltime = 0;

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            playermodel = Content.Load<Model>("kunri1");
            matomodel = Content.Load<Model>("mato");
            skineffect = Content.Load<Effect>("skinEffect");
            boundsong = Content.Load<Song>("bound");
            font = Content.Load<SpriteFont>("font\\font1");

            animationplayer = new AnimationPlayer(playermodel);
            animationplayer.StartClip(0);
            animationmato = new AnimationPlayer(matomodel);
            animationmato.StartClip("stand");

            view = Matrix.CreateLookAt(camerapos, cameratarget, Vector3.Up);
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45f), aspectrasio, 1f, 10000f);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Time is counted in updates, not seconds: 1200 updates is the round, then 180 more
            // show the score before Exit. At a fixed 60 updates per second that is 20 s and 3 s.
            alltime++;
            // Once alltime passes 1200 this string goes negative, which is why Draw hides it after
            // that point.
            timestring = (1200 - alltime).ToString();
            if (alltime > 1200)
            {
                ending = true;
                endingtime++;
                if (endingtime > 180)
                {
                    Exit();
                }
            }

            KeyboardState keyboardstate = Keyboard.GetState();
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed) Exit();
            
            // spaceup must be seen true first, so holding space does not chain attacks; it is
            // cleared when an attack ends and only set again once space is released.
            if (keyboardstate.IsKeyDown(Keys.Space) && spaceup)
            {
                attackingstart = true;
            }

            if (keyboardstate.IsKeyUp(Keys.Space))
            {
                spaceup = true;
            }

            // An attack lasts 20 updates (attacktime 0..19) and lunges at twice the base step along
            // the facing angle; attacktime is reset to 0 at 20, so attacktime == 0 means no attack is
            // in progress.
            if (attackingstart && attacktime < 20)
            {
                // Sin for x and Cos for z make angle 0 face +z, matching CreateRotationY(angle)
                // applied to the model below.
                runningx += runspeed * 2f * (float)Math.Sin(angle);
                runningz += runspeed * 2f * (float)Math.Cos(angle);
                animationname = "attack";
                // Only one point per bounce: while the target is bouncing, matomovestart blocks
                // further hits until it respawns. A lunge can still score only if it starts within
                // 300 units, and none scores once the round is over.
                if (Vector3.Distance(modelpos, matomodelpos) <= 300f && !matomovestart && !ending)
                {
                    ++point;
                    MediaPlayer.Play(boundsong);
                    matomovetime = 0;
                    matomovestart = true;
                }
                attacktime++;
            }
            if (attacktime >= 20)
            {
                spaceup = false;
                attackingstart = false;
                animationname = "stand";
                attacktime = 0;
            }

            if (matomovestart)
            {
                matoanimationname = "bound";
                matomovetime++;
            }
            // After 60 updates of bouncing the target respawns 1000 units from the origin at an
            // angle in [0, pi), so always on the positive-z half; e.g. rad = pi/2 gives (0, 0,
            // 1000).
            if (matomovetime > 60 && matomovestart)
            {
                matomovestart = false;
                matomovetime = 0;
                matoanimationname = "stand";
                matoposrandom = new Random();
                float rad = (float)matoposrandom.NextDouble()*MathHelper.Pi;
                matomodelpos = new Vector3(1000f * (float)Math.Cos(rad), 0f, 1000f * (float)Math.Sin(rad));
            }

            // Running is ignored during an attack so the lunge is not doubled and the attack clip
            // is not replaced.
            if (keyboardstate.IsKeyDown(Keys.Up) && attacktime == 0)
            {
                runningx += runspeed * 2f * (float)Math.Sin(angle);
                runningz += runspeed * 2f * (float)Math.Cos(angle);
                animationname = "run";
            }
            if (keyboardstate.IsKeyUp(Keys.Up) && attacktime == 0)
            {
                animationname = "stand";
            }
            // Turning stays active during attacks; each update turns 5 degrees, and angle is
            // never wrapped, so it grows without bound.
            if (keyboardstate.IsKeyDown(Keys.Left))
            {
                angle += MathHelper.ToRadians(5f);
            }
            if (keyboardstate.IsKeyDown(Keys.Right))
            {
                angle -= MathHelper.ToRadians(5f);
            }

            modelpos = new Vector3(runningx, 0f, runningz);
            // Rotation before translation so the model spins about its own origin, not about the
            // world origin.
            modelposition = Matrix.CreateRotationY(angle) * Matrix.CreateTranslation(modelpos);
            matomodelposition = Matrix.CreateTranslation(matomodelpos);

            animationplayer.ChangeClip(animationname, 0.15f);
            // Blend time 1 for the target versus 0.15 for the player; both are passed every
            // update, so ChangeClip is called even when the name is unchanged.
            animationmato.ChangeClip(matoanimationname, 1f);
            animationplayer.Update(gameTime.ElapsedGameTime, true, modelposition);
            animationmato.Update(gameTime.ElapsedGameTime, true, matomodelposition);

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            spriteBatch.Begin();
            if (ending)
            {
                pointstring = point.ToString();
                spriteBatch.DrawString(font, pointstring + "!", new Vector2(500f, 500f), Color.White);
            }
            if (alltime <= 1200)
            {
                spriteBatch.DrawString(font, timestring, new Vector2(100f, 100f), Color.White);
            }
            spriteBatch.End();
            // SpriteBatch changes these render states; they are restored here so the 3D models
            // depth-test and draw opaque.
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            GraphicsDevice.RenderState.AlphaBlendEnable = false;
            GraphicsDevice.RenderState.AlphaTestEnable = false;
            // Bones must be set per model right before its draw, since both models share one
            // effect instance.
            skineffect.Parameters["Bones"].SetValue(animationplayer.GetSkinTransforms());
            Modeldraw(playermodel, skineffect);
            skineffect.Parameters["Bones"].SetValue(animationmato.GetSkinTransforms());
            Modeldraw(matomodel, skineffect);

            base.Draw(gameTime);
        }

        private void Modeldraw(Model model, Effect effect)
        {
            // Normalizing every draw keeps the field unit length; after the first call it is
            // unchanged.
            lightdirection.Normalize();
            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);
            effect.Parameters["LightDirection"].SetValue(lightdirection);
            foreach (ModelMesh mesh in model.Meshes)
            {
                GraphicsDevice.Indices = mesh.IndexBuffer;
                foreach (ModelMeshPart meshpart in mesh.MeshParts)
                {
                    // Material values come from the BasicEffect the content pipeline attached to
                    // each part; the cast assumes every part carries one.
                    effect.Parameters["Texture"].SetValue(((BasicEffect)meshpart.Effect).Texture);
                    effect.Parameters["AmbientColor"].SetValue(((BasicEffect)meshpart.Effect).DiffuseColor);
                    effect.Parameters["LightColor"].SetValue(((BasicEffect)meshpart.Effect).DiffuseColor);
                    GraphicsDevice.VertexDeclaration = meshpart.VertexDeclaration;
                    GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshpart.StreamOffset, meshpart.VertexStride);
                    effect.Begin();
                    foreach (EffectPass effectpass in effect.CurrentTechnique.Passes)
                    {
                        effectpass.Begin();
                        // Every part is drawn as a triangle list from the index buffer bound for
                        // its mesh above.
                        GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, meshpart.BaseVertex, 0,
                            meshpart.NumVertices, meshpart.StartIndex, meshpart.PrimitiveCount);
                        effectpass.End();
                    }
                    effect.End();
                }
            }
        }
    }
}
