// Stand-in for the XNA Framework 3.1 (see README.md): written from the project's callers.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>A model as the content loader reads it: bones, meshes and a Tag.</summary>
    public class Model
    {
        internal Model(IList<ModelBone> bones, IList<ModelMesh> meshes, object tag)
        {
            Bones = new ModelBoneCollection(bones);
            Meshes = new ModelMeshCollection(meshes);
            Tag = tag;
        }

        public ModelBoneCollection Bones { get; private set; }

        public ModelMeshCollection Meshes { get; private set; }

        public object Tag { get; set; }

        /// <summary>Each bone's transform times its parent's absolute transform; parents come first.</summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            foreach (ModelBone bone in Bones)
                destinationBoneTransforms[bone.Index] = bone.Parent < 0
                    ? bone.Transform : bone.Transform * destinationBoneTransforms[bone.Parent];
        }
    }

    /// <summary>
    /// Unlike XNA's ModelBone, this one has no Name and keeps its parent as an index. A negative
    /// index marks a root.
    /// </summary>
    public sealed class ModelBone
    {
        internal readonly int Parent;
        internal readonly Matrix Transform;

        internal ModelBone(int index, int parent, Matrix transform)
        {
            Index = index;
            Parent = parent;
            Transform = transform;
        }

        public int Index { get; private set; }
    }

    /// <summary>
    /// There is no Draw method here, unlike XNA's ModelMesh.
    /// </summary>
    public sealed class ModelMesh
    {
        internal ModelMesh(ModelBone parentBone, IList<ModelMeshPart> parts, VertexBuffer vertexBuffer,
            IndexBuffer indexBuffer, BoundingSphere boundingSphere, object tag)
        {
            ParentBone = parentBone;
            MeshParts = new ModelMeshPartCollection(parts);
            VertexBuffer = vertexBuffer;
            IndexBuffer = indexBuffer;
            BoundingSphere = boundingSphere;
            Tag = tag;
        }

        public ModelBone ParentBone { get; private set; }
        public ModelMeshPartCollection MeshParts { get; private set; }
        public VertexBuffer VertexBuffer { get; private set; }
        public IndexBuffer IndexBuffer { get; private set; }
        public BoundingSphere BoundingSphere { get; private set; }
        public object Tag { get; set; }
    }

    /// <summary>The parts of a mesh share its buffers; BaseVertex is always 0.</summary>
    public sealed class ModelMeshPart
    {
        internal ModelMeshPart(Effect effect, VertexDeclaration vertexDeclaration, int streamOffset, int vertexStride,
            int numVertices, int startIndex, int primitiveCount)
        {
            Effect = effect;
            VertexDeclaration = vertexDeclaration;
            StreamOffset = streamOffset;
            VertexStride = vertexStride;
            NumVertices = numVertices;
            StartIndex = startIndex;
            PrimitiveCount = primitiveCount;
        }

        public Effect Effect { get; private set; }
        public VertexDeclaration VertexDeclaration { get; private set; }
        public int StreamOffset { get; private set; }
        public int VertexStride { get; private set; }
        public int BaseVertex { get { return 0; } }
        public int NumVertices { get; private set; }
        public int StartIndex { get; private set; }
        public int PrimitiveCount { get; private set; }
    }

    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> list) : base(list) { }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> list) : base(list) { }
    }

    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> list) : base(list) { }
    }
}
