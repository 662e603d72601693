/*
 * Defines vertex structs whose VertexElements arrays describe their memory layout to the graphics
 * device. Each element offset must match the byte position of the matching field, so field order
 * and the offsets have to change together. ParticleVertex and VertexPosition also report their
 * stride: one from the marshalled struct size, the other from the element list. VertexPosition is
 * the type that MeshPartCol reads model positions into.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.Runtime.InteropServices;

namespace RalveRio
{
    /// <summary>
    /// パーティクル用の頂点（位置（2次元）、色、スケール、回転、深さ、コーナー番号）
    /// </summary>
    public struct ParticleVertex
    {
        /// <summary>
        /// Position takes bytes 0–7 and Color bytes 8–11, which matches the element offsets 0 and
        /// 8. The four floats follow from byte 12.
        /// </summary>
        public Vector2 Position;
        public Color Color;
        public float Scale; //スケール
        public float Rotation;  //回転
        public float Depth;  //深さ
        public float CornerIndex;

        /// <summary>
        /// The marshalled size of the fields, 28 bytes: the stride of VertexElements, where Scale,
        /// Rotation, Depth and CornerIndex are the one Vector4.
        /// </summary>
        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(ParticleVertex)); } }

        // VertexElements
        public static VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector2,
                VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 8, VertexElementFormat.Color,
                VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector4,
                VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }

    /// <summary>
    /// 位置（3次元）
    /// </summary>
    public struct VertexPosition
    {
        //位置（頂点データ）
        public Vector3 Position;

        /// <summary>
        /// Constructor.
        /// </summary>
        public VertexPosition(Vector3 position)
        {
            this.Position = position;
        }

        /// <summary>
        /// Gets the size of this vertex structure in bytes.
        /// </summary>
        public static int SizeInBytes
        {
            // This is computed from the element list rather than the struct, giving 12 bytes for
            // the single Vector3 on stream 0.
            get { return VertexDeclaration.GetVertexStrideSize(VertexElements, 0); }
        }

        /// <summary>
        /// VertexElement数
        /// </summary>
        public static readonly VertexElement[] VertexElements =
            new VertexElement[]
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3, 
                    VertexElementMethod.Default, VertexElementUsage.Position, 0),
            };
    }

    /// <summary>
    /// 位置（3次元）、法線、色、テクスチャ座標
    /// </summary>
    public struct VertexPositionNormalColorTexture
    {
        //位置（頂点データ）
        public Vector3 Position;
        //法線（シェーディング用）
        public Vector3 Normal;
        //色
        public Color Color;
        //テクスチャ座標
        public Vector2 TextureCoordinate;

        /// <summary>
        /// Constructor.
        /// </summary>
        public VertexPositionNormalColorTexture(Vector3 position, Vector3 normal, Color color, Vector2 textureCoordinate)
        {
            // The fields take 12, 12, 4 and 8 bytes, which matches the element offsets 0, 12, 24
            // and 28 and a 36-byte vertex.
            this.Position = position;
            this.Normal = normal;
            this.Color = color;
            this.TextureCoordinate = textureCoordinate;
        }

        /// <summary>
        /// VertexElement数
        /// </summary>
        public static readonly VertexElement[] VertexElements =
            new VertexElement[]
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3, 
                    VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, 12, VertexElementFormat.Vector3, 
                    VertexElementMethod.Default, VertexElementUsage.Normal, 0),
                new VertexElement(0, 24, VertexElementFormat.Color, 
                    VertexElementMethod.Default, VertexElementUsage.Color, 0),
                new VertexElement(0, 28, VertexElementFormat.Vector2, 
                    VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            };
    }

    /// <summary>
    /// 位置（3次元）、法線、色、テクスチャ座標、従法線（？）、接線（？）
    /// </summary>
    public struct VertexPositionNormalColorTextureBinormalTangent
    {
        //位置（頂点データ）
        public Vector3 Position;
        //法線（シェーディング用）
        public Vector3 Normal;
        //色
        public Color Color;
        //テクスチャ座標
        public Vector2 TextureCoordinate;
        //従法線？
        public Vector3 Binormal;
        //接線？
        public Vector3 Tangent;

        /// <summary>
        /// Constructor.
        /// </summary>
        public VertexPositionNormalColorTextureBinormalTangent(Vector3 position, Vector3 normal, Color color,
            Vector2 textureCoordinate, Vector3 binormal, Vector3 tangent)
        {
            // The Binormal and Tangent fields follow TextureCoordinate in the struct, which
            // matches offsets 36 and 48 and gives a 60-byte vertex. The order of assignment here
            // has no effect on the layout.
            this.Position = position;
            this.Normal = normal;
            this.Color = color;
            this.Binormal = binormal;
            this.Tangent = tangent;
            this.TextureCoordinate = textureCoordinate;
        }

        /// <summary>
        /// VertexElement数
        /// </summary>
        public static readonly VertexElement[] VertexElements =
            new VertexElement[]
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3, 
                    VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, 12, VertexElementFormat.Vector3, 
                    VertexElementMethod.Default, VertexElementUsage.Normal, 0),
                new VertexElement(0, 24, VertexElementFormat.Color, 
                    VertexElementMethod.Default, VertexElementUsage.Color, 0),
                new VertexElement(0, 28, VertexElementFormat.Vector2, 
                    VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement( 0, 36, VertexElementFormat.Vector3,
                    VertexElementMethod.Default, VertexElementUsage.Binormal, 0 ),
                new VertexElement( 0, 48, VertexElementFormat.Vector3,
                    VertexElementMethod.Default, VertexElementUsage.Tangent, 0 ),
            };
    }
}   // ROF:namespace RalveRio
