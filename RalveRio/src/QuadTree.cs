using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace RalveRio
{
    /// <summary>
    /// Splits the box around a collision model's triangles into 4^(depth-1) cells in X and Z;
    /// ChildrenNode[i] is the cell whose Morton number is i.
    /// </summary>
    public class QuadTree
    {
        public BoundingBox QuadBox;
        public float uX, uZ;
        public List<OctNode> ChildrenNode = new List<OctNode>();

        public QuadTree(CollisionModel collisionModel, int depth)
        {
            QuadBox = OctTree.Bounds(collisionModel);
            int n = 1 << (depth - 1);
            uX = (QuadBox.Max.X - QuadBox.Min.X) / n;
            uZ = (QuadBox.Max.Z - QuadBox.Min.Z) / n;

            OctNode[] cells = new OctNode[n * n];
            for (int x = 0; x < n; x++)
                for (int z = 0; z < n; z++)
                {
                    int i = CollisionHelper.Get2DMortonNumber(x, z);
                    cells[i] = new OctNode();
                    cells[i].bb = new BoundingBox(new Vector3(QuadBox.Min.X + x * uX, QuadBox.Min.Y, QuadBox.Min.Z + z * uZ),
                                                  new Vector3(QuadBox.Min.X + (x + 1) * uX, QuadBox.Max.Y, QuadBox.Min.Z + (z + 1) * uZ));
                    OctTree.AddTriangles(cells[i], collisionModel);
                }
            ChildrenNode.AddRange(cells);
        }

        // Clamps the box into the tree, half a cell inside its upper X and Z edges, so each corner
        // lies in a cell.
        internal BoundingBox ClampToCells(BoundingBox bb)
        {
            Vector3 top = QuadBox.Max - new Vector3(uX, 0f, uZ) * 0.5f;
            return new BoundingBox(Vector3.Clamp(bb.Min, QuadBox.Min, top), Vector3.Clamp(bb.Max, QuadBox.Min, top));
        }
    }
}
