/*
 * Finds where a line segment or ray meets collision triangles, and maps points and boxes to cells
 * of a quad-tree or oct-tree grid. The model-based CheckCollision overloads narrow the search in
 * stages: first the model sphere against the collision model's sphere, then each mesh box, then
 * each part box, and only then the part's triangles. They write the box-overlap flags back into
 * the CollisionModel, so those flags show the last call's result. The tree-based overloads turn a
 * point into a Morton cell number and test only that cell's triangle list. Every triangle test
 * goes through IntersectTriangle.
 */
using System;
using System.Collections.Generic;
using RalveRio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;


namespace RalveRio
{
    public static class CollisionHelper
    {

        /*
        medelBSはモデルのBoundingSphere
        collisionModelはコリジョンモデル
        Posは判定の始点、colDirは判定の終点、当たっていたらPositionに座標を返す
        
        戻り値はBoundanbingSphereで判定したときはfalse
        */
        public static bool CheckCollision(BoundingSphere modelBS, CollisionModel collisionModel, Vector3 Pos, Vector3 colDir, out Vector3 Position, out Vector3 Normal)
        {
            // Set by GetLandHeight. Once it is true, the mesh loop's condition stops the search.
            bool hitflg = false;//当たったか？
            Position = Pos;
            Normal = Vector3.Zero;

            bool flg = false;//BoundingSphereが当たったか？

            // If the two spheres do not overlap, nothing else is tested: Position stays at Pos,
            // Normal stays zero, and the result is false.
            flg = modelBS.Intersects(collisionModel.bs);//BS同士で判定

            if (flg)
            {
                // The !hitflg condition ends this loop after the first part that reports a hit.
                // The break below only leaves the inner part loop.
                for (int i = 0; i < collisionModel.modelMeshCol.Length && !hitflg; i++)//メッシュごとに判定
                {
                    // The overlap result is stored on the shared CollisionModel mesh entry rather
                    // than in a local variable.
                    collisionModel.modelMeshCol[i].hitflg1 = modelBS.Intersects(collisionModel.modelMeshCol[i].bb);
                    if (collisionModel.modelMeshCol[i].hitflg1)
                    {
                        for (int ii = 0; ii < collisionModel.modelMeshCol[i].meshPartCol.Length; ii++)//パーツごと
                        {
                            collisionModel.modelMeshCol[i].meshPartCol[ii].hitflg = modelBS.Intersects(collisionModel.modelMeshCol[i].meshPartCol[ii].bb);
                            // GetLandHeight treats colDir as the segment's end point, not a
                            // direction. It keeps the hit nearest to Pos among this part's
                            // triangles.
                            if (collisionModel.modelMeshCol[i].meshPartCol[ii].hitflg)
                            {
                                //このメッシュと当たったとき
                                Position = GetLandHeight(Pos, colDir, collisionModel.modelMeshCol[i].meshPartCol[ii].tri, out Normal, out hitflg);
                                if (hitflg)
                                {
                                    // This break leaves the part loop and the hit flag ends the mesh
                                    // loop, so later meshes can't overwrite Position.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return hitflg;
        }
        //マテリアルも返すver
        //上のメソッドとほぼいっしょ
        public static bool CheckCollision(BoundingSphere modelBS, CollisionModel collisionModel, Vector3 Pos, Vector3 colDir, out Vector3 Position, out Vector3 Normal, out MaterialColors matCol)
        {
            bool hitflg = false;//当たったか？
            Position = Pos;
            Normal = Vector3.Zero;

            bool flg = false;
            // Stays the default MaterialColors unless a part reports a hit.
            matCol = new MaterialColors();

             flg = modelBS.Intersects(collisionModel.bs);

             if (flg)
             {
                 for (int i = 0; i < collisionModel.modelMeshCol.Length && !hitflg; i++)
                 {
                     collisionModel.modelMeshCol[i].hitflg1 = modelBS.Intersects(collisionModel.modelMeshCol[i].bb);
                     if (collisionModel.modelMeshCol[i].hitflg1)
                     {
                         for (int ii = 0; ii < collisionModel.modelMeshCol[i].meshPartCol.Length; ii++)
                         {
                             collisionModel.modelMeshCol[i].meshPartCol[ii].hitflg = modelBS.Intersects(collisionModel.modelMeshCol[i].meshPartCol[ii].bb);
                             if (collisionModel.modelMeshCol[i].meshPartCol[ii].hitflg)
                             {

                                 Position = GetLandHeight(Pos, colDir, collisionModel.modelMeshCol[i].meshPartCol[ii].tri, out Normal, out hitflg);
                                 if (hitflg)
                                 {
                                     // The colour comes from the mesh part, not from the
                                     // individual triangle that was hit.
                                     matCol = collisionModel.modelMeshCol[i].meshPartCol[ii].matCol;
                                     break;
                                 }
                             }
                         }
                     }
                 }

             }
             return hitflg;
        }

        //QuadTreeの当たり判定
        public static bool CheckCollision(QuadTree quadTree, Vector3 Pos, Vector3 colDir, ref Vector3 Position, out Vector3 Normal, out MaterialColors matCol, out int cellIndex)
        {
            // Position is a ref parameter. It is only overwritten when Pos lies strictly inside
            // the tree's XZ box, so otherwise the caller's value is kept.
            bool flg = false;//当たったか？
            Normal = Vector3.Zero;
            cellIndex = -1;

            matCol = new MaterialColors();
            // The cast truncates toward zero. For example, with Min.X 0, uX 10 and Pos.X 25, Cntx
            // is 2. With Pos.Z 7 and uZ 10, Cntz is 0, and the Morton number of (2, 0) is 4.
            int Cntx = (int)((Pos.X - quadTree.QuadBox.Min.X) / quadTree.uX);
            int Cntz = (int)((Pos.Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);
            // cellIndex is reported even when Pos is outside the box. In that case no triangles
            // are tested.
            cellIndex = Get2DMortonNumber(Cntx, Cntz);

            if (quadTree.QuadBox.Min.X < Pos.X && quadTree.QuadBox.Max.X > Pos.X && quadTree.QuadBox.Min.Z < Pos.Z && quadTree.QuadBox.Max.Z > Pos.Z)
            {
                // ChildrenNode is indexed directly by the Morton number, so its entries must be
                // laid out in Morton order at the finest level.
                Position = GetLandHeight(Pos, colDir, quadTree.ChildrenNode[cellIndex].triangles, out Normal, out matCol, out flg);
            }
            return flg;
        }
        //OctTreeの当たり判定
        public static bool CheckCollision(OctTree octTree, Vector3 colPos, Vector3 Pos, Vector3 colDir, ref Vector3 Position, out Vector3 Normal, out MaterialColors matCol, out int cellIndex)
        {
            bool flg = false;//当たったか？
            Normal = Vector3.Zero;
            cellIndex = -1;
            // The cell is chosen from colPos, but the ray itself starts at Pos. This lets the
            // lookup point differ from the ray origin.
            Vector3 col_pos = colPos;

            matCol = new MaterialColors();
            int Cntx = (int)((col_pos.X - octTree.OctBox.Min.X) / octTree.uX);
            int Cnty = (int)((col_pos.Y - octTree.OctBox.Min.Y) / octTree.uY);
            int Cntz = (int)((col_pos.Z - octTree.OctBox.Min.Z) / octTree.uZ);
            // For example, cell (1, 2, 0) interleaves to 1 | (8 << 1) = 17.
            cellIndex = Get3DMortonNumber(Cntx, Cnty, Cntz);

            // All three axes are checked with strict inequalities. The index is also range-checked
            // before ChildrenNode is read.
            if (octTree.OctBox.Min.X < col_pos.X && octTree.OctBox.Max.X > col_pos.X && octTree.OctBox.Min.Z < col_pos.Z && octTree.OctBox.Max.Z > col_pos.Z && octTree.OctBox.Min.Y < col_pos.Y && octTree.OctBox.Max.Y > col_pos.Y && cellIndex >= 0 && cellIndex < octTree.ChildrenNode.Count)
            {
                Position = GetLandHeight(Pos, colDir, octTree.ChildrenNode[cellIndex].triangles, out Normal, out matCol, out flg);
            }
            return flg;
        }
        /// <summary>
        /// Same as the overload above, except that the cell is chosen from Pos itself. Its bounds
        /// test is inclusive, so a point lying exactly on a face of the box is still tested.
        /// </summary>
        private static bool CheckCollision( OctTree octTree, Vector3 Pos, Vector3 colDir, ref Vector3 Position, out Vector3 Normal, out MaterialColors matCol, out int cellIndex)
        {
            bool flg = false;//当たったか？
            Normal = Vector3.Zero;
            cellIndex = -1;
            Vector3 col_pos = Pos;
            float unitY = col_pos.Y;

            matCol = new MaterialColors();
            if (col_pos.Y >= octTree.OctBox.Max.Y)
            {
                unitY = octTree.OctBox.Max.Y;
            }
            if (col_pos.Y <= octTree.OctBox.Min.Y)
            {
                unitY = octTree.OctBox.Min.Y;
            }
            else
            {
                unitY = col_pos.Y;
            }
            int Cntx = (int)((col_pos.X - octTree.OctBox.Min.X) / octTree.uX);
            int Cnty = (int)((unitY - octTree.OctBox.Min.Y) / octTree.uY);
            int Cntz = (int)((col_pos.Z - octTree.OctBox.Min.Z) / octTree.uZ);
            cellIndex = Get3DMortonNumber(Cntx, Cnty, Cntz);

            if (octTree.OctBox.Min.X <= col_pos.X && octTree.OctBox.Max.X >= col_pos.X && octTree.OctBox.Min.Z <= col_pos.Z && octTree.OctBox.Max.Z >= col_pos.Z && octTree.OctBox.Min.Y <= col_pos.Y && octTree.OctBox.Max.Y >= col_pos.Y && cellIndex >= 0 && cellIndex < octTree.ChildrenNode.Count)
            {
                Position = GetLandHeight(Pos, colDir, octTree.ChildrenNode[cellIndex].triangles, out Normal, out matCol, out flg);

            }
            return flg;
        }

        //指定された座標が最小でどのQuadTreeのセルに属しているかを返す
        public static int CheckCellIndex(QuadTree quadTree, Vector3 Pos)
        {
            // Truncation maps small negative offsets to column 0 as well. For example, (-0.5 - 0)
            // / 10 becomes 0. No bounds check is made here.
            int Cntx = (int)((Pos.X - quadTree.QuadBox.Min.X) / quadTree.uX);
            int Cntz = (int)((Pos.Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);
            return Get2DMortonNumber(Cntx, Cntz);
        }

        //指定された座標が最小でどのOctTreeのセルに属しているかを返す
        public static int CheckCellIndex(OctTree octTree, Vector3 Pos)
        {
            int cellIndex = -1;
            float unitY = 0f;
            // Only the top is clamped here, into the top layer; a negative cell index is not
            // rejected, and any out-of-range index falls back to cell 0.
            if (Pos.Y >= octTree.OctBox.Max.Y)
            {
                // Using half a cell below the top keeps the row inside the grid. For example, with
                // Min.Y 0, Max.Y 100 and uY 10, unitY becomes 95 and Cnty becomes 9.
                unitY = octTree.OctBox.Max.Y - octTree.uY * 0.5f;
            }
            else
            {
                unitY = Pos.Y;
            }
            int Cntx = (int)((Pos.X - octTree.OctBox.Min.X) / octTree.uX);
            int Cnty = (int)((unitY - octTree.OctBox.Min.Y) / octTree.uY);
            int Cntz = (int)((Pos.Z - octTree.OctBox.Min.Z) / octTree.uZ);
            cellIndex = Get3DMortonNumber(Cntx, Cnty, Cntz);
            // An index past the end of ChildrenNode falls back to 0.
            if (cellIndex < octTree.ChildrenNode.Count)
            {
                return cellIndex;
            }
            return 0;
        }

        //指定のバウンディングボックスが占有してるQuadTreeのセルのモートン番号
        public static int[] CheckCellIndex(QuadTree quadTree, BoundingBox bb)
        {
            // The four entries are the cells of the XZ corners, in this order: (Max.X, Max.Z),
            // (Max.X, Min.Z), (Min.X, Max.Z), (Min.X, Min.Z). A box inside a single cell yields
            // the same number four times, and duplicates are kept.
            int[] cellIndex = new int[4];
            // A box reaching past the tree's edge counts in the edge cells.
            bb = quadTree.ClampToCells(bb);

            int Cntx = (int)((bb.Max.X - quadTree.QuadBox.Min.X) / quadTree.uX);
            int Cntz = (int)((bb.Max.Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);
            cellIndex[0] = Get2DMortonNumber(Cntx, Cntz);

            Cntx = (int)((bb.Max.X - quadTree.QuadBox.Min.X) / quadTree.uX);
            Cntz = (int)((bb.Min.Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);
            cellIndex[1] = Get2DMortonNumber(Cntx, Cntz);

            Cntx = (int)((bb.Min.X - quadTree.QuadBox.Min.X) / quadTree.uX);
            Cntz = (int)((bb.Max.Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);
            cellIndex[2] = Get2DMortonNumber(Cntx, Cntz);

            Cntx = (int)((bb.Min.X - quadTree.QuadBox.Min.X) / quadTree.uX);
            Cntz = (int)((bb.Min.Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);
            cellIndex[3] = Get2DMortonNumber(Cntx, Cntz);
            return cellIndex;
        }

        //上のメソッドのバウンティングボックス版
        public static BoundingBox GetCellsBox(QuadTree quadTree, BoundingBox bb)
        {
            int[] cellIndex = new int[4];
            // A box reaching past the tree's edge counts in the edge cells.
            bb = quadTree.ClampToCells(bb);
            // In the XNA corner order, points 4, 0, 5 and 1 are the XZ corners (Min.X, Min.Z),
            // (Min.X, Max.Z), (Max.X, Min.Z) and (Max.X, Max.Z). Y does not matter for a quad-tree
            // cell.
            Vector3[] point = bb.GetCorners();

            int Cntx = (int)((point[4].X - quadTree.QuadBox.Min.X) / quadTree.uX);
            int Cntz = (int)((point[4].Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);
            cellIndex[0] = Get2DMortonNumber(Cntx, Cntz);

            Cntx = (int)((point[0].X - quadTree.QuadBox.Min.X) / quadTree.uX);
            Cntz = (int)((point[0].Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);
            cellIndex[1] = Get2DMortonNumber(Cntx, Cntz);

            Cntx = (int)((point[5].X - quadTree.QuadBox.Min.X) / quadTree.uX);
            Cntz = (int)((point[5].Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);
            cellIndex[2] = Get2DMortonNumber(Cntx, Cntz);

            Cntx = (int)((point[1].X - quadTree.QuadBox.Min.X) / quadTree.uX);
            Cntz = (int)((point[1].Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);
            cellIndex[3] = Get2DMortonNumber(Cntx, Cntz);

            // The cell boxes come from ChildrenNode, so the result snaps the input box outward to
            // whole cell boundaries.
            BoundingBox[] tmpBB = new BoundingBox[4];
            tmpBB[0] = quadTree.ChildrenNode[cellIndex[0]].bb;
            tmpBB[1] = quadTree.ChildrenNode[cellIndex[1]].bb;
            tmpBB[2] = quadTree.ChildrenNode[cellIndex[2]].bb;
            tmpBB[3] = quadTree.ChildrenNode[cellIndex[3]].bb;

            // The merge starts from the first cell's box, so merging it with itself on the first
            // pass leaves it unchanged. The result is the union of the corner cells' boxes.
            BoundingBox retBB = tmpBB[0];
            for (int i = 0; i < 4; i++)
            {
                retBB = BoundingBox.CreateMerged(retBB, tmpBB[i]);
            }
            return retBB;
        }

        //上のメソッドのバウンティングボックス版
        public static BoundingBox GetCellsBox(OctTree octTree, BoundingBox bb)
        {
            // There is no clamp here. Each of the eight corners is looked up separately, and a
            // corner outside the tree is skipped.
            int[] cellIndex = new int[8];
            List<BoundingBox> tmpList = new List<BoundingBox>();
            Vector3[] point = bb.GetCorners();

            for (int i = 0; i < 8; i++)
            {
                int Cntx = (int)((point[i].X - octTree.OctBox.Min.X) / octTree.uX);
                int Cnty = (int)((point[i].Y - octTree.OctBox.Min.Y) / octTree.uY);
                int Cntz = (int)((point[i].Z - octTree.OctBox.Min.Z) / octTree.uZ);
                cellIndex[i] = Get3DMortonNumber(Cntx, Cnty, Cntz);

                // The test is strict on all three axes, so a corner lying exactly on the tree's
                // boundary is skipped as well.
                if ( octTree.OctBox.Min.X < point[i].X && octTree.OctBox.Max.X > point[i].X && octTree.OctBox.Min.Z < point[i].Z && octTree.OctBox.Max.Z > point[i].Z &&octTree.OctBox.Min.Y < point[i].Y && octTree.OctBox.Max.Y > point[i].Y)
                {
                    tmpList.Add(octTree.ChildrenNode[cellIndex[i]].bb);
                }
            }

            if (tmpList.Count > 0)
            {
                BoundingBox retBB = tmpList[0];
                for (int i = 0; i < tmpList.Count; i++)
                {
                    retBB = BoundingBox.CreateMerged(retBB, tmpList[i]);
                }
                return retBB;
            }
            else
            {
                // When no corner lies inside the tree, the first child's box is returned.
                return octTree.ChildrenNode[0].bb;
            }
            
        }
        







        /// <summary>
        /// Spreads the bits of nn so that each bit moves to twice its position. Tracing 3 (binary
        /// 11) through the four steps gives 5 (binary 101).
        /// </summary>
        private static uint BitSeparate32(int nn)
        {
            UInt32 n = (uint)nn;
            n = (n | (n << 8)) & 0x00ff00ff;
            n = (n | (n << 4)) & 0x0f0f0f0f;
            n = (n | (n << 2)) & 0x33333333;
            return (n | (n << 1)) & 0x55555555;
        }

        /// <summary>
        /// Spreads bits three apart for the 3D interleave. Tracing 1 gives 1, 2 gives 8, and 3
        /// gives 9.
        /// </summary>
        private static uint BitSeparateFor3D(int nn)
        {
            UInt32 n = (uint)nn;
            n = (n | (n << 8)) & 0xf00f;
            n = (n | (n << 4)) & 0xc30c3;
            n = (n | (n << 2)) & 0x249249;
            return n;
        }

        /// <summary>
        /// xとyを交互に入れ込む
        /// </summary>
        /// <param name="x">int</param>
        /// <param name="y">int</param>
        /// <returns>unit</returns>
        internal static int Get2DMortonNumber(int x, int y)
        {
            // x fills the even bits and y the odd bits. For example, (3, 0) gives 5, (0, 3) gives
            // 10 and (1, 1) gives 3.
            uint answer = BitSeparate32(x) | (BitSeparate32(y) << 1);
            // The UInt16 cast keeps only the low 16 bits of the interleaved value.
            return (UInt16)answer;
        }

        private static int Get3DMortonNumber(int x, int y, int z)
        {
            // x, y and z take every third bit, starting at bits 0, 1 and 2. For example, (1, 1, 1)
            // gives 7 and (2, 0, 0) gives 8.
            uint answer = BitSeparateFor3D(x) | (BitSeparateFor3D(y) << 1) | (BitSeparateFor3D(z) << 2);
            return (UInt16)answer;
        }




        /// <summary>
        /// 指定した位置と方向から線を伸ばしていき、最初に当たったトライアングルの座標と法線を返す。地形との当たり判定
        /// </summary>
        /// <param name="triangle">Triangle[]</param>
        /// <param name="Pos">Vector3 線の始点</param>
        /// <param name="colDir">Vector3 線の方向</param>
        /// <returns>bool 当たったらtrue</returns>
        public static bool CheckCollision(Triangle[] triangle, Vector3 Pos, Vector3 colDir, out Vector3 Position, out Vector3 Normal, out float dist)
        {
            // Unlike the other overloads, colDir is used as a direction here, not as an end point.
            // The hit is the first matching triangle in array order, not the nearest one.
            bool flg = false;
            Position = Pos;
            Normal = Vector3.Zero;
            Vector3 tmpNormal = Vector3.Zero;
            bool isCol = false;
            dist = 0f;

            // When nothing is hit, the out parameter sets Position to Vector3.Zero, not Pos. dist
            // is measured in multiples of colDir's length, because colDir is not normalized.
            GetLandHeight(Pos, colDir, triangle, out dist, out Position, out tmpNormal, out isCol);
            flg = isCol;
            if (flg) {
                Normal = tmpNormal;
            }
            return flg;
        }
        /// <summary>
        /// Stops at the first triangle, in array order, that the ray crosses. t is scaled by the
        /// length of eye.
        /// </summary>
        private static void GetLandHeight(Vector3 pos, Vector3 eye, Triangle[] tri, out float t, out Vector3 position, out Vector3 normal, out bool flg)
        {
            position = Vector3.Zero;
            normal = Vector3.Zero;
            flg = false;
            t = 0f;

            float dist;
            float u;
            float v;

            for (int i = 0; i < tri.Length; i++)
            {
                if (IntersectTriangle(pos, eye, tri[i].pointA, tri[i].pointB, tri[i].pointC, out dist, out u, out v))
                {
                    Vector3 targetPos = tri[i].pointA + (tri[i].pointB - tri[i].pointA) * u + (tri[i].pointC - tri[i].pointA) * v;
                    // Crossing (A - B) with (C - B) gives the face normal for this winding.
                    // Normalize makes it unit length.
                    normal = Vector3.Cross(tri[i].pointA - tri[i].pointB, tri[i].pointC - tri[i].pointB);
                    normal.Normalize();

                    position = targetPos;
                    t = dist;
                    flg = true;
                }
                if (flg)
                    break;
            }
        }
        /// <summary>
        /// Dir is the end point of a segment. The ray is normalized, so dist from IntersectTriangle
        /// is a world distance and can be compared with eyeDist.
        /// </summary>
        private static Vector3 GetLandHeight(Vector3 Pos, Vector3 Dir, Triangle[] tri, out Vector3 normal, out bool flg)
        {
            normal = Vector3.Zero;
            Vector3 vct = Vector3.Zero;
            flg = false;

            float dist;
            float u;
            float v;
            Vector3 eyeDirNo = Dir - Pos;
            eyeDirNo.Normalize();
            float eyeDist = Vector3.Distance(Pos, Dir);
            // The starting limit of 500000 lets any in-range hit be taken first.
            float tmpDist = 500000;


            for (int i = 0; i < tri.Length; i++)
            {
                if (IntersectTriangle(Pos, eyeDirNo, tri[i].pointA, tri[i].pointB, tri[i].pointC, out dist, out u, out v))
                {
                    // Hits beyond the end point are ignored, but they still reach the tmpDist
                    // update below.
                    if (dist <= eyeDist)
                    {
                        Vector3 targetPos = tri[i].pointA + (tri[i].pointB - tri[i].pointA) * u + (tri[i].pointC - tri[i].pointA) * v;
                        // The <= comparison lets a later triangle at an equal distance replace the
                        // earlier one.
                        if (Vector3.Distance(targetPos, Pos) <= tmpDist)
                        {
                            vct = targetPos;
                            normal = Vector3.Cross(tri[i].pointA - tri[i].pointB, tri[i].pointC - tri[i].pointB);
                            normal.Normalize();
                        }
                        flg = true;
                    }
                    // The nearest distance only shrinks after an accepted hit.
                    if (flg)
                        tmpDist = Vector3.Distance(vct, Pos);
                }
            }

            // If nothing is hit, this returns Vector3.Zero with flg false.
            return vct;
        }
        //指定されたカメラの情報から、一番手前にあるトライアングルを取得する
        private static Vector3 GetLandHeight(Vector3 Pos, Vector3 Dir, List<AdvanceTriangle> tri, out Vector3 normal, out MaterialColors matcol, out bool flg)
        {
            normal = Vector3.Zero;
            // Unlike the Triangle[] overload, a miss returns Pos unchanged.
            Vector3 vct = Pos;
            flg = false;
            matcol = new MaterialColors();

            float dist = 0f;
            float u = 0f;
            float v = 0f;
            Vector3 eyeDirNo = Dir - Pos;
            eyeDirNo.Normalize();
            float eyeDist = Vector3.Distance(Pos, Dir);
            float tmpDist = 500000;

            

            for (int i = 0; i < tri.Count; i++)
            {
                
                if (IntersectTriangle(Pos, eyeDirNo, tri[i].pointA, tri[i].pointB, tri[i].pointC, out dist, out u, out v))
                {
                    if (dist <= eyeDist)
                    {
                        Vector3 targetPos = tri[i].pointA + (tri[i].pointB - tri[i].pointA) * u + (tri[i].pointC - tri[i].pointA) * v;
                        if (Vector3.Distance(targetPos, Pos) <= tmpDist)
                        {
                            vct = targetPos;
                            normal = Vector3.Cross(tri[i].pointA - tri[i].pointB, tri[i].pointC - tri[i].pointB);
                            normal.Normalize();
                            matcol = tri[i].matCol;
                            // Here flg is set only when the nearer-hit test also passes.
                            flg = true;

                        }

                    }
                    // As in the overload above, the nearest distance only shrinks after an
                    // accepted hit.
                    if (flg)
                        tmpDist = Vector3.Distance(vct, Pos);
                }
            }
            return vct;
        }

        /// <summary>
        /// Casts a ray and tests it against one triangle. It solves for the distance t along the
        /// ray and the barycentric weights u and v, where the hit point is vert0 + u·edge1 +
        /// v·edge2. All callers use only the true or false result plus t, u and v.
        /// </summary>
        private static bool IntersectTriangle(Vector3 ray_origin,
                                        Vector3 ray_direction,
                                        Vector3 vert0, Vector3 vert1, Vector3 vert2,
                                        out float t, out float u, out float v)
        {
            t = 0f;
            u = 0f;
            v = 0f;
            Vector3 edge1 = vert1 - vert0;
            Vector3 edge2 = vert2 - vert0;
            Vector3 tvec, qvec;
            Vector3 pvec = Vector3.Cross(ray_direction, edge2);
            // det is the negated dot product of the ray direction and cross(edge1, edge2).
            float det = Vector3.Dot(edge1, pvec);
            // Rejects near-parallel rays, and also rejects every triangle whose cross(edge1,
            // edge2) points against the ray. Only one winding can be hit.
            if (det > -0.00001f)
            {
                return false;
            }
            float inv_det = 1.0f / det;

            tvec = ray_origin - vert0;
            u = Vector3.Dot(tvec, pvec) * inv_det;
            // The 0.001 tolerance accepts hits slightly past an edge, so a ray meeting a shared
            // edge is not lost between two triangles.
            if (u < -0.001f || u > 1.001f)
            {
                return false;
            }

            qvec = Vector3.Cross(tvec, edge1);

            v = Vector3.Dot(ray_direction, qvec) * inv_det;
            // With u + v allowed up to 1.001, the far edge gets the same tolerance.
            if (v < -0.001f || u + v > 1.001f)
            {
                return false;
            }

            t = Vector3.Dot(edge2, qvec) * inv_det;
            // Hits at or behind the origin are rejected. A hit counts only if it lies strictly
            // ahead along the ray.
            if (t <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Intersects segment p to q with triangle v[0], v[1], v[2]. flg reports success and the
        /// return value is the crossing point, or Vector3.Zero when flg is false.
        /// </summary>
        private static Vector3 Judge_Line_Plane(Vector3 p, Vector3 q, Vector3[] v, ref bool flg)
        {
            Vector3 ret = Vector3.Zero;
            Vector3 N = v[1] - v[0];
            Vector3 K = v[2] - v[0];
            Vector3 V1 = N;
            Vector3.Cross(ref V1, ref K, out N);
            flg = false;


            float NB, NA, t;

            // NB / NA is the fraction of p to q at which the segment meets the triangle's plane.
            // NA is zero when the segment runs parallel to the plane.
            Vector3 qMp = q - p;
            //分子
            NB = N.X * (v[0].X - p.X) + N.Y * (v[0].Y - p.Y) + N.Z * (v[0].Z - p.Z);

            //分母
            NA = Vector3.Dot(N, qMp);

            //0だったら終了
            if (NA == 0)
            {
                flg = false;
                return Vector3.Zero;
            }


            //交点t
            t = NB / NA;
            // A t outside 0 to 1 means the plane crossing lies beyond one of the segment's ends.
            // For example, t = 0.5 means the midpoint.
            if (t < 0 || t > 1)
            {
                flg = false;
                return Vector3.Zero;
            }

            ret = p + t * qMp;


            // For each edge, in the order v0 to v1, v1 to v2, v2 to v0, the cross product of the
            // edge with (ret - v[i]) is compared with N.
            for (int i = 0; i < 3; i++)
            {
                Vector3 V = v[i + 1 == 3 ? 0 : i + 1] - v[i];
                V1 = V;
                K = ret - v[i];
                Vector3.Cross(ref V1, ref K, out V);
                V.X = V.X * N.X;
                V.Y = V.Y * N.Y;
                V.Z = V.Z * N.Z;
                // Any component with the opposite sign to N's matching component, beyond the small
                // tolerance, puts ret outside that edge.
                if (V.X < -0.0001 || V.Y < -0.0001 || V.Z < -0.0001)
                {
                    flg = false;
                    return Vector3.Zero;
                }
            }
            flg = true;
            return ret;
        }
    }

}
