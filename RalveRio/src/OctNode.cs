/*
 * Splits a block of space into eight sub-blocks, recursively, down to a depth limit, and keeps a
 * box for each node. The constructor takes four corners of the block's top face and a bottom
 * height. It derives the bottom corners, edge midpoints and a middle height, then builds four
 * upper children between the top and the middle height and four lower children below them. Leaves
 * keep a null children array. CheckPointCol is a separate rectangle test on X and Z.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace RalveRio
{
    public class OctNode
    {
        public int depth;
        public int index;
        public OctNode[] children;
        Vector3 tl, bl, tr, br; //コーナー部分を保持
        Vector3 tl2, bl2, tr2, br2; //コーナー部分を保持
        public BoundingBox bb;//軸平行四角で空間を区分する

        public List<AdvanceTriangle> triangles = new List<AdvanceTriangle>();

        public OctNode()
        {
        }
        public OctNode(int pearentDepth, int MaxDepth, Vector3 top, Vector3 bottom, Vector3 left, Vector3 right, float bY)
        {
            // One more than the parent's value; index holds the same number.
            this.depth = pearentDepth + 1; //親枝の深さ
            this.index = pearentDepth + 1; //親枝の深さ

            this.tl = top; //4Vector3を受け取る
            this.bl = left;
            this.tr = right;
            this.br = bottom;
            // Middle height between the top and bY. It uses tl.Y alone, so the four top corners
            // should share one height.
            float tmpY = (this.tl.Y + bY) * 0.5f;
            this.tl2 = new Vector3(tl.X, bY, tl.Z);
            this.bl2 = new Vector3(bl.X, bY, bl.Z);
            this.tr2 = new Vector3(tr.X, bY, tr.Z);
            this.br2 = new Vector3(bottom.X, bY, bottom.Z);

            // Points halfway down each vertical edge, all at tmpY.
            Vector3 tLow = (tl + tl2) * 0.5f;//LOW
            Vector3 blLow = (bl + bl2) * 0.5f;
            Vector3 trLow = (tr + tr2) * 0.5f;
            Vector3 brLow = (br + br2) * 0.5f;

            Vector3 t = (tl + tr) * 0.5f;//それぞれのコーナー頂点
            Vector3 b = (bl + br) * 0.5f;
            Vector3 l = (tl + bl) * 0.5f;
            Vector3 r = (tr + br) * 0.5f;
            // Midpoint of the tl-br diagonal, which is the top face's centre when the face is a
            // parallelogram.
            Vector3 m = (tl + br) * 0.5f;

            Vector3 tHigh = new Vector3(t.X, tmpY, t.Z);//上層
            Vector3 bHigh = new Vector3(b.X, tmpY, b.Z);
            Vector3 lHigh = new Vector3(l.X, tmpY, l.Z);
            Vector3 rHigh = new Vector3(r.X, tmpY, r.Z);
            Vector3 mHigh = new Vector3(m.X, tmpY, m.Z);

            List<Vector3> verList = new List<Vector3>();
            verList.Add(tl);
            verList.Add(bl);
            verList.Add(tr);
            verList.Add(br);
            verList.Add(tl2);
            verList.Add(bl2);
            verList.Add(tr2);
            verList.Add(br2);
            // Encloses the four top and four bottom corners.
            bb = BoundingBox.CreateFromPoints(verList);

            // Recursion stops once depth reaches MaxDepth. A root built with pearentDepth 0 and
            // MaxDepth 3 has depths 1 to 3 and 1 + 8 + 64 = 73 nodes.
            if (this.depth < MaxDepth)
            {
                this.children = new OctNode[8];
                // Children 0, 1, 4 and 5 span tmpY down to bY; 2, 3, 6 and 7 span the top down to
                // tmpY. By quadrant, 0 and 2 hold the tl corner, 1 and 3 tr, 4 and 6 bl, and 5 and
                // 7 br.
                this.children[0] = new OctNode(this.depth, MaxDepth, tLow, mHigh, lHigh, tHigh, bY);
                this.children[1] = new OctNode(this.depth, MaxDepth, tHigh, rHigh, mHigh, trLow, bY);
                this.children[2] = new OctNode(this.depth, MaxDepth, tl, m, l, t, tmpY);
                this.children[3] = new OctNode(this.depth, MaxDepth, t, r, m, tr, tmpY);
                this.children[4] = new OctNode(this.depth, MaxDepth, lHigh, bHigh, blLow, mHigh, bY);
                this.children[5] = new OctNode(this.depth, MaxDepth, mHigh, brLow, bHigh, rHigh, bY);
                this.children[6] = new OctNode(this.depth, MaxDepth, l, b, bl, m, tmpY);
                this.children[7] = new OctNode(this.depth, MaxDepth, m, br, b, r, tmpY);

            }
        }

        /// <summary>
        /// Tests on the X/Z plane only, so height is ignored: X from topl to topr, Z from topl to
        /// bottoml.
        /// </summary>
        public bool CheckPointCol(Vector3 point, Vector3 topl, Vector3 topr,Vector3 bottoml)
        {
            bool f = false;

            Vector2 p = new Vector2(point.X, point.Z);
            Vector2 tl = new Vector2(topl.X, topl.Z);
            Vector2 tr = new Vector2(topr.X, topr.Z);
            Vector2 bl = new Vector2(bottoml.X, bottoml.Z);

            // Bounds are inclusive and need topl.X <= topr.X and topl.Z <= bottoml.Z, or no point
            // passes. Example: corners at X/Z (0,0), (10,0) and (0,5) accept the point (10, 99,
            // 5).
            if (tl.X <= p.X && p.X <= tr.X && tl.Y <= p.Y && p.Y <= bl.Y)
            {
                f = true;
            }

            return f;
        }
    }
}
