/*
 * A 2D triangle built from three Vector4 corners, with links to neighbouring triangles. It
 * provides its circumcentre and a signed distance to its outline in the XY plane.
 */
using System;
using System.Linq;
using OpenTK;

namespace OTK3.sdf
{
    class Tri2D
    {
        public Vector4 a;
        public Vector4 b;
        public Vector4 c;

        //adjacent tris
        public Tri2D na;
        public Tri2D nb;
        public Tri2D nc;

        public Tri2D(Vector4 a, Vector4 b, Vector4 c)
        {
            this.a = a;
            this.b = b;
            this.c = c;
        }

        /// <summary>
        /// Circumcentre in XY from the determinant form; t is four times the signed area, so
        /// collinear corners make t zero. Example: a (0,0), b (2,0) and c (0,2) give t 8 and centre
        /// (1,1), the midpoint of the hypotenuse.
        /// </summary>
        public Vector4 circum()
        {
            float ax = a.X;
            float ay = a.Y;
            float bx = b.X;
            float by = b.Y;
            float cx = c.X;
            float cy = c.Y;

            float dyBC = by - cy;
            float dyCA = cy - ay;
            float dyAB = ay - by;
            float dxCB = cx - bx;
            float dxAC = ax - cx;
            float dxBA = bx - ax;

            float aSqr = ax * ax + ay * ay;
            float bSqr = bx * bx + by * by;
            float cSqr = cx * cx + cy * cy;
            float t = 2 * (ax * dyBC + bx * dyCA + cx * dyAB);

            float x = (aSqr * dyBC + bSqr * dyCA + cSqr * dyAB) / t;
            float y = (aSqr * dxCB + bSqr * dxAC + cSqr * dxBA) / t;
            return new Vector4(x, y, 0, 1);
        }

        /// <summary>
        /// pq0 to pq2 are offsets from pos to the closest point on each edge, including Z. The Y
        /// terms are edge-side tests that s makes independent of winding. min takes the smallest
        /// squared distance and the smallest side test separately, so the result is negative only
        /// when pos lies on the inner side of all three edges.
        /// </summary>
        public float distance(Vector4 pos, float r = 0)
        {
            Vector3 e0 = (this.b - this.a).Xyz;
            Vector3 e1 = (this.c - this.b).Xyz;
            Vector3 e2 = (this.a - this.c).Xyz;

            Vector3 v0 = (pos - this.a).Xyz;
            Vector3 v1 = (pos - this.b).Xyz;
            Vector3 v2 = (pos - this.c).Xyz;

            Vector3 pq0 = v0 - e0 * clamp(Vector3.Dot(v0, e0) / Vector3.Dot(e0, e0), 0, 1);
            Vector3 pq1 = v1 - e1 * clamp(Vector3.Dot(v1, e1) / Vector3.Dot(e1, e1), 0, 1);
            Vector3 pq2 = v2 - e2 * clamp(Vector3.Dot(v2, e2) / Vector3.Dot(e2, e2), 0, 1);
            float s = Math.Sign(e0.X * e2.Y - e0.Y * e2.X);

            Vector3 d = min(new Vector3(Vector3.Dot(pq0, pq0), s * (v0.X * e0.Y - v0.Y * e0.X), 0),
                        new Vector3(Vector3.Dot(pq1, pq1), s * (v1.X * e1.Y - v1.Y * e1.X), 0));
            d = min(d, new Vector3(Vector3.Dot(pq2, pq2), s * (v2.X * e2.Y - v2.Y * e2.X), 0));

            return (float)-Math.Sqrt(d.X) * Math.Sign(d.Y);
        }

        float dot2(Vector3 v)
        {
            return Vector3.Dot(v, v);
        }

        float clamp(float n, float lo, float hi)
        {
            return Math.Min(Math.Max(n, lo), hi);
        }

        Vector3 min(Vector3 a, Vector3 b)
        {
            return new Vector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        }

    }
}
