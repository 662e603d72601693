// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
namespace Microsoft.Xna.Framework.Media
{
    public sealed class Song
    {
        internal readonly string Name;
        internal Song(string name) { Name = name; }
    }

    // No audio device: Play only keeps the song as the one playing.
    public static class MediaPlayer
    {
        internal static Song Playing;
        public static void Play(Song song) { Playing = song; }
    }
}
