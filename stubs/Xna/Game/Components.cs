// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GameComponent
    {
        public GameComponent(Game game) { Game = game; }
        public Game Game { get; private set; }
        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game) : base(game) { }
        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }
        /// <summary>
        /// XNA also hooks graphics device events here, but this stub does not.
        /// </summary>
        public override void Initialize() { LoadContent(); }
        protected virtual void LoadContent() { }
        public virtual void Draw(GameTime gameTime) { }
    }

    public sealed class GameComponentCollection : Collection<GameComponent> { }
}
