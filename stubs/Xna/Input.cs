// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released = 0, Pressed = 1 }

    // Windows virtual-key codes, as XNA's (and WinForms') Keys are.
    public enum Keys { Space = 32, Left = 37, Up = 38, Right = 39, PrintScreen = 44 }

    // No game pad is connected: every button reads released.
    public struct GamePadButtons { public ButtonState Back { get { return ButtonState.Released; } } }
    public struct GamePadState { public GamePadButtons Buttons { get { return new GamePadButtons(); } } }
    public static class GamePad { public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); } }

    public struct KeyboardState
    {
        readonly HashSet<Keys> held;
        internal KeyboardState(HashSet<Keys> held) { this.held = held; }
        public bool IsKeyDown(Keys key) { return held != null && held.Contains(key); }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
    }

    public static class Keyboard
    {
        // The keys held in the game window (filled by its KeyDown/KeyUp), or set by tests.
        static readonly HashSet<Keys> held = new HashSet<Keys>();
        public static KeyboardState GetState() { lock (held) return new KeyboardState(new HashSet<Keys>(held)); }
        internal static void SetKey(Keys key, bool down) { lock (held) { if (down) held.Add(key); else held.Remove(key); } }
    }
}
