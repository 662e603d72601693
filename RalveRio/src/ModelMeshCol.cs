using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RalveRio {
    public class ModelMeshCol {

        internal MeshPartCol[] meshPartCol;
        public BoundingSphere bs = new BoundingSphere(Vector3.One, 1.0f);
        public BoundingBox bb = new BoundingBox(Vector3.One, -Vector3.One);
        public bool hitflg1;
        /// <summary>
        /// This collects the collision data of each mesh part and the bounds enclosing them all.
        /// </summary>
        public ModelMeshCol(ModelMesh mesh, Matrix[] transforms) {

            meshPartCol = new MeshPartCol[mesh.MeshParts.Count];

            //頂点情報
            for (int i = 0; i < mesh.MeshParts.Count; ++i) {//ModelMeshPartを取得

                meshPartCol[i] = new MeshPartCol(mesh, mesh.MeshParts[i], transforms);
            }

            // The box and the sphere are seeded from part 0, so a mesh with no parts throws here.
            bb = meshPartCol[0].bb;
            bs = meshPartCol[0].bs;

            for (int i = 0; i < mesh.MeshParts.Count; ++i) {

                // Every part is merged in.
                bs = BoundingSphere.CreateMerged(bs, meshPartCol[i].bs);

                bb = BoundingBox.CreateMerged(bb, meshPartCol[i].bb);

            }
        }
    }
}
