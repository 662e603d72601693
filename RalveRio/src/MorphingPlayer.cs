using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;


namespace RalveRio
{
    /// <summary>
    /// Blends every mesh's vertex positions and normals from the current pose toward a new target,
    /// one step per PlayMorph call, and writes the result back into each mesh's vertex buffer.
    /// </summary>
    public class MorphingPlayer
    {
        float currentWeight;//現在のウエイト値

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
            if (morph != null && Morph != morph && !change && currentWeight <= 0) 
            {
                fweight = weight;
                change = true;
                currentWeight = 0f;
                curMorph = morph;
            }

             if (change)
             {
                 
                if (curMorph != null)
                {
                    // The weight grows by the captured step on each call and stops at 1; with a
                    // step of 0.25 the blend passes 0.25, 0.5, 0.75 and finishes at 1.0.
                    currentWeight = Math.Min(currentWeight + fweight, 1f);
                    int index = 0;
                    foreach (ModelMesh mesh in mmodel.Meshes)
                    {
                        
                        byte[] vertexData = new byte[mesh.VertexBuffer.SizeInBytes];
                        mesh.VertexBuffer.GetData(vertexData);

                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {

                            Vector3[] position = new Vector3[part.NumVertices];
                            Vector3[] normal = new Vector3[part.NumVertices];

                            // The index counts parts across the whole model, as MorphTarget keys them.
                            List<Vector3> morphingPV = Morph.vertexPosition[index];
                            List<Vector3> curPV = curMorph.vertexPosition[index];

                            List<Vector3> morphingNV = Morph.vertexNormal[index];
                            List<Vector3> curNV = curMorph.vertexNormal[index];

                            for (int ii = 0; ii < position.Length; ii++)
                            {
                                position[ii] = (1 - currentWeight) * morphingPV[ii] + currentWeight * curPV[ii];
                                normal[ii] = (1 - currentWeight) * morphingNV[ii] + currentWeight * curNV[ii];
                            }

                            foreach (VertexElement vert in part.VertexDeclaration.GetVertexElements())
                            {

                                // The first Vector3 position and normal elements are rewritten.
                                Vector3[] values = vert.VertexElementUsage == VertexElementUsage.Position ? position : normal;
                                if ((vert.VertexElementUsage == VertexElementUsage.Position || vert.VertexElementUsage == VertexElementUsage.Normal) && vert.VertexElementFormat == VertexElementFormat.Vector3 && vert.UsageIndex == 0)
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
                                        Array.Copy(BitConverter.GetBytes(values[count].X), 0, vertexData, k, sizeof(float));
                                        Array.Copy(BitConverter.GetBytes(values[count].Y), 0, vertexData, k + 4, sizeof(float));
                                        Array.Copy(BitConverter.GetBytes(values[count].Z), 0, vertexData, k + 8, sizeof(float));
                                        count++;
                                        k += part.VertexStride;

                                    }
                                }
                            }                            
                            index++;
                        }

                        mesh.VertexBuffer.SetData(vertexData);
                    }
                }
            
                // The step that reaches 1 draws the target, which becomes the new base pose.
                if (currentWeight >= 1)//変化終了で、再生モードへ
                {
                    Morph = curMorph;
                    currentWeight = 0f;
                    change = false;
                }
            }
        }
    }
}
