/*
 * Builds per-slice matrices for parallel-split shadow maps. The caller sets the light and camera
 * with SetLightParam and SetCameraParam and merges scene boxes in with AddBoundingBox. Each Return
 * method then fits the camera's far plane to the scene box, cuts near..far into splitCount depth
 * slices, and for each slice rebuilds that slice's eight corners and a light projection cropped to
 * them. ReturnPSSMLightMatrix yields the light view-projection and light far value per slice;
 * ReturnPSSMCameraMatrix yields camera view, projection and viewport depth range per slice. The
 * helpers share the camera, light, frustumCorners and splitDistances fields, which every call
 * overwrites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace RalveRio
{
    //영역 분할을 통한 그림자 작업.
    public class PSSM
    {
        /// <summary>
        /// Read and written only by ReturnPSSMCameraMatrix, which changes the device viewport's
        /// depth range.
        /// </summary>
        GraphicsDevice graphicsDevice;

        /// <summary>
        /// Both Return methods raise values below 1 to 1 before computing splits.
        /// </summary>
        public int splitCount = 1;
        /// <summary>
        /// Blend weight between split schemes: 1 gives purely logarithmic splits, 0 purely uniform
        /// ones; CalculateSplitDistances clamps it into [0, 1].
        /// </summary>
        public float splitSchemeLambda = 0.5f;

        /// <summary>
        /// Starts as the default box with both corners at the origin, so every merged result also
        /// contains the origin.
        /// </summary>
        BoundingBox Bounds = new BoundingBox();

        /// <summary>
        /// Corners of the current slice: indices 0-3 lie on its near plane and 4-7 on its far
        /// plane, in the same minus/plus order of the side and up offsets.
        /// </summary>
        Vector3[] frustumCorners = new Vector3[8];

        /// <summary>
        /// Overwritten by the scale argument of ReturnPSSMLightMatrix and then also used by
        /// ReturnPSSMCameraMatrix.
        /// </summary>
        public float fScale = 0.5f;

        /// <summary>
        /// farMax is the far distance the caller supplied; far is the scene-fitted value
        /// AdjustCameraPlanes computes and CalculateSplitDistances reads.
        /// </summary>
        struct Cameras
        {
            public Vector3 position;
            public Vector3 target;
            public Vector3 upVector;
            public float aspectRatio;
            public float fov;
            public float near;
            public float farMax;
            public float far;
            public Matrix view;
            public Matrix projection;
        }

        /// <summary>
        /// farMax comes from SetLightParam and is used only for a first projection; far is
        /// recomputed for every slice in CalculateLightForFrustum.
        /// </summary>
        struct Lights
        {
            public Vector3 position;
            public Vector3 target;
            public Vector3 upVector;
            public float fov;
            public float near;
            public float farMax;
            public float far;
            public Matrix view;
            public Matrix projection;
        }

        Lights light;
        Cameras camera;

        /// <summary>
        /// Holds splitCount + 1 boundaries; slice i spans splitDistances[i] to splitDistances[i +
        /// 1].
        /// </summary>
        float[] splitDistances;

        /// <summary>
        /// Equal to 1 / splitCount; it is both the exponent step for the split scheme and the
        /// viewport depth fraction each slice gets.
        /// </summary>
        float splitCountDiv;

        /// <summary>
        /// Starts as identity; only the X and Y scale (M11, M22) and offset (M41, M42) entries are
        /// rewritten per slice.
        /// </summary>
        Matrix lightCropView = new Matrix(1, 0, 0, 0,
                                          0, 1, 0, 0,
                                          0, 0, 1, 0,
                                          0, 0, 0, 1);

        /// <summary>
        /// Centroid of the eight slice corners, recomputed by CalculateFrustumCorners.
        /// </summary>
        Vector3 pointCenter = new Vector3(0, 0, 0);

        public PSSM(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public void AddBoundingBox(BoundingBox bb)
        {
            // Grows the scene box; AdjustCameraPlanes reads it to choose the camera's fitted far
            // distance.
            this.Bounds = BoundingBox.CreateMerged(Bounds, bb);
        }

        // 빛의 위치, 빛이 보고 있는 곳, 각도, 최소,최대 z값
        public void SetLightParam(Vector3 position, Vector3 target, Vector3 upVector, float fov, float near, float far)
        {
            light.position = position;
            light.target = target;
            light.upVector = upVector;
            light.fov = fov;
            light.near = near;
            // The far value is kept as farMax; the light's working far is derived per slice.
            light.farMax = far;
        }

        // 카메라의 위치, 카메라가 보고 있는 곳, 각도, 비율, 최소,최대 z값
        public void SetCameraParam(Vector3 position, Vector3 target, Vector3 upVector, float aspectRatio, float fov, float near, float far)
        {
            camera.position = position;
            camera.target = target;
            camera.upVector = upVector;
            // The camera aspect ratio is also used for the light projections in
            // CalculateLightForFrustum.
            camera.aspectRatio = aspectRatio;
            camera.fov = fov;
            camera.near = near;
            camera.farMax = far;
        }

        /// <summary>
        /// Projects the current frustumCorners into light clip space, takes their X/Y extent and
        /// largest depth, then rebuilds the light projection with a fitted far plane and a crop
        /// that stretches that extent over the full -1..1 range.
        /// </summary>
        protected void CalculateLightForFrustum()
        {
            light.view = Matrix.CreateLookAt(light.position, light.target, light.upVector);
            // This first projection, built with farMax, is used only to measure where the corners
            // land.
            light.projection = Matrix.CreatePerspectiveFieldOfView(light.fov, camera.aspectRatio, light.near, light.farMax);

            // vMaxX and vMaxY start low and keep the largest projected X and Y; vMinX and vMinY
            // start high and keep the smallest.
            float vMaxX = float.MinValue;
            float vMinX = float.MaxValue;
            float vMaxY = float.MinValue;
            float vMinY = float.MaxValue;
            float vMaxZ = 0;

            Matrix vprojection = light.view * light.projection;

            for (int i = 0; i < 8; i++)
            {
                // Only X and Y get the perspective divide. Z stays undivided, so vMaxZ ends up as
                // the largest raw projected depth, and never less than 0.
                Vector4 temp = Vector4.Transform(frustumCorners[i], vprojection);
                temp.X /= temp.W;
                temp.Y /= temp.W;

                if (temp.X > vMaxX)
                {
                    vMaxX = temp.X;
                }
                if (temp.Y > vMaxY)
                {
                    vMaxY = temp.Y;
                }

                if (temp.Y < vMinY)
                {
                    vMinY = temp.Y;
                }

                if (temp.X < vMinX)
                {
                    vMinX = temp.X;
                }
                if (temp.Z > vMaxZ)
                {
                    vMaxZ = temp.Z;
                }
            }
            // Clamping keeps the crop from reaching past the light's own frustum: a corner
            // projecting to X = 1.4 is treated as 1.
            vMaxX = MathHelper.Clamp(vMaxX, -1.0f, 1.0f);
            vMaxY = MathHelper.Clamp(vMaxY, -1.0f, 1.0f);
            vMinX = MathHelper.Clamp(vMinX, -1.0f, 1.0f);
            vMinY = MathHelper.Clamp(vMinY, -1.0f, 1.0f);

            // The fitted far plane lies 1.25 units beyond the deepest corner's raw depth plus the
            // near distance.
            light.far = vMaxZ + light.near + 1.25f;


            light.view = Matrix.CreateLookAt(light.position, light.target, light.upVector);
            // Rebuilt with the fitted far value; the view matrix is unchanged from the first pass.
            light.projection = Matrix.CreatePerspectiveFieldOfView(light.fov, camera.aspectRatio, light.near, light.far);

            // Scale and offset map [vMin, vMax] onto [-1, 1]: for vMinX = -0.5 and vMaxX = 0.25,
            // fScaleX = 2 / 0.75 ≈ 2.667 and fOffsetX = -0.5 × (-0.25) × 2.667 ≈ 0.333, sending
            // -0.5 to -1 and 0.25 to 1.
            float fScaleX = 2.0f / (vMaxX - vMinX);
            float fScaleY = 2.0f / (vMaxY - vMinY);

            float fOffsetX = -0.5f * (vMinX + vMaxX) * fScaleX;
            float fOffsetY = -0.5f * (vMinY + vMaxY) * fScaleY;

            lightCropView.M11 = fScaleX;
            lightCropView.M22 = fScaleY;

            lightCropView.M41 = fOffsetX;
            lightCropView.M42 = fOffsetY;

            // Multiplying after the projection applies the crop in clip space, scaling and
            // shifting X and Y only.
            light.projection *= lightCropView;

            // Dividing the Z column entries by far scales the output depth down by the fitted far
            // value.
            light.projection.M33 /= light.far;
            light.projection.M43 /= light.far;
        }

        /// <summary>
        /// Computes the world-space corners of the camera frustum between near and far, then moves
        /// every corner away from or toward their centroid by the factor scale.
        /// </summary>
        protected void CalculateFrustumCorners(float near, float far, float scale)
        {
            Vector3 vCameraDir = camera.target - camera.position;
            vCameraDir = Vector3.Normalize(vCameraDir);

            Vector3 vRightVector = Vector3.Cross(camera.upVector, vCameraDir);
            vRightVector = Vector3.Normalize(vRightVector);

            // vCameraDir is unit length and vRightVector is normalized and perpendicular to it, so
            // their cross product is already unit length.
            Vector3 vUpVector = Vector3.Cross(vCameraDir, vRightVector);

            // Half the plane height is tan(fov / 2) times the distance: with fov = π/2 and near =
            // 1 it is 1, and the half width is that times the aspect ratio.
            float vFOVHeightN = (float)Math.Tan(camera.fov * 0.5f) * near;
            float vFOVWidthN = vFOVHeightN * camera.aspectRatio;

            float vFOVHeightF = (float)Math.Tan(camera.fov * 0.5f) * far;
            float vFOVWidthF = vFOVHeightF * camera.aspectRatio;

            Vector3 vCenterN = camera.position + vCameraDir * near;
            Vector3 vCenterF = camera.position + vCameraDir * far;

            Vector3 vRightVectorWidthN = vRightVector * vFOVWidthN;
            Vector3 vRightVectorWidthF = vRightVector * vFOVWidthF;

            Vector3 vUpVectorHeightN = vUpVector * vFOVHeightN;
            Vector3 vUpVectorHeightF = vUpVector * vFOVHeightF;

            frustumCorners[0] = vCenterN - vRightVectorWidthN - vUpVectorHeightN;
            frustumCorners[1] = vCenterN - vRightVectorWidthN + vUpVectorHeightN;
            frustumCorners[2] = vCenterN + vRightVectorWidthN + vUpVectorHeightN;
            frustumCorners[3] = vCenterN + vRightVectorWidthN - vUpVectorHeightN;

            frustumCorners[4] = vCenterF - vRightVectorWidthF - vUpVectorHeightF;
            frustumCorners[5] = vCenterF - vRightVectorWidthF + vUpVectorHeightF;
            frustumCorners[6] = vCenterF + vRightVectorWidthF + vUpVectorHeightF;
            frustumCorners[7] = vCenterF + vRightVectorWidthF - vUpVectorHeightF;

            pointCenter.X = 0f;
            pointCenter.Y = 0f;
            pointCenter.Z = 0f;

            for (int i = 0; i < 8; i++)
            {
                pointCenter += frustumCorners[i];
            }

            pointCenter /= 8f;

            // Each corner becomes center + (corner - center) × scale: scale 1 leaves the slice
            // unchanged, 0.5 pulls every corner halfway to the centroid.
            for (int i = 0; i < 8; i++)
            {
                frustumCorners[i] +=
                   (frustumCorners[i] - pointCenter) * (scale - 1);
            }
        }

        /// <summary>
        /// Fills splitDistances by blending a logarithmic and a uniform split between camera.near
        /// and the fitted camera.far. With near 1, far 100, two slices and lambda 0.5, the middle
        /// boundary is 0.5 × 10 + 0.5 × 50.5 = 30.25, giving 1, 30.25, 100.
        /// </summary>
        protected void CalculateSplitDistances()
        {
            splitCountDiv = 1.0f / splitCount;
            splitDistances = new float[splitCount + 1];

            splitSchemeLambda = MathHelper.Clamp(splitSchemeLambda, 0, 1);
            // Reads camera.far, so AdjustCameraPlanes has to have run first.
            float ratio = camera.far / camera.near;

            for (int i = 0; i < splitCount; i++)
            {
                float f = i * splitCountDiv;
                float fLogarithmic = (float)(camera.near * System.Math.Pow(ratio, f));
                float fUniformly = camera.near + (camera.far - camera.near) * f;

                splitDistances[i] = (fLogarithmic * splitSchemeLambda) + (fUniformly * (1.0f - splitSchemeLambda));
            }

            // Both ends are pinned so the first slice starts exactly at near and the last ends
            // exactly at far.
            splitDistances[0] = camera.near;
            splitDistances[splitCount] = camera.far;
        }

        /// <summary>
        /// Fits camera.far to the scene box: the dot product with the view matrix's third column
        /// gives each box corner's view-space Z, and the camera looks down negative Z.
        /// </summary>
        protected void AdjustCameraPlanes(BoundingBox Bounds)
        {
            camera.view = Matrix.CreateLookAt(camera.position, camera.target, camera.upVector);
            camera.projection = Matrix.CreatePerspectiveFieldOfView(camera.fov, camera.aspectRatio, camera.near, camera.farMax);

            float z = 0f;

            for (int i = 0; i < 8; i++)
            {
                float temp = Bounds.GetCorners()[i].X * camera.view.M13 + Bounds.GetCorners()[i].Y * camera.view.M23 + Bounds.GetCorners()[i].Z * camera.view.M33 + 1 * camera.view.M43;

                if (temp < z)
                {
                    z = temp;
                }
            }
            // The most negative Z is the deepest corner in front of the camera; z starts at 0, so
            // corners behind the camera are ignored, and if all are behind, far equals near.
            camera.far = -z + camera.near;
        }

        /// <summary>
        /// Returns one light view-projection matrix and one light far value per slice, in slice
        /// order from nearest to farthest.
        /// </summary>
        public void ReturnPSSMLightMatrix(out Matrix[] LightViewProjection, out float[] fFar, float scale)
        {
            LightViewProjection = new Matrix[splitCount];
            fFar = new float[splitCount];

            fScale = scale;

            List<Matrix> arr_LightViewProjection = new List<Matrix>();
            List<float> arr_fFar = new List<float>();

            if (splitCount < 1)
                splitCount = 1;

            // The fitted far plane has to be set before CalculateSplitDistances reads it.
            AdjustCameraPlanes(Bounds);
            CalculateSplitDistances();

            for (int i = 0; i < splitCount; i++)
            {
                float fNear = splitDistances[i];
                float fFar2 = splitDistances[i + 1];

                // Corners must be recomputed before CalculateLightForFrustum, which reads them.
                CalculateFrustumCorners(fNear, fFar2, fScale);

                CalculateLightForFrustum();

                // View times projection, so with row vectors a point goes through the light view
                // first.
                arr_LightViewProjection.Add(light.view * light.projection);
                arr_fFar.Add(light.far);
            }

            LightViewProjection = arr_LightViewProjection.ToArray();
            fFar = arr_fFar.ToArray();

            arr_LightViewProjection.Clear();
            arr_fFar.Clear();
        }

        //1차 분할에서 본 계산 결과를 2차 분할에 대입하기 위해 필요한 viewport.
        public void ReturnPSSMCameraMatrix(out Matrix[] View, out Matrix[] Projection, out Viewport[] viewport)
        {
            // Computes the same slices as ReturnPSSMLightMatrix, using the fScale stored by it.
            View = new Matrix[splitCount];
            Projection = new Matrix[splitCount];
            viewport = new Viewport[splitCount];
            List<Matrix> arr_View = new List<Matrix>();
            List<Matrix> arr_Projection = new List<Matrix>();
            List<Viewport> arr_viewport = new List<Viewport>();

            if (splitCount < 1)
                splitCount = 1;

            AdjustCameraPlanes(Bounds);
            CalculateSplitDistances();

            for (int i = 0; i < splitCount; i++)
            {
                float fNear = splitDistances[i];
                float fFar = splitDistances[i + 1];

                CalculateFrustumCorners(fNear, fFar, fScale);

                CalculateLightForFrustum();

                Viewport v = graphicsDevice.Viewport;

                // Slice i of n gets depth range i/n to (i + 1)/n: with three slices, slice 1
                // covers about 0.333 to 0.667.
                v.MinDepth = i * splitCountDiv;
                v.MaxDepth = (i + 1) * splitCountDiv;

                // Viewport is a value type, so it is written back to take effect; after the loop
                // the device keeps the last slice's viewport.
                graphicsDevice.Viewport = v;

                camera.view = Matrix.CreateLookAt(camera.position, camera.target, camera.upVector);
                // Each slice's projection uses only that slice's near and far distances.
                camera.projection = Matrix.CreatePerspectiveFieldOfView(camera.fov, camera.aspectRatio, fNear, fFar);

                arr_View.Add(camera.view);
                arr_Projection.Add(camera.projection);
                arr_viewport.Add(v);
            }
            View = arr_View.ToArray();
            Projection = arr_Projection.ToArray();
            viewport = arr_viewport.ToArray();
            arr_View.Clear();
            arr_Projection.Clear();
            arr_viewport.Clear();
        }
    }
}
