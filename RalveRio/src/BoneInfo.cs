/*
 * Groups one bone's data: its name and index, a list of vertex positions, and box, sphere and
 * oriented-box bounds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
namespace RalveRio
{
   public struct BoneInfo 
    {
        public string name;

        public int index;

        public List<Vector3> vertexList;

        internal BoundingBox boneBox;

        public BoundingSphere boneSph;

        public OrientedBoundingBox obb;
    }
}
