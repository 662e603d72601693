/*
 * Builds collision data for a loaded XNA model and answers hit queries against it. The constructor
 * passes each mesh, with the model's absolute bone transforms, to ModelMeshCol and gathers a
 * merged sphere and box for the whole model plus one OBB per mesh. The sphere-based CheckCollision
 * overloads narrow a query in stages: the other model's sphere, then its mesh boxes, then its part
 * boxes, and finally a segment test against that part's triangles through GetLandHeight and
 * IntersectTriangle. The QuadTree and OctTree overloads instead turn a position into a Morton cell
 * number and test only that cell's triangles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RalveRio{
    /// <summary>
    /// コリジョンモデルのクラス
    /// </summary>
    public class CollisionModel {

        public BoundingSphere bs;//モデル全体のバウンディングスフィア
        public BoundingBox bb;//モデル全体の境界ボックス
        public OrientedBoundingBox[] obb;//オブジェクト指向バウンディングボックス
        /// <summary>
        /// One entry per model mesh, in model order; index i here matches obb[i].
        /// </summary>
        public ModelMeshCol[] modelMeshCol; 
        /// <summary>
        /// Written by the sphere-based CheckCollision overloads: true when the caller's sphere
        /// touches the other model's whole-model sphere.
        /// </summary>
        public bool hitflg;
        /// <summary>
        /// Filled once in the constructor and handed to every ModelMeshCol, which places the
        /// vertices with it.
        /// </summary>
        private Matrix[] transforms;
      
        public CollisionModel(Model model) {
          //データ領域の確保
            modelMeshCol = new ModelMeshCol[model.Meshes.Count];
            // Sized by mesh count, so obb[i] and modelMeshCol[i] describe the same mesh.
            obb = new OrientedBoundingBox[model.Meshes.Count];

            transforms = new Matrix[model.Bones.Count];
            // Each bone gets its transform relative to the model root, so parts on child bones
            // land in model space.
            model.CopyAbsoluteBoneTransformsTo(transforms);

            for (int i = 0; i < model.Meshes.Count; i++) {
                // Recreated per mesh so each OBB is fitted only to that mesh's own vertices.
                List<Vector3> points = new List<Vector3>();
              
                modelMeshCol[i] = new ModelMeshCol(model.Meshes[i], transforms);

                // Each mesh's collision sphere, placed by the bone transforms, is merged into the
                // running total, which starts as mesh 0's.
                bs = BoundingSphere.CreateMerged(i == 0 ? modelMeshCol[0].bs : bs, modelMeshCol[i].bs);

                // Kept only for the merge below and dropped after each mesh.
                BoundingBox[] meshBB = new BoundingBox[modelMeshCol[i].meshPartCol.Length];

                for(int j=0;j< modelMeshCol[i].meshPartCol.Length;++j) {
                    meshBB[j] =  modelMeshCol[i].meshPartCol[j].bb;
                    // bb is seeded from the first part's box, so it holds only the parts.
                    bb = BoundingBox.CreateMerged(i == 0 && j == 0 ? meshBB[0] : bb, meshBB[j]);

                    for (int k = 0; k < modelMeshCol[i].meshPartCol[j].vertexPosition.Length; ++k) {
                        points.Add(modelMeshCol[i].meshPartCol[j].vertexPosition[k]);

                    }

                 }

                // Every part's vertex positions of mesh i go into Jacobi.CreateOBB as one point
                // cloud.
                obb[i] = Jacobi.CreateOBB(points);
                
            }

        }

        /// <summary>
        /// Flattens the triangles of all meshes and parts into one array, mesh by mesh and part by
        /// part, in stored order.
        /// </summary>
        public Triangle[] GetModelTriangle(){

            List<Triangle> tris = new List<Triangle>();

            for (int i = 0; i < modelMeshCol.Length; ++i) {
                for (int j = 0; j < modelMeshCol[i].meshPartCol.Length; ++j) {
                    for(int k = 0;k<modelMeshCol[i].meshPartCol[j].tri.Length;++k)
                        tris.Add(modelMeshCol[i].meshPartCol[j].tri[k]);

                }
            }

            return tris.ToArray();

        }

        /// <summary>
        /// modelBS is the caller's sphere and collisionModel the model being hit. Pos is the
        /// segment start and colDir its end point, not a direction. The hit flags written along the
        /// way are stored on collisionModel's meshes and parts, while hitflg is stored on this
        /// instance.
        /// </summary>
        public bool CheckCollision(BoundingSphere modelBS, CollisionModel collisionModel, Vector3 Pos, Vector3 colDir, out Vector3 Position,out Vector3 Normal) {

            bool colflg = false;
   
            Position = Pos;
            Normal = Vector3.Zero;

            // Broad phase: if the whole-model spheres miss, no mesh or triangle is examined and
            // the result stays false with Position = Pos.
            hitflg = modelBS.Intersects(collisionModel.bs);

                //モデルの𦙩交判定
            if (hitflg) {
                    //頂点と頂点の情報を手に入れる
                for (int i = 0; i < collisionModel.modelMeshCol.Length && !colflg; ++i) {//モデルメッシュ当たり判定
                   
                    // Per-mesh box test, so meshes away from the sphere skip their parts.
                    collisionModel.modelMeshCol[i].hitflg1 = modelBS.Intersects(collisionModel.modelMeshCol[i].bb);
                
                    if (collisionModel.modelMeshCol[i].hitflg1) {
                                       
                        for (int j = 0; j < collisionModel.modelMeshCol[i].meshPartCol.Length; ++j) {//モデルメッシュパーツ当たり判定
                            collisionModel.modelMeshCol[i].meshPartCol[j].hitflg = modelBS.Intersects(collisionModel.modelMeshCol[i].meshPartCol[j].bb);
                            if (collisionModel.modelMeshCol[i].meshPartCol[j].hitflg) {
                                // Only parts whose box touches the sphere have their triangles
                                // tested; the first part with an accepted hit ends both loops.
                                Position = GetLandHeight(Pos,colDir,collisionModel.modelMeshCol[i].meshPartCol[j].tri, out Normal, out colflg);

                                if(colflg)break;
                            }
                        }
                    }

                }

            }
            return colflg;
        }

        /// <summary>
        /// Same staged search as the overload above; it also returns the material colours of the
        /// part whose triangles were hit.
        /// </summary>
        public bool CheckCollision(BoundingSphere modelBS, CollisionModel collisionModel, Vector3 Pos, Vector3 colDir, out Vector3 Position, out Vector3 Normal,out MaterialColors matCol) {

            bool colflg = false;

            Position = Pos;
            Normal = Vector3.Zero;

            // Stays a default MaterialColors unless a hit is found.
            matCol = new MaterialColors();

            hitflg = modelBS.Intersects(collisionModel.bs);

            //モデルの𦙩交判定
            if (hitflg) {
                //頂点と頂点の情報を手に入れる
                for (int i = 0; i < collisionModel.modelMeshCol.Length && !colflg; ++i) {//モデルメッシュ当たり判定

                    collisionModel.modelMeshCol[i].hitflg1 = modelBS.Intersects(collisionModel.modelMeshCol[i].bb);

                    if (collisionModel.modelMeshCol[i].hitflg1) {

                        for (int j = 0; j < collisionModel.modelMeshCol[i].meshPartCol.Length; ++j) {//モデルメッシュパーツ当たり判定
                            collisionModel.modelMeshCol[i].meshPartCol[j].hitflg = modelBS.Intersects(collisionModel.modelMeshCol[i].meshPartCol[j].bb);
                            if (collisionModel.modelMeshCol[i].meshPartCol[j].hitflg) {
                                Position = GetLandHeight(Pos, colDir, collisionModel.modelMeshCol[i].meshPartCol[j].tri, out Normal, out colflg);

                                if (colflg) {
                                    // Taken from the part, so every triangle in one part reports
                                    // the same colours.
                                    matCol = collisionModel.modelMeshCol[i].meshPartCol[j].matCol;
                                    break;
                                }
                            }
                        }
                    }

                }

            }
            return colflg;
        }

        /// <summary>
        /// Picks one quad-tree cell from Pos's X and Z and tests only its triangles. Position is
        /// ref and is left untouched when Pos is outside the tree. cellIndex is computed before the
        /// bounds test, so it is filled in even when Pos is outside.
        /// </summary>
        public bool CheckCollision(QuadTree quadTree,Vector3 Pos, Vector3 colDir, ref Vector3 Position, out Vector3 Normal,out MaterialColors matCol, out int cellIndex) {

            bool colflg = false;

            Normal = Vector3.Zero;
            cellIndex = -1;

            matCol = new MaterialColors();

            // The cell column is the offset from the tree's minimum divided by the cell width. For
            // example Min.X = 0, uX = 10 and Pos.X = 25 give indexX = 2; with indexZ = 0 the
            // Morton number is 4.
            int indexX = (int)((Pos.X - quadTree.QuadBox.Min.X) / quadTree.uX);
            int indexZ = (int)((Pos.Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);

            cellIndex = Get2DMortonNumber(indexX, indexZ);

            // Strict bounds on X and Z only; Y is not checked, so a position above or below the
            // tree still uses the cell under it.
            if((quadTree.QuadBox.Min.X < Pos.X && quadTree.QuadBox.Max.X > Pos.X) && (quadTree.QuadBox.Min.Z < Pos.Z && quadTree.QuadBox.Max.Z > Pos.Z)) {
          
               // The list-based GetLandHeight returns Pos when nothing is hit, so a miss inside
               // the tree leaves Position equal to Pos.
               Position = GetLandHeight(Pos, colDir, quadTree.ChildrenNode[cellIndex].triangles, out Normal, out matCol, out colflg);               
           }
               
            
            return colflg;
        }

        /// <summary>
        /// colPos chooses the octree cell, while Pos and colDir give the segment tested against
        /// that cell's triangles, so the cell can be looked up at a different point from the
        /// segment.
        /// </summary>
        public bool CheckCollision(OctTree octTree, Vector3 colPos, Vector3 Pos, Vector3 colDir, ref Vector3 Position, out Vector3 Normal, out MaterialColors matCol, out int cellIndex) {

            bool colflg = false;

            Normal = Vector3.Zero;
            cellIndex = -1;

                       
            Vector3 CheckPos = colPos;

            matCol = new MaterialColors();

            int indexX = (int)((CheckPos.X - octTree.OctBox.Min.X) / octTree.uX);
            int indexY = (int)((CheckPos.Y - octTree.OctBox.Min.Y) / octTree.uY);
            int indexZ = (int)((CheckPos.Z - octTree.OctBox.Min.Z) / octTree.uZ);

            cellIndex = Get3DMortonNumber(indexX, indexY, indexZ);

            // The point must lie strictly inside the tree on all three axes and the Morton number
            // must index an existing child before any triangle is tested.
            if ((octTree.OctBox.Min.X < CheckPos.X && octTree.OctBox.Max.X > CheckPos.X) && (octTree.OctBox.Min.Z < CheckPos.Z && octTree.OctBox.Max.Z > CheckPos.Z) &&
                (octTree.OctBox.Min.Y < CheckPos.Y && octTree.OctBox.Max.Y > CheckPos.Y) && (cellIndex >= 0 &&cellIndex < octTree.ChildrenNode.Count)) {

                Position = GetLandHeight(Pos, colDir, octTree.ChildrenNode[cellIndex].triangles, out Normal, out matCol, out colflg);
            }
            

            return colflg;
        }
        //テスト用
        bool CheckCollision(OctTree octTree, Vector3 Pos, Vector3 colDir, ref Vector3 Position, out Vector3 Normal, out MaterialColors matCol, out int cellIndex) {
            

            // Unlike the public octree overload, Pos serves both to choose the cell and to start
            // the segment, and the bounds test is inclusive.
            bool colflg = false;

            Normal = Vector3.Zero;
            cellIndex = -1;


            Vector3 CheckPos = Pos;
            float y = CheckPos.Y;

            matCol = new MaterialColors();

            if (CheckPos.Y >= octTree.OctBox.Max.Y) {
                y = octTree.OctBox.Max.Y;
            }
            if (CheckPos.Y <= octTree.OctBox.Min.Y) {
                y = octTree.OctBox.Min.Y;
            }
            else {
                y = CheckPos.Y;
            }

            int indexX = (int)((CheckPos.X - octTree.OctBox.Min.X) / octTree.uX);
            int indexY = (int)((y - octTree.OctBox.Min.Y) / octTree.uY);
            int indexZ = (int)((CheckPos.Z - octTree.OctBox.Min.Z) / octTree.uZ);

            cellIndex = Get3DMortonNumber(indexX, indexY, indexZ);

            if ((octTree.OctBox.Min.X <= CheckPos.X && octTree.OctBox.Max.X >= CheckPos.X) && (octTree.OctBox.Min.Z <= CheckPos.Z && octTree.OctBox.Max.Z >= CheckPos.Z) &&
                (octTree.OctBox.Min.Y <= CheckPos.Y && octTree.OctBox.Max.Y >= CheckPos.Y) && (cellIndex >= 0 &&cellIndex <= octTree.ChildrenNode.Count)) {

                Position = GetLandHeight(Pos, colDir, octTree.ChildrenNode[cellIndex].triangles, out Normal, out matCol, out colflg);
            }
            return colflg;
        }

        /// <summary>
        /// Returns the Morton number of the quad-tree cell under Pos with no bounds check, so a
        /// position outside the tree can give an index of a cell that does not exist.
        /// </summary>
        public int CheckCellIndex(QuadTree quadTree, Vector3 Pos) {

            int indexX = (int)((Pos.X - quadTree.QuadBox.Min.X) / quadTree.uX);
            int indexZ = (int)((Pos.Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);

            return Get2DMortonNumber(indexX, indexZ);
        }

        /// <summary>
        /// Returns the octree cell containing Pos, falling back to cell 0 whenever the Morton
        /// number is not below the child count.
        /// </summary>
        public int CheckCellIndex(OctTree octTree, Vector3 Pos) {

            int cellIndex = -1;

            float y;

            if (Pos.Y >= octTree.OctBox.Max.Y) {
                // A point at or above the top is moved to the middle of the top layer so it maps
                // to that layer rather than one past it. With Min.Y = 0, Max.Y = 100, uY = 25 and
                // Pos.Y = 120, y becomes 87.5 and indexY is 3.
                y = octTree.OctBox.Max.Y - octTree.uY * 0.5f;
            }
            else {
                y = Pos.Y;
            }

            int indexX = (int)((Pos.X - octTree.OctBox.Min.X) / octTree.uX);
            int indexY = (int)((y - octTree.OctBox.Min.Y) / octTree.uY);
            int indexZ = (int)((Pos.Z - octTree.OctBox.Min.Z) / octTree.uZ);

            cellIndex = Get3DMortonNumber(indexX, indexY, indexZ);
            if (cellIndex < octTree.ChildrenNode.Count)
                return cellIndex;

            return 0;
        }

        /// <summary>
        /// Returns the cells under the box's four XZ corners, ordered (max X, max Z), (max X, min
        /// Z), (min X, max Z), (min X, min Z). A box inside one cell yields the same number four
        /// times.
        /// </summary>
        public int[] CheckCellIndex(QuadTree quadTree, BoundingBox bb) {

            int[] cellIndex = new int[4];
            // A box reaching past the tree's edge counts in the edge cells.
            bb = quadTree.ClampToCells(bb);

            int indexX = (int)((bb.Max.X - quadTree.QuadBox.Min.X) / quadTree.uX);
            int indexZ = (int)((bb.Max.Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);

            cellIndex[0] = Get2DMortonNumber(indexX, indexZ);

            indexX = (int)((bb.Max.X - quadTree.QuadBox.Min.X) / quadTree.uX);
            indexZ = (int)((bb.Min.Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);

            cellIndex[1] = Get2DMortonNumber(indexX, indexZ);

            indexX = (int)((bb.Min.X - quadTree.QuadBox.Min.X) / quadTree.uX);
            indexZ = (int)((bb.Max.Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);

            cellIndex[2] = Get2DMortonNumber(indexX, indexZ);

            indexX = (int)((bb.Min.X - quadTree.QuadBox.Min.X) / quadTree.uX);
            indexZ = (int)((bb.Min.Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);

            cellIndex[3] = Get2DMortonNumber(indexX, indexZ);

            return cellIndex;
        }

        /// <summary>
        /// Merges the boxes of the cells under the clamped box's four XZ corners into one box
        /// covering them.
        /// </summary>
        public BoundingBox GetCellsBox(QuadTree quadTree, BoundingBox bb) {

            int[] cellI = new int[4];
            // A box reaching past the tree's edge counts in the edge cells.
            bb = quadTree.ClampToCells(bb);

            // In XNA corner order, cor[4] is (min X, min Z), cor[0] is (min X, max Z), cor[5] is
            // (max X, min Z) and cor[1] is (max X, max Z); the Y of each corner is not used.
            Vector3[] cor = bb.GetCorners();

            int indexX = (int)((cor[4].X - quadTree.QuadBox.Min.X) / quadTree.uX);
            int indexZ = (int)((cor[4].Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);

            cellI[0] = Get2DMortonNumber(indexX, indexZ);

            indexX = (int)((cor[0].X - quadTree.QuadBox.Min.X) / quadTree.uX);
            indexZ = (int)((cor[0].Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);

            cellI[1] = Get2DMortonNumber(indexX, indexZ);

            indexX = (int)((cor[5].X - quadTree.QuadBox.Min.X) / quadTree.uX);
            indexZ = (int)((cor[5].Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);

            cellI[2] = Get2DMortonNumber(indexX, indexZ);

            indexX = (int)((cor[1].X - quadTree.QuadBox.Min.X) / quadTree.uX);
            indexZ = (int)((cor[1].Z - quadTree.QuadBox.Min.Z) / quadTree.uZ);

            cellI[3] = Get2DMortonNumber(indexX, indexZ);

            BoundingBox[] cellBox = new BoundingBox[4];

            cellBox[0] = quadTree.ChildrenNode[cellI[0]].bb;
            cellBox[1] = quadTree.ChildrenNode[cellI[1]].bb;
            cellBox[2] = quadTree.ChildrenNode[cellI[2]].bb;
            cellBox[3] = quadTree.ChildrenNode[cellI[3]].bb;


            BoundingBox retB = cellBox[0];

            // Starting from cellBox[0] and merging it again leaves the result unchanged; the loop
            // adds the other three cells.
            for (int i = 0; i < 4; ++i) {
                retB = BoundingBox.CreateMerged(retB, cellBox[i]);
            }

            return retB;
        }

        /// <summary>
        /// Merges the boxes of the octree cells under each of the box's eight corners. Corners not
        /// strictly inside the tree are skipped; when none is inside, cell 0's box is returned.
        /// </summary>
        public BoundingBox GetCellsBox(OctTree octTree, BoundingBox bb) {

            int[] cellI = new int[8];
            List<BoundingBox> cellBox = new List<BoundingBox>();

            Vector3[] cor = bb.GetCorners();


            for (int i = 0; i < 8; ++i) {
                int indexX = (int)((cor[i].X - octTree.OctBox.Min.X) / octTree.uX);
                int indexY = (int)((cor[i].Y - octTree.OctBox.Min.Y) / octTree.uY);
                int indexZ = (int)((cor[i].Z - octTree.OctBox.Min.Z) / octTree.uZ);

                cellI[i] = Get3DMortonNumber(indexX, indexY, indexZ);

                if ((octTree.OctBox.Min.X < cor[i].X && octTree.OctBox.Max.X > cor[i].X) &&
                    (octTree.OctBox.Min.Z < cor[i].Z && octTree.OctBox.Max.Z > cor[i].Z) &&
                    (octTree.OctBox.Min.Y < cor[i].Y && octTree.OctBox.Max.Y > cor[i].Y)) {

                    cellBox.Add(octTree.ChildrenNode[cellI[i]].bb);
                }

            }

      
            if (cellBox.Count > 0) {

                BoundingBox retBx = cellBox[0];

                for (int i = 0; i < cellBox.Count; ++i) {
                    retBx = BoundingBox.CreateMerged(retBx, cellBox[i]);
                }
                return retBx;
            }

            return octTree.ChildrenNode[0].bb;
        }
       
        /// <summary>
        /// Spreads the input's bits so bit k moves to bit 2k, leaving zeros between them. For
        /// example 3 (binary 11) becomes 5 (binary 0101).
        /// </summary>
        private uint BitSeparate32(int nn) {

            uint n = (uint)nn;

            n = (n | (n << 8)) & 0x00ff00ff;
            n = (n | (n << 4)) & 0x0f0f0f0f;
            n = (n | (n << 2)) & 0x33333333;
            return (n | (n << 1)) & 0x55555555;

        }

        /// <summary>
        /// Spreads bits for a 3D Morton number so bit k moves to bit 3k. For example 2 (binary 10)
        /// becomes 8 (binary 1000).
        /// </summary>
        private uint BitSeparateFor3D(int nn) {
            uint n = (uint)nn;
            n = (n | ((n << 8))) & 0xf00f;
            n = (n | ((n << 4))) & 0xc30c3;
            n = (n | ((n << 2))) & 0x249249;

            return n;
        }
      
        private int Get2DMortonNumber(int x,int y) {
            // X bits take the even positions and Y bits the odd ones. For (3, 1): 5 | (1 << 1) =
            // 7. The ushort cast keeps only the low 16 bits.
            uint answer = BitSeparate32(x) | (BitSeparate32(y) << 1);
            return (ushort)answer;
        }

        private int Get3DMortonNumber(int x, int y,int z) {
            // X, Y and Z bits take every third position with offsets 0, 1 and 2. For (1, 1, 1) the
            // result is 1 | 2 | 4 = 7, truncated to 16 bits like the 2D number.
            uint answer = BitSeparateFor3D(x) | (BitSeparateFor3D(y) << 1) | BitSeparateFor3D(z) << 2;
            return (ushort)answer;
        }

        /// <summary>
        /// Casts a ray from Pos along colDir, used as a direction and not normalized, through the
        /// given triangles. dist is the ray parameter, in units of colDir's length. On a miss,
        /// Position comes back as Vector3.Zero from GetLandHeight and Normal stays zero.
        /// </summary>
        public bool CheckCollision(Triangle[] triangle,Vector3 Pos,Vector3 colDir, out Vector3 Position, out Vector3 Normal,out float dist) {

            bool colflg = false;

            Position = Pos;
            Normal = Vector3.Zero;

            Vector3 dir = Vector3.Zero;

            bool tmp = false;
            dist = 0;

            GetLandHeight(Pos, colDir, triangle, out dist, out Position, out dir, out tmp);

            colflg =  tmp;

            if (colflg) {
                Normal = dir;
            }

            return colflg;
        }

        /// <summary>
        /// Reports the first triangle in array order that the ray hits, not the nearest. The hit
        /// point is rebuilt from the barycentric u and v.
        /// </summary>
        private void GetLandHeight(Vector3 pos, Vector3 eye, Triangle[] tri,
                                             out float t, out Vector3 position, out Vector3 normal, out bool flg) {

            position = Vector3.Zero;
            normal = Vector3.Zero;
            flg = false;
            t = 0;

                    float t1, u, v;
                    for (int i = 0; i < tri.Length; ++i) {
                        if (IntersectTriangle(pos, eye,
                                                    tri[i].pointA, tri[i].pointB, tri[i].pointC,
                                                    out t1, out u, out v)) {
                            Vector3 land = tri[i].pointA + (tri[i].pointB - tri[i].pointA) * u
                                                         + (tri[i].pointC - tri[i].pointA) * v;

                            // The normal's sign follows the triangle's winding, from the cross
                            // product of edges leaving pointB.
                            normal = Vector3.Cross(tri[i].pointA - tri[i].pointB,
                                                   tri[i].pointC - tri[i].pointB);
                            normal.Normalize();

                            position = land;
                            t = t1;
                            flg = true;
                        }
                        if (flg == true) {
                            break;
                        }

                    }
        }

        /// <summary>
        /// Treats Dir as the segment's end point and returns the nearest accepted hit on the
        /// segment, or Vector3.Zero when none is accepted.
        /// </summary>
        private Vector3 GetLandHeight(Vector3 Pos, Vector3 Dir, Triangle[] tri, out Vector3 normal, out bool flg) {

            normal = Vector3.Zero;
            Vector3 temp = Vector3.Zero;
            flg = false;
            float t1, u, v;

            // Normalized so that t1 from IntersectTriangle is a distance along the segment and can
            // be compared with r.
            Vector3 d = Dir - Pos;

            d.Normalize();

            float r = Vector3.Distance(Pos, Dir);

            float ref1 = 500000F;

            for (int i = 0; i < tri.Length; i++) {

                if (IntersectTriangle(Pos, d, tri[i].pointA, tri[i].pointB, tri[i].pointC, out t1, out u, out v)) {

                    // Hits beyond the end point are dropped. For Pos (0, 10, 0) and Dir (0, -10,
                    // 0), r is 20: a triangle at y = 0 (t1 = 10) is accepted, one at y = -15 (t1 =
                    // 25) is not.
                    if (t1 <= r) {
                        Vector3 land = tri[i].pointA + (tri[i].pointB - tri[i].pointA) * u + (tri[i].pointC - tri[i].pointA) * v;
                        // ref1 holds the distance of the current best hit, so a later triangle
                        // replaces it only if it is no farther.
                        if (Vector3.Distance(land, Pos) <= ref1) {
                            temp = land;
                            normal = Vector3.Cross(tri[i].pointA - tri[i].pointB, tri[i].pointC - tri[i].pointB);
                            normal.Normalize();
                        }
                        flg = true;
                    }
                    // ref1 is only tightened once a hit within the segment has been accepted.
                    if (flg)
                        ref1 = Vector3.Distance(temp, Pos);
                }
            }

            return temp;
        }

        /// <summary>
        /// Same nearest-hit segment search as the array overload, but over an octree or quad-tree
        /// cell's triangle list. It also returns the chosen triangle's material colours, and
        /// returns Pos itself when nothing is hit.
        /// </summary>
        private Vector3 GetLandHeight(Vector3 Pos, Vector3 Dir, List<AdvanceTriangle> tri, out Vector3 normal,out MaterialColors matcol, out bool flg) {

            normal = Vector3.Zero;
            Vector3 temp = Pos;
            flg = false;

            matcol = new MaterialColors();

            float t1, u, v;

            Vector3 d = Dir - Pos;

            d.Normalize();

            float r = Vector3.Distance(Pos, Dir);

            float ref1 = 500000F;

            for (int i = 0; i < tri.Count; i++) {

                if (IntersectTriangle(Pos, d, tri[i].pointA, tri[i].pointB, tri[i].pointC, out t1, out u, out v)) {
                    // Computed before the length test, unlike the array overload, but only used
                    // once t1 passes it.
                    Vector3 land = tri[i].pointA + (tri[i].pointB - tri[i].pointA) * u + (tri[i].pointC - tri[i].pointA) * v;
          
                    if (t1 <= r) {
                        if (Vector3.Distance(land, Pos) <= ref1) {
                            temp = land;
                            normal = Vector3.Cross(tri[i].pointA - tri[i].pointB, tri[i].pointC - tri[i].pointB);
                            normal.Normalize();
                            matcol = tri[i].matCol;
                        }
                        flg = true;
                    }

                    if (flg){
                        ref1 = Vector3.Distance(temp, Pos);
                    }
                    
                }
            }
            return temp;
        }

        /// <summary>
        /// Ray–triangle test using edge cross products: u and v are barycentric weights of vert1
        /// and vert2, and t is the distance along ray_direction.
        /// </summary>
        private bool IntersectTriangle(Vector3 ray_origin, Vector3 ray_direction, Vector3 vert0, Vector3 vert1, Vector3 vert2,
                                               out float t, out float u, out float v) {
            t = 0; u = 0; v = 0;

            // find vectors for two edges sharing vert0
            Vector3 edge1 = vert1 - vert0;
            Vector3 edge2 = vert2 - vert0;

            Vector3 tvec, pvec, qvec;
            float det;
            pvec = Vector3.Cross(ray_direction, edge2);

            // if determinant is near zero, ray lies in plane of triangle
            det = Vector3.Dot(edge1, pvec);

            // Only negative determinants pass, so a triangle is hit from one side only, as set by
            // its winding order; near-parallel rays are also rejected.
            if (det > -0.00001f) return false;

            float inv_det = 1.0f / det;
            // 三角形からレイ開始点までのベクトル
            tvec = ray_origin - vert0;

            // u パラメータのテスト（計算し、三角形に外れないか確認）
            u = Vector3.Dot(tvec, pvec) * inv_det;
            // The 0.001 margin lets hits just past an edge count, so a ray through an edge shared
            // by two triangles still hits one of them.
            if (u < -0.001f || u > 1.001f) return false;

            qvec = Vector3.Cross(tvec, edge1);

            // v パラメータのテスト
            v = Vector3.Dot(ray_direction, qvec) * inv_det;
            if (v < -0.001f || (u + v) > 1.001f) return false;

            // find t, r (rayscale)
            t = Vector3.Dot(edge2, qvec) * inv_det;

            // Hits at or behind the ray origin are rejected.
            if (t <= 0) return false;

            return true;
        }

        

        /// <summary>
        /// Intersects the segment p→q with the plane of triangle v and then runs an inside test.
        /// flg is set true only when an intersection point is returned.
        /// </summary>
        private Vector3 Judge_Line_Plane(Vector3 p, Vector3 q, Vector3[] v, ref bool flg) {
            Vector3 answer;
            Vector3 normal_n = v[1] - v[0];
            Vector3 Direction = v[2] - v[0];
            // 法線ベクトルを求める
            normal_n = Vector3.Cross(normal_n, Direction);

            flg = false;

            Vector3 subPQ = q - p;
            float val1 = (normal_n.X) * (v[0].X - p.X) + (normal_n.Y) * (v[0].Y - p.Y) + (normal_n.Z) * (v[0].Z - p.Z);
            // 内積をとる
            float val0 = Vector3.Dot(normal_n, subPQ);

            if (val0 == 0) { flg = false; return Vector3.Zero; }

            // Position along the segment, where 0 is p and 1 is q. For p = (0, 10, 0), q = (0,
            // -10, 0) and a triangle in the plane y = 0, r is 0.5 and the answer is the origin.
            float r = val1 / val0;       // 媒介変数
            // 交点が線分内にない
            if (r < 0 || r > 1) { flg = false; return Vector3.Zero; }

            answer = p + r * subPQ;// 交点を求める

            for (int i = 0; i < 3; i++) {
                Vector3 normal_n1 = v[((i + 1) == 3 ? 0 : (i + 1))] - v[i];
                Direction = answer - v[i];
                normal_n1 = Vector3.Cross(normal_n1, Direction);

                // Each edge's cross product is multiplied with the face normal component by
                // component, and a clearly negative component rejects the point.
                normal_n1.X = normal_n1.X * normal_n.X;
                normal_n1.Y = normal_n1.Y * normal_n.Y;
                normal_n1.Z = normal_n1.Z * normal_n.Z;
                if (normal_n1.X < -0.0001 || normal_n1.Y < -0.0001 || normal_n1.Z < -0.0001)
                    {flg = false; return Vector3.Zero;}
            }// 内外判定
            flg = true;
            return answer;// ３角形（面）上にあるので、これは交点
        }
    }
}
