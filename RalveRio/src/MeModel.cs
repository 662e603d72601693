/*
 * Builds collision and material data for one part of an XNA model, plus small data holders for
 * triangles, colors and animation keyframes. The MeshPartCol constructor reads the part's raw
 * vertex positions and turns its index list into triangles moved by the parent bone's matrix. It
 * then fits a sphere and a box around those triangle corners and copies the part's BasicEffect
 * colors. The sphere and box builders share the partPoint list, and only the box builder clears
 * it, so the constructor calls them in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace RalveRio
{
    /// <summary>
    /// メッシュパーツごとの当たり判定をもつインスタンスを格納する
    /// </summary>
    internal class MeshPartCol
    {
        #region フィールド

        //バウンディングスフィア
        public BoundingSphere bs;
        //バウンディングボックス
        public BoundingBox bb;
        //三角形ポリゴンデータを格納するインスタンス
        public Triangle[] tri;
        //当たり判定フラグ
        public bool hitflg;
        //三角ポリゴンでの当たり判定使用フラグ
        public bool triHitflg;
        //メッシュパーツ内の頂点
        public Vector3[] vertexPosition;
        //メッシュパーツのマテリアル
        public MaterialColors matCol;

        //メッシュパーツごとの当たり判定のポイント情報
        private List<Vector3> partPoint = new List<Vector3>();
        #endregion

        /// <summary>
        /// Order matters: triangles look up positions in vertexPosition, and both bounds are built
        /// from the transformed triangles. vertexPosition therefore stays in mesh-local space,
        /// while tri, bs and bb are in the space of the parent bone's entry in transforms.
        /// </summary>
        public MeshPartCol(ModelMesh mesh, ModelMeshPart meshPart, Matrix[] transforms)
        {
            //メッシュパーツ内頂点取得
            vertexPosition = getMeshVertex(mesh, meshPart, transforms);
            //メッシュパーツ内三角リスト取得
            tri = getMeshPartTriangle(mesh, meshPart, vertexPosition, transforms);
            //当たり用バウンディングスフィア取得
            bs = getMeshPartBS(tri);
            //当たり用バウンディングボックス取得
            bb = getMeshPartBB(tri);
            //マテリアル取得
            matCol = getMaterialColors(meshPart);
        }

        #region メソッド
        /// <summary>
        /// メッシュパーツ内の頂点取得
        /// </summary>
        private Vector3[] getMeshVertex(ModelMesh mesh, ModelMeshPart meshPart, Matrix[] trans)
        {
            // Sized for this part's vertices only, so no zero entries join its positions.
            VertexPosition[] vertices = new VertexPosition[meshPart.NumVertices];
            // The byte offset is StreamOffset + BaseVertex * VertexStride, and one VertexPosition
            // is read every VertexStride bytes. For example, with offset 0, BaseVertex 100 and
            // stride 32, the read starts at byte 3200 and takes the first 12 bytes of each 32-byte
            // vertex. The positions are only correct when position is the first element of the
            // model's vertex layout.
            mesh.VertexBuffer.GetData<VertexPosition>(meshPart.StreamOffset + meshPart.BaseVertex * meshPart.VertexStride, vertices, 0, meshPart.NumVertices, meshPart.VertexStride);

            Vector3[] positions = new Vector3[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                positions[i] = vertices[i].Position;
            }
            return positions;
        }

        /// <summary>
        /// メッシュパーツのマテリアル取得
        /// </summary>
        private MaterialColors getMaterialColors(ModelMeshPart meshPart)
        {
            // The cast throws InvalidCastException when the part's effect is not a BasicEffect, so
            // this path requires models drawn with BasicEffect.
            BasicEffect basicEffect = (BasicEffect)meshPart.Effect;
            MaterialColors colors = new MaterialColors();
            // The Color(Vector3) conversion maps 0..1 channels to bytes. The ambient value comes
            // from the effect's AmbientLightColor property.
            colors.Diffuse = new Color(basicEffect.DiffuseColor);
            colors.Ambient = new Color(basicEffect.AmbientLightColor);
            colors.Specular = new Color(basicEffect.SpecularColor);
            return colors;
        }

        /// <summary>
        /// メッシュパーツ内の三角ポリゴン情報取得
        /// </summary>
        private Triangle[] getMeshPartTriangle(ModelMesh mesh, ModelMeshPart meshPart, Vector3[] vertexPosition, Matrix[] trans)
        {
            // There is one Triangle per primitive, and the loops below consume three indices each,
            // so the part must be a triangle list.
            Triangle[] triangle = new Triangle[meshPart.PrimitiveCount];
            for (int i = 0; i < triangle.Length; i++)
            {
                triangle[i] = new Triangle();
            }

            // Every corner is moved by the parent bone's matrix from the caller's array, so that
            // array must be indexed by bone index.
            Matrix boneTransform = trans[mesh.ParentBone.Index];

            if (mesh.IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
            {
                short[] indices = new short[mesh.IndexBuffer.SizeInBytes / sizeof(short)];
                // The call reads PrimitiveCount*3 shorts, starting at byte StartIndex*2, into the
                // same positions of a buffer-sized array. For example, StartIndex 300 and
                // PrimitiveCount 50 fill indices[300..449], so indices[StartIndex + i] lines up
                // with the index buffer.
                mesh.IndexBuffer.GetData<short>(meshPart.StartIndex * sizeof(short), indices, meshPart.StartIndex, meshPart.PrimitiveCount * 3);
                int j = 0;

                //頂点データを三角に割り当てながら格納
                for (int i = 0; i < meshPart.PrimitiveCount * 3; i += 3)
                {
                    // Indices are used as offsets into vertexPosition without adding BaseVertex.
                    // This matches because getMeshVertex already starts its read at the part's first vertex.
                    triangle[j].pointA = Vector3.Transform(vertexPosition[indices[meshPart.StartIndex + i]], boneTransform);
                    triangle[j].pointB = Vector3.Transform(vertexPosition[indices[meshPart.StartIndex + i + 1]], boneTransform);
                    triangle[j].pointC = Vector3.Transform(vertexPosition[indices[meshPart.StartIndex + i + 2]], boneTransform);
                    j++;
                }
            }
            else if (mesh.IndexBuffer.IndexElementSize == IndexElementSize.ThirtyTwoBits)
            {
                int[] indices = new int[mesh.IndexBuffer.SizeInBytes / sizeof(int)];
                // The whole index buffer is read here, so indices[StartIndex + i] addresses the
                // part's indices directly without a byte offset.
                mesh.IndexBuffer.GetData(indices);

                int j = 0;
                //頂点データを三角に割り当てながら格納
                for (int i = 0; i < meshPart.PrimitiveCount * 3; i += 3)
                {
                    triangle[j].pointA = Vector3.Transform(vertexPosition[indices[meshPart.StartIndex + i]], boneTransform);
                    triangle[j].pointB = Vector3.Transform(vertexPosition[indices[meshPart.StartIndex + i + 1]], boneTransform);
                    triangle[j].pointC = Vector3.Transform(vertexPosition[indices[meshPart.StartIndex + i + 2]], boneTransform);
                    j++;
                }
            }
            return triangle;
        }

        /// <summary>
        /// 三角ポリゴンからバウンディングスフィアを作成
        /// </summary>
        private BoundingSphere getMeshPartBS(Triangle[] triangle)
        {
            // The corners are added to the shared partPoint list and are not cleared here, so
            // getMeshPartBB finds them still in the list.
            for (int i = 0; i < triangle.Length; i++)
            {
                partPoint.Add(triangle[i].pointA);
                partPoint.Add(triangle[i].pointB);
                partPoint.Add(triangle[i].pointC);
            }
            return BoundingSphere.CreateFromPoints(partPoint);
        }

        /// <summary>
        /// 三角ポリゴンからバウンディングボックスを作成
        /// </summary>
        private BoundingBox getMeshPartBB(Triangle[] triangle)
        {
            // The list already holds the sphere's points, so each corner now appears twice.
            // Duplicates do not change a min/max box. The Clear afterwards leaves partPoint empty
            // for any later use.
            for (int i = 0; i < triangle.Length; i++)
            {
                partPoint.Add(triangle[i].pointA);
                partPoint.Add(triangle[i].pointB);
                partPoint.Add(triangle[i].pointC);
            }
            BoundingBox box = BoundingBox.CreateFromPoints(partPoint);
            partPoint.Clear();
            return box;
        }
        #endregion
    }   // ROF:class MeshPartCol

    /// <summary>
    /// 3角ポリゴンのポイント情報を格納するインスタンス
    /// </summary>
    public class Triangle
    {
        public Vector3 pointA;
        public Vector3 pointB;
        public Vector3 pointC;
    }

    // 三角に感じを拡張したタイプ
    public class AdvanceTriangle
    {
        public Vector3 pointA;
        public Vector3 pointB;
        public Vector3 pointC;
        public MaterialColors matCol; //メッシュパーツのマテリアル（FBXからの情報のみ）
    }

    /// <summary>
    /// メッシュパーツの色情報
    /// </summary>
    public class MaterialColors
    {
        //拡散光
        public Color Diffuse;
        //周囲光
        public Color Ambient;
        //鏡面反射光
        public Color Specular;
    }

    /// <summary>
    /// Animation固有のデータ
    /// </summary>
    public class Keyframe
    {
        /// <summary>
        /// These values are set only in the constructor and exposed through get-only properties, so
        /// a Keyframe does not change once it is built.
        /// </summary>
        private int boneValue; //ボーン番号
        private TimeSpan timeValue; //時間
        private Matrix transformValue; //変換行列
        /// <summary>
        /// Constructs a new animation keyframe.
        /// </summary>
        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            boneValue = bone;
            timeValue = time;
            transformValue = transform;
        }

        /// <summary>
        /// Gets the index of the target bone that is animated by this keyframe.
        /// </summary>
        public int Bone
        {
            get { return boneValue; }
        }

        /// <summary>
        /// Gets the time offset from the start of the animation to this keyframe.
        /// </summary>
        public TimeSpan Time
        {
            get { return timeValue; }
        }

        /// <summary>
        /// Gets the bone transform for this keyframe.
        /// </summary>
        public Matrix Transform
        {
            get { return transformValue; }
        }
    }   // ROF:public class Keyframe
}   // ROF:namespace RalveRio
