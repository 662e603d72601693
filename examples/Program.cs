using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RalveRio;

namespace Example
{
    /// <summary>
    /// The library's short example: loads a skinned model asset, plays its clips and prints what
    /// the library computes from it.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Loads the "kunri1" asset, prints its clip names, plays and blends two clips, then prints
        /// one bone's skin transform, the bone collision data and the model's triangle count.
        /// </summary>
        static void Main()
        {
            Game game = new Game();
            game.Content.RootDirectory = "Content";
            Model model = game.Content.Load<Model>("kunri1");

            AnimationPlayer player = new AnimationPlayer(model);
            Console.WriteLine("clips: " + string.Join(", ", player.skinningDataValue.AnimationClips.Keys));
            player.StartClip("run");
            player.ChangeClip("attack", 0.5f);
            // The world matrix moves the model 100 units along X, and the test sphere below is
            // centred on that same point.
            Matrix world = Matrix.CreateTranslation(new Vector3(100f, 0f, 0f));
            // Three steps of 1/60 s each make 0.05 s in total.
            for (int i = 0; i < 3; i++)
                player.Update(TimeSpan.FromSeconds(1.0 / 60), true, world);
            Matrix skin = player.GetSkinTransforms(0);
            Console.WriteLine("bone 0 skin translation: " + Show(skin.Translation));

            player.SetUpMesh(model, 0.5f);
            player.UpdateBoneCollision();
            BoneInfo root = player.GetBoneInfo(0);
            Console.WriteLine("bone 0 '" + root.name + "' holds " + root.vertexList.Count + " vertices, sphere at " + Show(root.boneSph.Center));
            Console.WriteLine("hit by a sphere at the model: " + player.CheckCollision(new BoundingSphere(new Vector3(100f, 0f, 0f), 50f)));

            CollisionModel ground = new CollisionModel(model);
            Console.WriteLine("model triangles: " + ground.GetModelTriangle().Length);
        }

        static string Show(Vector3 v)
        {
            return "(" + v.X + ", " + v.Y + ", " + v.Z + ")";
        }
    }
}
