/*
 * Copies each model part's vertex positions and normals out of the mesh vertex buffers into lists.
 * Both passes walk the meshes and their parts in the same order and read each mesh buffer as
 * bytes. For each part they find the Vector3 element of the wanted usage with usage index 0 and
 * step through the part's vertices by its stride. A part whose declaration lacks that element
 * still gets an entry, holding an empty list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace RalveRio
{
    public class MorphTarget
    {
        /// <summary>
        /// Positions per part, in the part's vertex order.
        /// </summary>
        public Dictionary<int, List<Vector3>> vertexPosition;
        /// <summary>
        /// Normals per part, under the same keys as vertexPosition.
        /// </summary>
        public Dictionary<int, List<Vector3>> vertexNormal;

        public MorphTarget(Model model)
        {
            // Both dictionaries are keyed by one part number counted across the whole model.
            this.vertexPosition = this.setMorphTerget(model);
            this.vertexNormal = this.setMorphTergetN(model);
        }

        /// <summary>
        /// Part numbers keep counting across meshes: two parts in the first mesh and one in the
        /// second give keys 0, 1 and 2.
        /// </summary>
        private Dictionary<int, List<Vector3>> setMorphTerget(Model model)
        {
            Dictionary<int, List<Vector3>> mDic = new Dictionary<int, List<Vector3>>();
            int partNum = 0;

            foreach (ModelMesh mesh in model.Meshes)
            {
                // The whole buffer is copied once per mesh and shared by all its parts.
                byte[] vertexData = new byte[mesh.VertexBuffer.SizeInBytes];
                mesh.VertexBuffer.GetData(vertexData);

                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    List<Vector3> positionList = new List<Vector3>();

                    foreach (VertexElement vertexElement in part.VertexDeclaration.GetVertexElements())
                    {

                        if (vertexElement.VertexElementUsage == VertexElementUsage.Position && vertexElement.VertexElementFormat == VertexElementFormat.Vector3 && vertexElement.UsageIndex == 0)
                        {

                            // Byte position of the first vertex's value: the part's stream offset
                            // plus the element's offset inside one vertex.
                            int offset = part.StreamOffset + vertexElement.Offset;
                            // Example: start 12, three vertices and stride 32 give reads at 12, 44
                            // and 76, with a limit of 108.
                            int offsetMax = offset + part.NumVertices * part.VertexStride;

                            while (offset < offsetMax)
                            {
                                Vector3 pos;

                                // The three floats sit 4 bytes apart; BitConverter reads them in
                                // the machine's byte order.
                                pos.X = BitConverter.ToSingle(vertexData, offset + 0);
                                pos.Y = BitConverter.ToSingle(vertexData, offset + 4);
                                pos.Z = BitConverter.ToSingle(vertexData, offset + 8);

                                positionList.Add(pos);
                                offset += part.VertexStride;
                            }
                        }


                    }
                    // Added even when no element matched, so every part has a key.
                    mDic.Add(partNum, positionList);
                    partNum++;
                }
            }

            return mDic;
        }

 
        /// <summary>
        /// Same walk as setMorphTerget but for the Normal element.
        /// </summary>
        private Dictionary<int, List<Vector3>> setMorphTergetN(Model model)
        {
            Dictionary<int, List<Vector3>> mDic = new Dictionary<int, List<Vector3>>();
            int partNum = 0;

            foreach (ModelMesh mesh in model.Meshes)
            {
                byte[] vertexData = new byte[mesh.VertexBuffer.SizeInBytes];
                mesh.VertexBuffer.GetData(vertexData);

                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    List<Vector3> normalList = new List<Vector3>();

                    foreach (VertexElement vertexElement in part.VertexDeclaration.GetVertexElements())
                    {

                        if (vertexElement.VertexElementUsage == VertexElementUsage.Normal && vertexElement.VertexElementFormat == VertexElementFormat.Vector3 && vertexElement.UsageIndex == 0)
                        {

                            int offset = part.StreamOffset + vertexElement.Offset;
                            int offsetMax = offset + part.NumVertices * part.VertexStride;
                                    
                            while (offset < offsetMax)
                            {
                                Vector3 pos;

                                pos.X = BitConverter.ToSingle(vertexData, offset + 0);
                                pos.Y = BitConverter.ToSingle(vertexData, offset + 4);
                                pos.Z = BitConverter.ToSingle(vertexData, offset + 8);

                                normalList.Add(pos);
                                offset += part.VertexStride;
                            }
                        }


                    }
                    mDic.Add(partNum, normalList);
                    partNum++;
                }
            }

            return mDic;
        }
    }
}
