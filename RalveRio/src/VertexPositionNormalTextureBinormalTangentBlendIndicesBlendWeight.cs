/*
 * Defines a vertex with position, normal, color, texture coordinate, binormal, tangent, blend
 * indices and blend weights, plus the XNA element table describing it. The struct's sequential
 * field layout and the offsets in VertexElements must agree, because the table tells the GPU where
 * each attribute sits in a vertex. SizeInBytes derives the stride from that table rather than
 * hard-coding it.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace RalveRio
{
    public struct VertexPositionNormalTextureBinormalTangentBlendIndicesBlendWeight
    {
        /// <summary>
        /// Field order and sizes (12, 12, 4, 8, 12, 12, 4, 16 bytes) must match VertexElements;
        /// moving or retyping a field requires updating the offsets.
        /// </summary>
        public Vector3 Position;
        public Vector3 Normal;
        public Color Color;
        public Vector2 TextureCoordinate;
        public Vector3 Binormal;
        public Vector3 Tangent;
        public Microsoft.Xna.Framework.Graphics.PackedVector.Byte4 BlendIndices;
        public Vector4 BlendWeight;
        public VertexPositionNormalTextureBinormalTangentBlendIndicesBlendWeight
            (Vector3 position, Vector3 normal, Color color, Vector2 textureCoordinate,
            Vector3 binormal, Vector3 tangent, Microsoft.Xna.Framework.Graphics.PackedVector.Byte4 blendIndices, Vector4 blendWeight)
        {
            this.Position = position;
            this.Normal = normal;
            this.Color = color;
            this.Binormal = binormal;
            this.Tangent = tangent;
            this.TextureCoordinate = textureCoordinate;
            this.BlendIndices = blendIndices;
            this.BlendWeight = blendWeight;
        }
        /// <summary>
        /// All elements use stream 0 and usage index 0. Each offset is the previous offset plus the
        /// previous element's size, for example Color at 24 is 4 bytes, so the texture coordinate
        /// starts at 28.
        /// </summary>
        public static readonly VertexElement[] VertexElements =
           new VertexElement[]
           {
              new VertexElement(0,0,VertexElementFormat.Vector3,VertexElementMethod.Default,VertexElementUsage.Position,0),
              new VertexElement(0,12,VertexElementFormat.Vector3,VertexElementMethod.Default,VertexElementUsage.Normal,0),
              new VertexElement(0,24,VertexElementFormat.Color,VertexElementMethod.Default,VertexElementUsage.Color,0),
              new VertexElement(0,28,VertexElementFormat.Vector2,VertexElementMethod.Default,VertexElementUsage.TextureCoordinate,0),
              new VertexElement(0,36,VertexElementFormat.Vector3,VertexElementMethod.Default,VertexElementUsage.Binormal,0),
              new VertexElement(0,48,VertexElementFormat.Vector3,VertexElementMethod.Default,VertexElementUsage.Tangent,0),
              new VertexElement(0,60,VertexElementFormat.Byte4,VertexElementMethod.Default,VertexElementUsage.BlendIndices,0),
              new VertexElement(0,64,VertexElementFormat.Vector4,VertexElementMethod.Default,VertexElementUsage.BlendWeight,0)
           };
        public static int SizeInBytes
        {
            // Computed from the table for stream 0: the last offset, 64, plus the Vector4's 16
            // bytes gives an 80-byte stride.
            get { return VertexDeclaration.GetVertexStrideSize(VertexElements, 0); }
        }
    }
}
