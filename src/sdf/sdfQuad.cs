/*
 * Unsigned distance to a flat four-cornered patch in 3D. The patch is given by corners a to d in
 * order, or as a w by h rectangle centred in the local XY plane of sys.
 */
using System;
using System.Linq;
using OpenTK;

namespace OTK3.sdf
{
    class sdfQuad : SDF
    {
        public Vector4 a, b, c, d;

        public sdfQuad(Vector4 a, Vector4 b, Vector4 c, Vector4 d)
        {
            this.geometry = "quad";
            this.a = a; this.b = b; this.c = c; this.d = d;
        }

        public sdfQuad(basic.System3D sys, float w, float h)
        {
            this.geometry = "quad";
            this.sys = sys;
            // Halved to get half-extents. Example: w 2 and h 2 give corners at ±1.
            w = w / 2;
            h = h / 2;
            //no local rotation for now, incomputable
            a = new Vector4(-w, h, 0, 1);
            b = new Vector4(w, h, 0, 1);
            c = new Vector4(w, -h, 0, 1);
            d = new Vector4(-w, -h, 0, 1); 
        }

    public override float distance(Vector4 pos, float r = 0)
        {
            if (sys != null)
            {
                pos = localPos(pos);
            }

            Vector3 e0 = (this.b - this.a).Xyz;
            Vector3 e1 = (this.c - this.b).Xyz;
            Vector3 e2 = (this.d - this.c).Xyz;
            Vector3 e3 = (this.a - this.d).Xyz;

            Vector3 v0 = (pos - this.a).Xyz;
            Vector3 v1 = (pos - this.b).Xyz;
            Vector3 v2 = (pos - this.c).Xyz;
            Vector3 v3 = (pos - this.d).Xyz;

            // n is the normal from the first and last edges; all four corners must lie in one
            // plane.
            Vector3 n = Vector3.Cross(e0, e3);

            // Each sign is +1 when the point lies on the inner side of that edge; with the corner
            // order from the second constructor, the inner side faces the centre.
            float d1 = Math.Sign(Vector3.Dot(v0, Vector3.Cross(e0, n)));
            float d2 = Math.Sign(Vector3.Dot(v1, Vector3.Cross(e1, n)));
            float d3 = Math.Sign(Vector3.Dot(v2, Vector3.Cross(e2, n)));
            float d4 = Math.Sign(Vector3.Dot(v3, Vector3.Cross(e3, n)));

            float value;

            // A sum of 3 or more means the projection lies within the edges, so the plane distance
            // is used; otherwise the nearest edge decides. Example: the 2 by 2 quad and pos
            // (0,0,3) give 3 minus r.
            if (d1 + d2 + d3 + d4 < 3) // "or" case, not "and"
            {
                Vector3 pq0 = v0 - e0 * clamp(Vector3.Dot(v0, e0) / dot2(e0), 0, 1);
                Vector3 pq1 = v1 - e1 * clamp(Vector3.Dot(v1, e1) / dot2(e1), 0, 1);
                Vector3 pq2 = v2 - e2 * clamp(Vector3.Dot(v2, e2) / dot2(e2), 0, 1);
                Vector3 pq3 = v3 - e3 * clamp(Vector3.Dot(v3, e3) / dot2(e3), 0, 1);

                value = Math.Min(Math.Min(Math.Min(dot2(pq0), dot2(pq1)), dot2(pq2)), dot2(pq3));
            }
            else        // internal case, 1 point is enough    
            {
                value = Vector3.Dot(n, v0) * Vector3.Dot(n, v0) / dot2(n);
            }
            return (float)Math.Sqrt(value) - r;
                
        }
    }
}
