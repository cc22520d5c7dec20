/*
 * Triangle primitive offering an unsigned distance for field queries, a face normal, and a ray
 * intersection test used by the triangle soup.
 */
using System;
using OpenTK;
using OTK3.basic;

namespace OTK3.sdf
{
    internal class sdfTriangle : SDF
    {
        public Vector4 a;
        public Vector4 b;
        public Vector4 c;

        public sdfTriangle(Vector4 a, Vector4 b, Vector4 c)
        {
            this.a = a;
            this.b = b;
            this.c = c;
        }

        public Vector4 getNormal()
        {
            var ba = b.Xyz - a.Xyz;
            var ca = c.Xyz - a.Xyz;

            var n = Vector3.Cross(ba, ca);
            // Orientation follows the right-hand rule on a, b, c.
            return new Vector4(n.Normalized(), 0);
        }

        public float castNewRay(Ray3D ray, float len, float rad)
        {
            Console.WriteLine("x");
            return rayHit(ray);
        }

        public float rayHit(Ray3D ray)
        {
            //https://www.scratchapixel.com/lessons/3d-basic-rendering/ray-tracing-rendering-a-triangle/moller-trumbore-ray-triangle-intersection
            var ba = b.Xyz - a.Xyz;
            var ca = c.Xyz - a.Xyz;
            var ao = ray.pos.Xyz - a.Xyz;
            var P = Vector3.Cross(ba, ca);
            var Q = Vector3.Cross(ao, ray.dir);

            float d = Vector3.Dot(ray.dir, P);

            if (Math.Abs(d) < 0.001)
            {
                // most likely this is a ray that is encapsulated in the plane of the triangle, which reports it as a hit..
                // .. or a wandering ray that does not point inside
                return -1; // these cases give rise to possible cracks..
            }

            float i = 1 / d;

            // u and v are the barycentric weights of b and c, t the distance along ray.dir in
            // multiples of its length; a hit needs u, v ≥ 0 and u + v ≤ 1, which also bounds v. A
            // negative t, behind the origin, is returned unchanged and callers test t ≥ 0.
            float u = i*Vector3.Dot(-Q, ca);
            float v = i*Vector3.Dot(Q, ba);
            float t = i*Vector3.Dot(-P, ao);

            if (u < 0 | u > 1 | v < 0 | u + v > 1)
            {
                t = -1;
            }

            return t;
        }

        public override float distance(Vector4 pos, float r = 0.0f)
        {
            if (sys != null)
            {
                pos = localPos(pos);
            }

            var ba = b.Xyz - a.Xyz;
            var pa = pos.Xyz - a.Xyz;
            var cb = c.Xyz - b.Xyz;
            var pb = pos.Xyz - b.Xyz;
            var ac = a.Xyz - c.Xyz;
            var pc = pos.Xyz - c.Xyz;

            var nor = Vector3.Cross(ba, ac);

            // Each sign is positive on the inner side of one edge; only when the sum reaches 2
            // (all inside, or two inside and one on an edge line) is the point over the face,
            // otherwise it is nearest an edge.
            double sign1 = Math.Sign(Vector3.Dot(pa, Vector3.Cross(ba, nor)));
            double sign2 = Math.Sign(Vector3.Dot(pb, Vector3.Cross(cb, nor)));
            double sign3 = Math.Sign(Vector3.Dot(pc, Vector3.Cross(ac, nor)));

            float res;

            if (sign1 + sign2 + sign3 < 2.0)
            {
                // Each t clamps the point's projection onto an edge to that segment, and the
                // smallest squared distance to the three clamped points is kept.
                float t1 = clamp(Vector3.Dot(ba, pa) / dot2(ba), 0.0f, 1.0f);
                float t2 = clamp(Vector3.Dot(cb, pb) / dot2(cb), 0.0f, 1.0f);
                float t3 = clamp(Vector3.Dot(ac, pc) / dot2(ac), 0.0f, 1.0f);
                ba = ba * t1;
                cb = cb * t2;
                ac = ac * t3;
                res = Math.Min(Math.Min(dot2(ba - pa), dot2(cb - pb)), dot2(ac - pc));
            }
            else
            {
                // Squared distance to the plane: (nor·pa)² / |nor|².
                res = Vector3.Dot(nor, pa) * Vector3.Dot(nor, pa) /
                      dot2(nor);
            }

            return (float)Math.Sqrt(res) - r;
        }
    }
}
