// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One }

    public class GameTime
    {
        internal GameTime(TimeSpan elapsedGameTime) { ElapsedGameTime = elapsedGameTime; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GameServiceContainer
    {
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        internal void AddService(Type type, object provider) { services[type] = provider; }
        public object GetService(Type type) { object s; services.TryGetValue(type, out s); return s; }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        public GraphicsDeviceManager(Game game)
        {
            GraphicsDevice = new GraphicsDevice();
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
            game.GraphicsDevice = GraphicsDevice;
        }
        public GraphicsDevice GraphicsDevice { get; private set; }
    }

    public class Game : IDisposable
    {
        bool exiting;

        public Game()
        {
            Content = new ContentManager();
            Services = new GameServiceContainer();
            Components = new GameComponentCollection();
        }

        public ContentManager Content { get; private set; }
        public GameServiceContainer Services { get; private set; }
        public GameComponentCollection Components { get; private set; }
        public GraphicsDevice GraphicsDevice { get; internal set; }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components) component.Initialize();
            LoadContent();
        }
        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components) component.Update(gameTime);
        }
        protected virtual void Draw(GameTime gameTime)
        {
            foreach (GameComponent component in Components)
                if (component is DrawableGameComponent) ((DrawableGameComponent)component).Draw(gameTime);
        }

        public void Exit() { exiting = true; }

        // A window showing the back buffer; Update and Draw at a fixed step of 1/60 s until Exit or the window closes.
        public void Run()
        {
            using (Form form = new Form())
            {
                form.Text = GetType().Name;
                form.ClientSize = GraphicsDevice.BackBuffer.Size;
                form.KeyDown += (s, e) => Input.Keyboard.SetKey((Input.Keys)(int)e.KeyCode, true);
                form.KeyUp += (s, e) => Input.Keyboard.SetKey((Input.Keys)(int)e.KeyCode, false);
                form.FormClosed += (s, e) => exiting = true;
                form.Show();
                Initialize();
                // Every Update gets the same 1/60 s, and a late loop just runs the following
                // frames without sleeping. XNA's fixed step instead sets IsRunningSlowly and may
                // skip Draws to catch up.
                GameTime gameTime = new GameTime(TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60));
                Stopwatch clock = Stopwatch.StartNew();
                for (long step = 1; !exiting; step++)
                {
                    Application.DoEvents();
                    if (exiting) break;
                    Update(gameTime);
                    Draw(gameTime);
                    if (!form.IsDisposed) using (System.Drawing.Graphics g = form.CreateGraphics()) g.DrawImageUnscaled(GraphicsDevice.BackBuffer, 0, 0);
                    TimeSpan wait = TimeSpan.FromTicks(step * TimeSpan.TicksPerSecond / 60) - clock.Elapsed;
                    if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                }
                UnloadContent();
                if (!form.IsDisposed) form.Close();
            }
        }

        public void Dispose() { }
    }
}
