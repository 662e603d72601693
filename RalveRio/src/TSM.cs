/*
 * Computes a 4x4 matrix that takes a quadrilateral in the plane onto the square spanning -1 to 1.
 * SetTrapezoidResolution turns percentage and d1 into a point ip on the line of sight. It then
 * picks one of eyeTrans[4..7] on each side of that line and intersects the rays from ip through
 * them with the top and bottom lines to get four corners. It hands those corners to
 * MapTrapezoidToSquare, which builds the map step by step and calls Intersect for the apex of the
 * legs. The Debug variant repeats these steps and also returns the corners.
 */
using System;
using Microsoft.Xna.Framework;

namespace RalveRio
{
    static class TSM
    {
        /// <summary>
        /// Intersects the line through g0, g1 with the line through h0, h1 by the determinant
        /// formula: each coordinate is a determinant of the point cross products and coordinate
        /// differences, over the determinant of the difference vectors. Example: g through
        /// (0,0),(2,2) and h through (0,2),(2,0) give denominator -8 and numerators -8, so (1,1).
        /// Parallel lines divide by zero and give non-finite components instead of an exception.
        /// </summary>
        public static Vector2 Intersect(Vector2 g0, Vector2 g1, Vector2 h0, Vector2 h1)
        {
            Vector2 i = Vector2.Zero;
            i.X = i.Y = 1 / MathHelper2D.Determinant(g0.X - g1.X, g0.Y - g1.Y, h0.X - h1.X, h0.Y - h1.Y);
            float d0 = MathHelper2D.Determinant(g0.X, g0.Y, g1.X, g1.Y);
            float d1 = MathHelper2D.Determinant(h0.X, h0.Y, h1.X, h1.Y);
            i.X = i.X * MathHelper2D.Determinant(d0, g0.X - g1.X, d1, h0.X - h1.X);
            i.Y = i.Y * MathHelper2D.Determinant(d0, g0.Y - g1.Y, d1, h0.Y - h1.Y);
            return i;         
        }
        /// <summary>
        /// Works on a 2D homogeneous transform kept in rows 1, 2 and 4 (x, y, w), with M14, M24 and
        /// M44 as offsets. t0–t3 and t1–t2 must be the legs, and t2–t3 is the edge that ends at y =
        /// 1.
        /// </summary>
        public static void MapTrapezoidToSquare(out Matrix TR, Vector2 t0, Vector2 t1, Vector2 t2, Vector2 t3)
        {
            Vector2 p = Vector2.Zero;
            // (g, k) is half the edge from t3 to t2. Row 1 projects onto that edge and row 2 onto
            // its perpendicular, both scaled by the half-length.
            float g = 0.5f * (t2.X - t3.X);
            float k = 0.5f * (t2.Y - t3.Y);
            TR = Matrix.Identity;
            TR.M11 = g;
            TR.M12 = k;
            TR.M14 = g * g + k * k;
            TR.M21 = k;
            TR.M22 = -g;
            TR.M24 = g * k - k * g;
            // p is where the legs meet, and the offsets send p to the origin.
            p = Intersect(t0, t3, t1, t2);
            TR.M14 = -Vector2.Dot(new Vector2(TR.M11, TR.M12), p);
            TR.M24 = -Vector2.Dot(new Vector2(TR.M21, TR.M22), p);
            // g, k are the image of t2 and u0, u1 the image of t3. The factor -(x2+x3)/(y2+y3)
            // shears x by y, so the edge's midpoint lands on x = 0.
            g = Vector2.Dot(new Vector2(TR.M11, TR.M12), t2) + TR.M14;
            k = Vector2.Dot(new Vector2(TR.M21, TR.M22), t2) + TR.M24;
            float u0 = Vector2.Dot(new Vector2(TR.M11, TR.M12), t3) + TR.M14;
            float u1 = Vector2.Dot(new Vector2(TR.M21, TR.M22), t3) + TR.M24;
            g = -(g + u0) / (k + u1);
            TR.M11 = TR.M11 + TR.M21 * g;
            TR.M12 = TR.M12 + TR.M22 * g;
            TR.M14 = TR.M14 + TR.M24 * g;
            // Divides each row by t2's image so t2 maps to (1, 1); t3 then lands at (-1, 1).
            g = 1 / (Vector2.Dot(new Vector2(TR.M11, TR.M12), t2) + TR.M14);
            k = 1 / (Vector2.Dot(new Vector2(TR.M21, TR.M22), t2) + TR.M24);
            TR.M11 = TR.M11 * g;
            TR.M12 = TR.M12 * g;
            TR.M14 = TR.M14 * g;
            TR.M21 = TR.M21 * k;
            TR.M22 = TR.M22 * k;
            TR.M24 = TR.M24 * k;
            // Copying the y row into w makes the map projective: x/w is constant along any line
            // through the apex, so each leg becomes a vertical line.
            TR.M41 = TR.M21; TR.M42 = TR.M22; TR.M44 = TR.M24;
            // Before this, y/w was 1 everywhere; adding 1 makes y/w vary with depth (t2 now gives
            // 2).
            TR.M24 = TR.M24 + 1;
            g = Vector2.Dot(new Vector2(TR.M21, TR.M22), t0) + TR.M24;
            k = Vector2.Dot(new Vector2(TR.M41, TR.M42), t0) + TR.M44;
            u0 = Vector2.Dot(new Vector2(TR.M21, TR.M22), t2) + TR.M24;
            u1 = Vector2.Dot(new Vector2(TR.M41, TR.M42), t2) + TR.M44;
            // g is minus the mean of y/w at t0 and t2. Adding g times the w row shifts every y/w
            // by g, centring t0 and t2 on zero.
            g = -0.5f * (g / k + u0 / u1);
            TR.M21 = TR.M21 + TR.M41 * g;
            TR.M22 = TR.M22 + TR.M42 * g;
            TR.M24 = TR.M24 + TR.M44 * g;
            g = Vector2.Dot(new Vector2(TR.M21, TR.M22), t0) + TR.M24;
            k = Vector2.Dot(new Vector2(TR.M41, TR.M42), t0) + TR.M44;
            // Scaling by -w/y at t0 sends t0 to y/w = -1, and the now symmetric t2 goes to +1.
            u0 = -k / g;
            TR.M21 = TR.M21 * u0;
            TR.M22 = TR.M22 * u0;
            TR.M24 = TR.M24 * u0;
            // Transposing moves the offsets into row 4 for XNA's row-vector transforms; the
            // 180-degree Z rotation then negates x and y.
            TR = Matrix.Transpose(TR) * Matrix.CreateRotationZ(MathHelper.ToRadians(180.0f));
        }
        /// <summary>
        /// beta = 1 - 2*percentage/100, so 50 gives 0 and 80 gives -0.6. eyeTrans needs at least
        /// eight entries, but only indices 4 to 7 are examined.
        /// </summary>
        public static void SetTrapezoidResolution(out Matrix N, float percentage, float d1, Ray2D bottom, Ray2D top, Ray2D lineofsight, Vector2[] eyeTrans)
        {
            //get d0 and d2
            Vector2 apex = bottom.Position;
            float zn = Math.Abs(top.SignedDistanceFromPoint(apex));
            float beta = -((2.0f * percentage / 100.0f - 1.0f));
            // zn is the distance from the apex to the top line. Example: zn 10, d1 2 and
            // percentage 80 give numerator 8, denominator 10-4+6 = 12, so d2 ≈ 0.67.
            float d2 = (zn*d1 + zn*d1*beta)/(zn - (2*d1) - (zn*beta));
            //find intersection Point Ip
            Vector2 rip, llip;
            // rip and llip are where the line of sight meets top and bottom; a parallel pair
            // leaves the point at Vector2.Zero.
            MathHelper2D.RayIntersect(out rip, top, lineofsight); 
            MathHelper2D.RayIntersect(out llip, bottom, lineofsight);
            Vector2 ml = llip - rip;
            float lamaZd2 = -(d2 / ml.Length());
            // lamaZd2 is negative, so ip lies d2 beyond rip, on the side away from llip.
            Vector2 ip = rip + (ml * lamaZd2);
            //find the two points E0, E1 of the mesh which are closest to D (line d through Ip ortho to lineOfSight) with the left and right eye test
            //for that project p-ip onto d for all eyetrans
            int fr0, fr1;
            float prja, ip0, ip1;
            fr0 = fr1 = 0;
            ip0 = ip1 = float.MaxValue;
            // ml now points from rip toward ip and is the reference for the angle test.
            ml = ip - rip;
            ml.Normalize();
            Vector2 pmt;
            for (int i = 4; i < 8; i++)
            {
                pmt = eyeTrans[i] - ip;
                pmt.Normalize();
                // Angle between the ip-to-point direction and ml. The CounterClockwise test sorts
                // candidates by their side of the line rip-llip, and each side keeps its smallest
                // angle; a side with no candidate keeps index 0.
                prja = (float)Math.Acos(Vector2.Dot(pmt, ml));
                if (MathHelper2D.CounterClockwise(rip, llip, eyeTrans[i]) < 0)
                {
                    if (prja < ip0)
                    { ip0 = prja; fr0 = i; }
                }
                else
                {
                    if (prja < ip1)
                    { ip1 = prja; fr1 = i; }
                }
            }
            Vector2 e0, e1;
            e0 = eyeTrans[fr0]; e1 = eyeTrans[fr1];
            //find intersection of the projected rays Q = IP + t(E0-IP) and Q' = IP + t(E1-IP)
            //intersect both rays with the bottom
            Ray2D r1 = new Ray2D(ip, e1 - ip);
            Ray2D r0 = new Ray2D(ip, e0 - ip);
            Vector2 t0, t1, t2, t3;
            // t0 and t1 lie on bottom, t3 and t2 on top; t0 and t3 come from r1, t1 and t2 from
            // r0.
            MathHelper2D.RayIntersect(out t0, bottom, r1);
            MathHelper2D.RayIntersect(out t1, bottom, r0);
            MathHelper2D.RayIntersect(out t2, top, r0);
            MathHelper2D.RayIntersect(out t3, top, r1);
            // This order puts each ray's corners in the first/fourth and second/third slots, the
            // leg pairs MapTrapezoidToSquare intersects, with the top corners last.
            MapTrapezoidToSquare(out N, t1, t0, t3, t2);
        }
        /// <summary>
        /// Same steps as SetTrapezoidResolution, also returning the corners in o0–o3. N's incoming
        /// value is ignored because MapTrapezoidToSquare overwrites it.
        /// </summary>
        public static void SetTrapezoidResolutionDebug(ref Matrix N, float percentage, float d1, Ray2D bottom, Ray2D top, Ray2D lineofsight, Vector2[] eyeTrans, out Vector2 o0, out Vector2 o1, out Vector2 o2, out Vector2 o3)
        {
            //get d0 and d2
            Vector2 apex = bottom.Position;
            float zn = Math.Abs(top.SignedDistanceFromPoint(apex));
            float beta = -((2.0f * percentage / 100.0f - 1.0f));
            float d2 = (zn * d1 + zn * d1 * beta) / (zn - (2 * d1) - (zn * beta));
            //find intersection Point Ip
            Vector2 rip, llip;
            MathHelper2D.RayIntersect(out rip, top, lineofsight);
            MathHelper2D.RayIntersect(out llip, bottom, lineofsight);
            Vector2 ml = llip - rip;
            float lamaZd2 = -(d2 / ml.Length());
            Vector2 ip = rip + (ml * lamaZd2);
            //find the two points E0, E1 of the mesh which are closest to D (line d through Ip ortho to lineOfSight) with the left and right eye test
            //for that project p-ip onto d for all eyetrans
            int fr0, fr1;
            float prja, ip0, ip1;
            fr0 = fr1 = 0;
            ip0 = ip1 = float.MaxValue;
            ml = ip - rip;
            ml.Normalize();
            Vector2 pmt;
            for (int i = 4; i < 8; i++)
            {
                pmt = eyeTrans[i] - ip;
                pmt.Normalize();
                prja = (float)Math.Acos(Vector2.Dot(pmt, ml));
                if (MathHelper2D.CounterClockwise(rip, llip, eyeTrans[i]) < 0)
                {
                    if (prja < ip0)
                    { ip0 = prja; fr0 = i; }
                }
                else
                {
                    if (prja < ip1)
                    { ip1 = prja; fr1 = i; }
                }
            }
            Vector2 e0, e1;
            e0 = eyeTrans[fr0]; e1 = eyeTrans[fr1];
            //find intersection of the projected rays Q = IP + t(E0-IP) and Q' = IP + t(E1-IP)
            //intersect both rays with the bottom
            Ray2D r1 = new Ray2D(ip, e1 - ip);
            Ray2D r0 = new Ray2D(ip, e0 - ip);
            Vector2 t0, t1, t2, t3;
            MathHelper2D.RayIntersect(out t0, bottom, r1);
            MathHelper2D.RayIntersect(out t1, bottom, r0);
            MathHelper2D.RayIntersect(out t2, top, r0);
            MathHelper2D.RayIntersect(out t3, top, r1);
            o0 = t0; o1 = t1; o2 = t2; o3 = t3;
            // Here t0–t3 lie on r1 and t1–t2 on r0, so the legs still pair up and t2, t3 form the
            // top edge.
            MapTrapezoidToSquare(out N, t0, t1, t2, t3);
        }
    }
}
