using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;


namespace RalveRio
{
    /// <summary>
    /// Blends every mesh's vertex positions from the current pose toward a new target, one step per
    /// PlayMorph call, and writes the result back into each mesh's vertex buffer.
    /// </summary>
    public class MorphingPlayer
    {
        float abc;//現在のウエイト値

        MorphTarget Morph;//標準メッシュ
        MorphTarget curMorph;//切り替え後のメッシュ
        Model mmodel;//モデルデータ（基本となるメッシュは頂点座標データ、vertexBufferのみ）

        bool change;//読み込みモードから再生モードへの切り替え
        float fweight;//外部から供給されるウエイト値を一時的に保存する変数

        public MorphingPlayer(Model model)
        {
            mmodel = model;
            Morph = new MorphTarget(model);
            curMorph = new MorphTarget(model);
        }

        public void PlayMorph(MorphTarget morph, float weight)
        {
            // A new target is taken only when no blend is running, so a morph passed mid-blend is
            // ignored and the weight step stays the one captured at the start.
            if (morph != null && Morph != morph && !change && abc <= 0) 
            {
                fweight = weight;
                change = true;
                abc = 0f;
                curMorph = morph;
            }

             if (change)
             {
                 
                if (curMorph != null)
                {
                    // The weight grows by the captured step on each call; with a step of 0.25 the
                    // blend passes 0.25, 0.5, 0.75, 1.0 and finishes on the fifth call at 1.25.
                    abc += fweight;
                    foreach (ModelMesh mesh in mmodel.Meshes)
                    {
                        
                        int index = 0;
                        byte[] vertexData = new byte[mesh.VertexBuffer.SizeInBytes];
                        mesh.VertexBuffer.GetData(vertexData);

                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {

                            Vector3[] position = new Vector3[part.NumVertices];
                            Vector3[] normal = new Vector3[part.NumVertices];

                            // The index counts meshes, not parts, so every part of one mesh reads
                            // the same position and normal lists.
                            List<Vector3> morphingPV = Morph.vertexPosition[index];
                            List<Vector3> curPV = curMorph.vertexPosition[index];

                            List<Vector3> morphingNV = Morph.vertexNormal[index];
                            List<Vector3> curNV = curMorph.vertexNormal[index];

                            for (int ii = 0; ii < position.Length; ii++)
                            {
                                position[ii] = (1 - abc) * morphingPV[ii] + abc * curPV[ii];
                                normal[ii] = (1 - abc) * morphingNV[ii] + abc * curNV[ii];
                            }

                            foreach (VertexElement vert in part.VertexDeclaration.GetVertexElements())
                            {

                                // Only the first Vector3 position element is rewritten; blended
                                // normals are computed but never written to the buffer.
                                if (vert.VertexElementUsage == VertexElementUsage.Position && vert.VertexElementFormat == VertexElementFormat.Vector3 && vert.UsageIndex == 0)
                                {
                                    int k, kmax, count;
                                    k = part.StreamOffset + vert.Offset;
                                    // Walks one vertex per stride from the part's stream offset,
                                    // writing X, Y and Z as three 4-byte floats at the element's
                                    // offset.
                                    kmax = k + part.NumVertices * part.VertexStride;
                                    count = 0;
                                    while (k < kmax)
                                    {
                                        Array.Copy(BitConverter.GetBytes(position[count].X), 0, vertexData, k, sizeof(float));
                                        Array.Copy(BitConverter.GetBytes(position[count].Y), 0, vertexData, k + 4, sizeof(float));
                                        Array.Copy(BitConverter.GetBytes(position[count].Z), 0, vertexData, k + 8, sizeof(float));
                                        count++;
                                        k += part.VertexStride;

                                    }
                                }
                            }                            
                        }

                        mesh.VertexBuffer.SetData(vertexData);
                        index++;
                    }
                }
            
                // The step that pushes the weight past 1 is still drawn, so the last frame
                // extrapolates slightly beyond the target before it becomes the new base pose.
                if (abc > 1)//変化終了で、再生モードへ
                {
                    Morph = curMorph;
                    abc = 0f;
                    change = false;
                }
            }
        }
    }
}
