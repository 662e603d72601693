using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RalveRio;
using Xunit;

namespace Tests
{
    public class MorphTests
    {
        // Two meshes, the first with parts of 4 and 6 vertices; every value depends on k.
        static Model Load(int k)
        {
            StringBuilder s = new StringBuilder("bones 1 -1 " + TestAssets.M(Matrix.Identity) + " meshes 2");
            int n = 0;
            foreach (int[] mesh in new[] { new[] { 4, 6 }, new[] { 3 } })
            {
                s.Append(" 0 16 tag null parts ").Append(mesh.Length);
                foreach (int count in mesh)
                {
                    s.Append(" colors 1 1 1 0 0 0 0 0 0 elements 2 0 Vector3 Position 0 12 Vector3 Normal 0 vertices ").Append(count);
                    for (int v = 0; v < count; v++, n++)
                        s.Append(' ').Append(string.Join(" ", n * k, k, 2, 0, k, n));
                    s.Append(" indices 3 0 1 2");
                }
            }
            return TestAssets.Load<Model>(s.Append(" tag null").ToString());
        }

        static byte[] Bytes(ModelMesh mesh)
        {
            byte[] data = new byte[mesh.VertexBuffer.SizeInBytes];
            mesh.VertexBuffer.GetData(data);
            return data;
        }

        // Every part of every mesh reaches the target's positions and normals, and the
        // weight stops at 1 (a step of 0.3 does not overshoot to 1.2).
        [Fact]
        public void PlayMorphEndsOnTheTarget()
        {
            Model model = Load(1), target = Load(-2);
            MorphingPlayer player = new MorphingPlayer(model);
            MorphTarget morph = new MorphTarget(target);
            for (int i = 0; i < 5; i++)
                player.PlayMorph(morph, 0.3f);
            for (int i = 0; i < 2; i++)
                Assert.Equal(Bytes(target.Meshes[i]), Bytes(model.Meshes[i]));
        }
    }
}
