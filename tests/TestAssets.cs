/*
 * Builds test assets as text and loads them through a new Game's ContentManager, so tests use the
 * same load path a game does. Load writes the text to its own temporary folder before loading it,
 * and Skinning composes the SkinningData text, using Keyframes for keyframe lists, M for matrices
 * and F for numbers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using RalveRio;

namespace Tests
{
    /// <summary>
    /// Writes assets in the stand-in's text format (README.md) to a fresh folder and loads them
    /// through a game's ContentManager, as a game does.
    /// </summary>
    static class TestAssets
    {
        public static T Load<T>(string text)
        {
            // A new GUID folder per call keeps one test's asset from colliding with another's.
            string folder = Path.Combine(Path.GetTempPath(), "ralverio-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "asset.txt"), text);
            // A fresh Game per call gives a content manager with no previously loaded assets.
            Game game = new Game();
            game.Content.RootDirectory = folder;
            return game.Content.Load<T>("asset");
        }

        /// <summary>
        /// The 16 fields are written row by row, so the identity matrix becomes "1 0 0 0 0 1 0 0 0
        /// 0 1 0 0 0 0 1".
        /// </summary>
        public static string M(Matrix m)
        {
            return string.Join(" ", new[] { m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44 }.Select(F));
        }

        /// <summary>A model Tag holding SkinningData, read back by the project's own readers.</summary>
        public static string Skinning(int[] parents, Matrix[] bindPose, Matrix[] inverseBindPose, params AnimationClip[] clips)
        {
            StringBuilder s = new StringBuilder("SkinningData\n").Append(clips.Length).Append('\n');
            foreach (AnimationClip clip in clips)
            {
                s.Append(clip.Name).Append(' ').Append(F(clip.Duration.TotalMilliseconds)).Append(' ');
                Keyframes(s, clip.Keyframes.ToArray());
                // A null Keyframes2 is written as the word null, which keeps it distinct from an
                // empty list written as 0.
                if (clip.Keyframes2 == null)
                    s.Append("null\n");
                else
                {
                    s.Append(clip.Keyframes2.Length).Append('\n');
                    foreach (Keyframe[] bone in clip.Keyframes2)
                        Keyframes(s, bone);
                }
            }
            // Bone names come from their indices, so two bones give the name-to-index list "b0 0
            // b1 1" and the index-to-name list "0 b0 1 b1".
            string names = string.Join(" ", parents.Select((p, i) => "b" + i + " " + i));
            string numbers = string.Join(" ", parents.Select((p, i) => i + " b" + i));
            s.Append(bindPose.Length).Append(' ').Append(string.Join(" ", bindPose.Select(M))).Append('\n')
                .Append(inverseBindPose.Length).Append(' ').Append(string.Join(" ", inverseBindPose.Select(M))).Append('\n')
                .Append(parents.Length).Append(' ').Append(string.Join(" ", parents)).Append('\n')
                .Append(parents.Length).Append(' ').Append(names).Append('\n')
                .Append(parents.Length).Append(' ').Append(numbers).Append('\n')
                .Append(clips.Length).Append(' ').Append(string.Join(" ", clips.Select((c, i) => i + " " + c.Name))).Append('\n');
            return s.ToString();
        }

        /// <summary>
        /// Writes null for a null list; otherwise a count line, then one line per keyframe with
        /// bone, time in milliseconds and 16 matrix values.
        /// </summary>
        static void Keyframes(StringBuilder s, Keyframe[] keyframes)
        {
            if (keyframes == null)
            {
                s.Append("null\n");
                return;
            }
            s.Append(keyframes.Length).Append('\n');
            foreach (Keyframe k in keyframes)
                s.Append(k.Bone).Append(' ').Append(F(k.Time.TotalMilliseconds)).Append(' ').Append(M(k.Transform)).Append('\n');
        }

        /// <summary>
        /// The round-trip format and invariant culture write exact values with a dot as decimal
        /// separator, whatever the machine's locale.
        /// </summary>
        static string F(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        static string F(float value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
