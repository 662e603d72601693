/*
 * Builds a light-space perspective shadow matrix around a set of points. A caller fills vecList
 * first: CalcPointsOfViewBolume replaces it with the world-space corners of a view frustum, and
 * the CheckIntersect overloads append the box corners of objects that are not fully outside a
 * frustum. SetLiSPSMParam stores the eye position and the view and light directions.
 * CalcLispMatrix then looks along the light, warps the points with a perspective along the view
 * direction as seen from the light, fits them into clip space, stores matView and matProj and
 * returns their product. It empties vecList before returning, so each new matrix needs the list
 * filled again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace RalveRio
{
    public class LiSPSM
    {
        /// <summary>
        /// Warp followed by the clip-space fit, written by CalcLispMatrix.
        /// </summary>
        public Matrix matProj;
        /// <summary>
        /// Light look-at from CalcLispMatrix, with the Y shift folded in.
        /// </summary>
        public Matrix matView;
        Vector3 vLightDir = Vector3.Zero;
        Vector3 vViewDir = Vector3.Zero;
        Vector3 vEyePos = Vector3.Zero;
        /// <summary>
        /// World-space points until CalcLispMatrix runs; CalcPointsOfViewBolume and CalcLispMatrix
        /// assign new list objects, so a reference kept from before goes stale.
        /// </summary>
        public List<Vector3> vecList = new List<Vector3>();
        /// <summary>
        /// Divides the Y shift in CalcLispMatrix; a larger value moves the points less.
        /// </summary>
        public float offset = 1.7f;

        /// <summary>
        /// When true, the view direction comes from the collected points, not from SetLiSPSMParam.
        /// </summary>
        public bool useNewVector = true;
        public LiSPSM()
        {
        }

        /// <summary>
        /// Sums the offsets from the eye to each point and normalizes, so farther points pull the
        /// direction more than near ones.
        /// </summary>
        Vector3 calcNewDir(List<Vector3> B)
        {
            Vector3 dir = Vector3.Zero;
            for (int i = 0; i < B.Count; i++)
            {
                dir += B[i] - vEyePos;
            }
            dir.Normalize();
            return dir;
        }

        /// <summary>
        /// Returns the part of pView perpendicular to pLight, normalized. Example: view (0,0,1) and
        /// light (0,-1,0) give pTemp (1,0,0) and up (0,0,1). A view parallel to the light gives a
        /// zero cross product and no direction.
        /// </summary>
        private Vector3 CalcUpVector(Vector3 pView, Vector3 pLight)
        {
            Vector3 vUp = Vector3.Zero;
            Vector3 pTemp = Vector3.Zero;
            pTemp = cross(pView, pLight);
            vUp = cross(pLight, pTemp);
            vUp.Normalize();
            return vUp;
        }

        /// <summary>
        /// Must run before CalcLispMatrix; vLightDir is used directly as the light's look
        /// direction.
        /// </summary>
        public void SetLiSPSMParam(Vector3 vEyePos, Vector3 vViewDir, Vector3 vLightDir)
        {
            this.vEyePos = vEyePos;
            this.vViewDir = vViewDir;
            this.vLightDir = vLightDir;
        }

        /// <summary>
        /// Maps the box so that X and Y land in -1..1 and Z lands in 0..1; any box axis of zero
        /// width divides by zero.
        /// </summary>
        Matrix ScaleMatrixToFit(Matrix pOut, Vector3 pMax, Vector3 pMin)
        {
            // Example: X from -2 to 6 gives M11 0.25 and M41 -0.5, so -2 maps to -1 and 6 maps to
            // 1.
            pOut.M11 = 2.0f / (pMax.X - pMin.X);
            pOut.M21 = 0.0f;
            pOut.M31 = 0.0f;
            pOut.M41 = -(pMax.X + pMin.X) / (pMax.X - pMin.X);

            pOut.M12 = 0.0f;
            pOut.M22 = 2.0f / (pMax.Y - pMin.Y);
            pOut.M32 = 0.0f;
            pOut.M42 = -(pMax.Y + pMin.Y) / (pMax.Y - pMin.Y);

            pOut.M13 = 0.0f;
            pOut.M23 = 0.0f;
            pOut.M33 = 1.0f / (pMax.Z - pMin.Z);
            // Example: Z from 2 to 6 gives M33 0.25 and M43 -0.5, so 2 maps to 0 and 6 maps to 1.
            pOut.M43 = -pMin.Z / (pMax.Z - pMin.Z);

            pOut.M14 = 0.0f;
            pOut.M24 = 0.0f;
            pOut.M34 = 0.0f;
            pOut.M44 = 1.0f;
            return pOut;
        }

        /// <summary>
        /// Needs vecList filled and SetLiSPSMParam called beforehand. Writes matView and matProj
        /// and leaves vecList empty.
        /// </summary>
        public Matrix CalcLispMatrix()
        {
            Vector3 vMax;

            Vector3 vMin = Vector3.Zero;
            vMax = Vector3.Zero;

            Vector3 vUp = Vector3.Zero;
            {
                Matrix matN = Matrix.Identity;
                {
                    Matrix matNZ = Matrix.Identity;


                    Vector3 viewDir = Vector3.Zero;

                    if (useNewVector == false)
                    {
                        viewDir = vViewDir;
                    }
                    else
                    {
                        viewDir = calcNewDir(vecList);
                    }
                    vUp = CalcUpVector(viewDir, vLightDir);

                    // XNA's look-at is right-handed, so in light space the light looks down -Z and
                    // vUp becomes +Y.
                    matView = Matrix.CreateLookAt(vEyePos, vEyePos + vLightDir, vUp);

                    // From here on, Y runs along the view direction as the light sees it.
                    this.vecList = TransformList(this.vecList, this.matView);

                    //明かりの視点に投影する
                    BoundingBox bb = BoundingBox.CreateFromPoints(this.vecList);
                    vMax = bb.Max;
                    vMin = bb.Min;


                    // Spread of the points along Y, the axis the warp acts on.
                    float _z_n = vMax.Y - vMin.Y;
                    // If the box starts above zero, this is its bottom plus a tenth of the spread;
                    // otherwise it is a quarter of the spread. Example: Y from 4 to 14 gives
                    // spread 10 and 5; Y from -2 to 8 gives 2.5.
                    float _z_f = vMin.Y > 0.0f ? vMin.Y + _z_n * 0.1f : _z_n * 0.25f;
                    // One spread beyond _z_f; with 5 and 10 this gives 15.
                    float _d = _z_f + _z_n;
                    // Never positive, because both branches above keep vMin.Y at or below _z_f;
                    // with Y from 4 to 14 it is -1.
                    float _z_w = vMin.Y - _z_f;

                    matN = Matrix.Identity;
                    // Row-vector perspective along Y: a point becomes (x, y*M22 + M42, -z) with w
                    // = y, so y from _z_f to _d maps to 0..1 after the divide. With 5 and 15, M22
                    // is 1.5 and M42 is -7.5: y 5 gives 0, and y 15 gives (22.5 - 7.5) / 15 = 1.
                    matN.M22 = _d / (_d - _z_f);
                    matN.M42 = -(_d * _z_f) / (_d - _z_f);
                    matN.M24 = 1f;
                    matN.M44 = 0f;
                    // Negating Z gives smaller depth to points nearer the light once the later fit
                    // maps min to 0 and max to 1.
                    matN.M33 = -1f;

                    matNZ = Matrix.Identity;
                    // Shifts Y by -_z_w / offset; with _z_w -1 and the default offset, the points
                    // rise by about 0.59.
                    matNZ.M42 = -_z_w / offset;
                    // Folding the shift into matView makes the returned matrix apply it in the
                    // same order as the points below.
                    matView *= matNZ;

                    // matNZ now shifts and then warps; the points are already in light view, so
                    // they need only this.
                    matNZ *= matN;

                    // TransformList divides by the shifted Y, so a point whose shifted Y is zero
                    // divides by zero.
                    this.vecList = TransformList(this.vecList, matNZ);

                    bb = BoundingBox.CreateFromPoints(this.vecList);
                    vMax = bb.Max;
                    vMin = bb.Min;
                }
                // Fits the warped points into clip space; the fit is applied after matN.
                this.matProj = this.ScaleMatrixToFit(this.matProj, vMax, vMin);

                this.matProj = matN * this.matProj;
            }

            // Same chain the points went through: look-at, shift, warp, fit.
            Matrix matWVP = matView * this.matProj;

            // Emptied so the next set of frustum and object corners starts fresh.
            this.vecList.Clear();

            return matWVP;

        }

        /// <summary>
        /// Adds the eight corners of the cube around each mesh's bounding sphere unless the frustum
        /// misses the sphere. Contains and Intersects add the same points, and the sphere is used
        /// as stored on the mesh.
        /// </summary>
        public void CheckIntersect(BoundingFrustum bf, Model model)
        {

            for (int i = 0; i < model.Meshes.Count; i++)
            {
                ModelMesh mesh = model.Meshes[i];

                switch (bf.Contains(mesh.BoundingSphere))
                {
                    case ContainmentType.Disjoint:
                        continue;
                    case ContainmentType.Contains:
                        {
                            // A sphere of radius 2 at the origin gives a cube from -2 to 2, with
                            // corners about 3.46 from the centre.
                            BoundingBox bb = BoundingBox.CreateFromSphere(mesh.BoundingSphere);
                            Vector3[] boundingArray = bb.GetCorners();
                            this.vecList.AddRange(boundingArray);

                        }
                        continue;
                    case ContainmentType.Intersects:
                        {
                            BoundingBox bb = BoundingBox.CreateFromSphere(mesh.BoundingSphere);
                            Vector3[] boundingArray = bb.GetCorners();
                            this.vecList.AddRange(boundingArray);
                        }
                        continue;
                }
            }
        }

        /// <summary>
        /// Like the Model overload, but takes each entry's own box in modelMeshCol, so no sphere
        /// conversion is needed.
        /// </summary>
        public void CheckIntersect(BoundingFrustum bf, CollisionModel model)
        {

            for (int i = 0; i < model.modelMeshCol.Length; i++)
            {
                ModelMeshCol mesh = model.modelMeshCol[i];

                switch (bf.Contains(mesh.bb))
                {
                    case ContainmentType.Contains:
                        {
                            BoundingBox bb2 = mesh.bb;
                            Vector3[] boundingArray = bb2.GetCorners();
                            this.vecList.AddRange(boundingArray);

                        }
                        continue;
                    case ContainmentType.Disjoint:
                        continue;
                    case ContainmentType.Intersects:
                        {
                            BoundingBox bb2 = mesh.bb;
                            Vector3[] boundingArray = bb2.GetCorners();
                            this.vecList.AddRange(boundingArray);
                        }
                        continue;
                }
            }
        }

        /// <summary>
        /// Adds one box's eight corners unless the box lies fully outside.
        /// </summary>
        public void CheckIntersect(BoundingFrustum bf, BoundingBox bb)
        {
            switch (bf.Contains(bb))
            {
                case ContainmentType.Contains:
                    {
                        Vector3[] boundingArray = bb.GetCorners();
                        this.vecList.AddRange(boundingArray);
                    }
                    return;
                case ContainmentType.Disjoint:

                    return;
                case ContainmentType.Intersects:
                    {
                        Vector3[] boundingArray = bb.GetCorners();
                        this.vecList.AddRange(boundingArray);
                    }
                    return;
            }
        }

        /// <summary>
        /// Sphere form: adds the corners of the sphere's enclosing cube.
        /// </summary>
        public void CheckIntersect(BoundingFrustum bf, BoundingSphere bs)
        {
            switch (bf.Contains(bs))
            {
                case ContainmentType.Contains:
                    {
                        BoundingBox bb = BoundingBox.CreateFromSphere(bs);
                        Vector3[] boundingArray = bb.GetCorners();
                        this.vecList.AddRange(boundingArray);
                    }
                    return;
                case ContainmentType.Disjoint:

                    return;
                case ContainmentType.Intersects:
                    {
                        BoundingBox bb = BoundingBox.CreateFromSphere(bs);
                        Vector3[] boundingArray = bb.GetCorners();
                        this.vecList.AddRange(boundingArray);
                    }
                    return;
            }
        }

        /// <summary>
        /// Replaces vecList with a view frustum's eight corners. They are built in CreatLH's
        /// left-handed view space, where Z runs from Pos toward Tar, and then carried back to world
        /// space. fAngle is the full vertical angle in radians.
        /// </summary>
        public void CalcPointsOfViewBolume(Vector3 Pos, Vector3 Tar, Vector3 Up, float fAngle, float fAspect, float fNear, float fFar)
        {
            vecList.Clear();

            Matrix mat = this.CreatLH(Pos, Tar, Up);

            // Half-height per unit of depth; an fAngle of pi/2 gives 1, so at fNear 1 the near
            // rectangle is 2 high and 2*fAspect wide.
            float _t = (float)Math.Tan(fAngle / 2);

            float _h = _t * fNear;
            float _H = _t * fFar;

            Vector3 v = Vector3.Zero;

            // Each following line flips one sign to walk the rectangle (+x,+y), (-x,+y), (-x,-y),
            // (+x,-y); the far plane repeats this order.
            v.X = _h * fAspect; v.Y = _h; v.Z = fNear; vecList.Add(v);
            v.X = -v.X; vecList.Add(v);
            v.Y = -v.Y; vecList.Add(v);
            v.X = -v.X; vecList.Add(v);

            v.X = _H * fAspect; v.Y = _H; v.Z = fFar; vecList.Add(v);
            v.X = -v.X; vecList.Add(v);
            v.Y = -v.Y; vecList.Add(v);
            v.X = -v.X; vecList.Add(v);
            // Inverting the view matrix maps view-space corners back to world space.
            Matrix mInverse = Matrix.Invert(mat);//前の行列を求める

            this.vecList = TransformList(this.vecList, mInverse);


        }

        /// <summary>
        /// A left-handed look-at matrix from Pos toward Tar; up must not be parallel to the view
        /// direction.
        /// </summary>
        Matrix CreatLH(Vector3 Pos, Vector3 Tar, Vector3 up) //視点行列の作成(左手系)
        {
            Matrix matView = Matrix.Identity;
            Vector3 w = Tar - Pos;
            w.Normalize();
            // u = up x w is the right axis and v = w x u the corrected up; v comes out unit length
            // because w and u are unit and perpendicular.
            Vector3 u = cross(up, w);
            u.Normalize();
            Vector3 v = cross(w, u);


            // The basis vectors fill columns, so a row vector times this matrix gives its dot
            // products with u, v and w, less Pos's own. A point at Tar ends with positive Z.
            matView.M11 = u.X; matView.M21 = u.Y; matView.M31 = u.Z;
            matView.M41 = -Vector3.Dot(u, Pos);

            matView.M12 = v.X; matView.M22 = v.Y; matView.M32 = v.Z;
            matView.M42 = -Vector3.Dot(v, Pos);

            matView.M13 = w.X; matView.M23 = w.Y; matView.M33 = w.Z;
            matView.M43 = -Vector3.Dot(w, Pos);

            matView.M14 = 0.0f; matView.M24 = 0.0f; matView.M34 = 0.0f;
            matView.M44 = 1.0f;
            return matView;
        }

        /// <summary>
        /// Left-handed perspective: after the divide by w = z, depth zn maps to 0 and zf to 1.
        /// Example: zn 1 and zf 100 give M33 100/99 and M43 -100/99; z 100 then gives (10000/99 -
        /// 100/99) / 100 = 1.
        /// </summary>
        public Matrix CreatProLH(float fov, float aspect, float zn, float zf)//投影行列の作成(左手系)
        {
            Matrix matProj = Matrix.Identity;

            // _h is the cotangent of half the vertical angle; _w divides it by aspect, so wider
            // views squeeze X.
            float _h = 1 / (float)Math.Tan(fov / 2);
            float _w = _h / aspect;

            matProj.M11 = _w;
            matProj.M22 = _h;
            matProj.M33 = zf / (zf - zn);
            matProj.M34 = 1.0f;
            matProj.M43 = -zn * zf / (zf - zn);
            matProj.M44 = 0.0f;

            return matProj;

        }

        /// <summary>
        /// Right-handed cross product a x b; the starting One is overwritten in every component.
        /// </summary>
        public Vector3 cross(Vector3 a, Vector3 b)
        {
            Vector3 ret = Vector3.One;
            ret.X = a.Y * b.Z - a.Z * b.Y;
            ret.Y = a.Z * b.X - a.X * b.Z;
            ret.Z = a.X * b.Y - a.Y * b.X;
            return ret;
        }

        /// <summary>
        /// Multiplies each point as the row vector (x, y, z, 1) and divides by w. Returns a new
        /// list and leaves the input untouched; an affine matrix gives w 1.
        /// </summary>
        List<Vector3> TransformList(List<Vector3> list, Matrix mat)
        {
            List<Vector3> ret = new List<Vector3>();
            int size = list.Count;

            for (int i = 0; i < size; i++)
            {
                Vector3 vin = list[i];
                Vector3 vout = Vector3.Zero;

                vout.X = vin.X * mat.M11 + vin.Y * mat.M21 + vin.Z * mat.M31 + mat.M41;
                vout.Y = vin.X * mat.M12 + vin.Y * mat.M22 + vin.Z * mat.M32 + mat.M42;
                vout.Z = vin.X * mat.M13 + vin.Y * mat.M23 + vin.Z * mat.M33 + mat.M43;
                float w = vin.X * mat.M14 + vin.Y * mat.M24 + vin.Z * mat.M34 + mat.M44;
                vout.X = vout.X / w;
                vout.Y = vout.Y / w;
                vout.Z = vout.Z / w;

                ret.Add(vout);
            }

            return ret;
        }

        /// <summary>
        /// Leaves pMax and pMin untouched for an empty list; otherwise it seeds both with the first
        /// point.
        /// </summary>
        void GetAABB(List<Vector3> list, ref Vector3 pMax, ref Vector3 pMin)
        {
            int size = list.Count;
            if (size > 0)
            {
                pMax = pMin = list[0];

                for (int i = 1; i < size; i++)
                {
                    // The else is enough, because a value above the current max cannot also be
                    // below the current min, which never exceeds max.
                    if (pMax.X < list[i].X)
                    {
                        pMax.X = list[i].X;
                    }
                    else if (pMin.X > list[i].X)
                    {
                        pMin.X = list[i].X;
                    }

                    if (pMax.Y < list[i].Y)
                    {
                        pMax.Y = list[i].Y;
                    }
                    else if (pMin.Y > list[i].Y)
                    {
                        pMin.Y = list[i].Y;
                    }

                    if (pMax.Z < list[i].Z)
                    {
                        pMax.Z = list[i].Z;
                    }
                    else if (pMin.Z > list[i].Z)
                    {
                        pMin.Z = list[i].Z;
                    }
                }
            }
        }
    }
}
