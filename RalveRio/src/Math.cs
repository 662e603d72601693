/*
 * Provides 2D geometry helpers: line intersection, signed area, 2x2 determinants, a convex hull
 * and an infinite line type. MathHelper2D holds stateless formulas. ConvexHull2D sorts points
 * around a pivot, then runs a stack scan that calls CounterClockwise for each turn. Ray2D stores a
 * point and a direction, and offers distances plus perpendicular and parallel copies. Ray2D values
 * go into MathHelper2D.RayIntersect, which treats them as full lines, not half-rays.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RalveRio
{
    static class MathHelper2D
    {
        /// <summary>
        /// Solves l1.Position + s*l1.Direction = l2.Position + t*l2.Direction for t by crossing
        /// with l1.Direction, giving t = val/det, where det is the cross product of the directions.
        /// Negative t is accepted. Example: l1 from (0,0) along (1,0) and l2 from (2,-1) along
        /// (0,1) give det 1, val 1 and i = (2,0).
        /// </summary>
        public static bool RayIntersect(out Vector2 i, Ray2D l1, Ray2D l2)
        {
            float det = l1.Direction.X * l2.Direction.Y - l1.Direction.Y * l2.Direction.X;
            // Parallel or zero directions make det zero, so the output is set to zero and false is
            // returned.
            if (Math.Abs(det) < float.Epsilon)
            { i = Vector2.Zero; return false; }
            float val = l1.Direction.Y * (l2.Position.X - l1.Position.X) - l1.Direction.X * (l2.Position.Y - l1.Position.Y);

            float lambda = ((val) / (det));
            i = l2.Position + (lambda * l2.Direction);
            return true;
        }
        /// <summary>
        /// Cross product of q-p and r-p. It is positive for a counterclockwise turn in a y-up
        /// frame, negative for clockwise and zero when collinear; (0,0),(1,0),(0,1) gives 1.
        /// </summary>
        public static float CounterClockwise(Vector2 p, Vector2 q, Vector2 r)
        {
            return (q.X - p.X) * (r.Y - p.Y) - (r.X - p.X) * (q.Y - p.Y);
        }
        /// <summary>
        /// Signed area, half the cross product; its sign follows the winding of p, q, r.
        /// </summary>
        public static float CalcTriangleArea(Vector2 p, Vector2 q, Vector2 r)
        {
            return 0.5f * CounterClockwise(p, q, r);
        }
        /// <summary>
        /// Determinant of the 2x2 matrix with rows (a, b) and (c, d).
        /// </summary>
        public static float Determinant(float a, float b, float c, float d)
        {
            return (a * d - b * c);
        }
    }
    /// <summary>
    /// Builds the hull of a point set into vertices. It needs at least two points, because the
    /// first two sorted points are copied unconditionally.
    /// </summary>
    class ConvexHull2D
    {
        /// <summary>
        /// Hull corners in scan order, starting at the pivot; collinear boundary points stay
        /// because zero turns are accepted.
        /// </summary>
        public Vector2[] vertices;
        public ConvexHull2D(Vector2[] points)
        {
            Construct(points);
        }
        public void Construct(Vector2[] pts)
        {
            // Works on a copy so the caller's array keeps its order.
            Vector2[] sPoints = (Vector2[])pts.Clone();
            //find lowest point
            int j = 0;
            for (int i = 1; i < sPoints.Length; i++)
            {
                // The pivot has the smallest Y; near-equal Y ties go to the larger X.
                if (sPoints[i].Y < sPoints[j].Y || ((Math.Abs(sPoints[i].Y - sPoints[j].Y) < float.Epsilon) && sPoints[i].X > sPoints[j].X))
                    j = i;
            }
            //dirty swap routine ;)
            Vector2 temp = Vector2.Zero;
            Vector2 lowest = sPoints[j];
            temp = sPoints[0];
            sPoints[0] = sPoints[j];
            sPoints[j] = temp;
            //selection sort calculating angle with vektor (1,0) and the point in besides the lowest
            for (int i = 1; i < sPoints.Length - 1; i++)
            {
                j = i;
                Vector2 a = sPoints[i] - lowest;
                // Cosine of the angle between the pivot-to-point vector and +X. Choosing the
                // largest cosine each round orders points by increasing angle.
                float alpha = Vector2.Dot(Vector2.UnitX, a) / (a.Length());
                for (int m = i + 1; m < sPoints.Length; m++)
                {
                    Vector2 b = sPoints[m] - lowest;
                    float beta = Vector2.Dot(Vector2.UnitX, b) / (b.Length());
                    if (beta > alpha)
                    { alpha = beta; j = m; }
                }
                if (j != i)
                {
                    temp = sPoints[i];
                    sPoints[i] = sPoints[j];
                    sPoints[j] = temp;
                }
            }
            //init to create vertex list
            vertices = new Vector2[sPoints.Length];
            vertices[0] = sPoints[0];
            vertices[1] = sPoints[1];
            // vertices is used as a stack of height top, while t walks the sorted points. Each
            // pass pushes one point or pops one, and every point is pushed once.
            int top = 2;
            int t = 2;
            while (t < sPoints.Length)
            {
                // When pops leave fewer than two vertices, there is no turn to test, so the point
                // is pushed directly.
                if (top < 2)
                    vertices[top++] = sPoints[t++];
                else
                {
                    Vector2 p0 = vertices[top - 1];
                    Vector2 p1 = vertices[top - 2];
                    float sign = MathHelper2D.CounterClockwise(p1, p0, sPoints[t]);
                    // Left or near-zero turns keep the point. A right turn pops the last vertex
                    // and retests the same point against the new top pair.
                    if (Math.Abs(sign) < float.Epsilon || sign >= 0)
                        vertices[top++] = sPoints[t++];
                    else
                        top--;
                }
            }
            // Trims the stack array to the hull length.
            Array.Resize<Vector2>(ref vertices, top);
        }
        /// <summary>
        /// Fan triangulation from points[0], summing absolute triangle areas; exact for a convex
        /// polygon in boundary order, such as vertices. The unit square (0,0),(1,0),(1,1),(0,1)
        /// gives 0.5+0.5 = 1, and fewer than three points give 0.
        /// </summary>
        public static float FindArea(Vector2[] points)
        {
            float area = 0.0f;
            for (int k = 1; k < points.Length - 1; k++)
            {
                area += Math.Abs(MathHelper2D.CalcTriangleArea(points[0], points[k], points[k + 1]));
            }
            return area;
        }
    }
    /// <summary>
    /// Line stored as a point and a direction that need not be unit length.
    /// </summary>
    struct Ray2D
    {
        private Vector2 position;
        private Vector2 direction;
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }
        public Vector2 Direction
        {
            get { return direction; }
            set { direction = value; }
        }
        public Ray2D(Vector2 _position, Vector2 _direction)
        {
            position = _position;
            direction = _direction;
        }
        public float SignedDistanceFromPoint(Vector2 p)
        {
            // The cross product of direction and position-p, divided by the direction's length, is
            // the perpendicular distance; points left of the direction come out negative. Example:
            // position (0,0), direction (1,0), p (0,2) gives -2.
            return (direction.X * (position.Y - p.Y) - (position.X - p.X) * direction.Y) / direction.Length();
        }
        public Vector2 MaxPointToLine(Vector2[] points)
        {
            // max starts at zero, so if every point lies on the line, points[0] is returned; among
            // ties the first point wins.
            float max = 0.0f;
            int pos = 0;
            for (int i = 0; i < points.Length; i++)
            {
                float temp = Math.Abs(SignedDistanceFromPoint(points[i]));
                if (temp > max)
                {
                    max = temp;
                    pos = i;
                }
            }
            return points[pos];
        }
        /// <summary>
        /// for 2D returns a new ray orthogonal to the current one, assuming the current is normalized
        /// </summary>
        public Ray2D Ortho()
        {
            // Mapping (x,y) to (-y,x) turns the direction 90 degrees counterclockwise and keeps
            // its length.
            return new Ray2D(position, new Vector2(-direction.Y, direction.X));
        }
        public Ray2D Parallel(Vector2 q)
        {
            // Same direction, new anchor q.
            return new Ray2D(q, direction);
        }
    }
}
