/*
 * Base for signed distance shapes: subclasses override distance(pos, r), and the rest is built on
 * it, namely surface gradient and projection, sphere-traced ray casts, closest-approach search,
 * occlusion and picking. localPos maps points into sys's local space through a cached inverse that
 * is rebuilt only while dirty is true.
 */
using System;
using OpenTK;
using OTK3.basic;

namespace OTK3.sdf
{
    internal class SDF
    {
        public string geometry = "none";

        public string key = "";

        public System3D sys;

        /// <summary>
        /// Must be set to true after sys.mat changes, otherwise localPos keeps using the old
        /// inverse.
        /// </summary>
        public bool dirty = true;

        public float smoothness = 0.0f;
        
        public bool active = true;

        static float e = 0.0001f;

        static Vector4 exp = new Vector4(e, 0, 0, 0);
        static Vector4 exn = new Vector4(-e, 0, 0, 0);
        static Vector4 eyp = new Vector4(0, e, 0, 0);
        static Vector4 eyn = new Vector4(0, -e, 0, 0);
        static Vector4 ezp = new Vector4(0, 0, e, 0);
        static Vector4 ezn = new Vector4(0, 0, -e, 0);

        public float dot2(Vector4 v)
        {
            return Vector4.Dot(v, v);
        }

        public float dot2(Vector3 v)
        {
            return Vector3.Dot(v, v);
        }

        public float clamp(float n, float lo, float hi) // why is there no ~!?#$ Math.Clamp()..
        {
            return Math.Min(Math.Max(n, lo), hi);
        }

        public Vector3 cmpDiv(Vector3 a, Vector3 b) // cant believe that this is also not part of the math libary..
        {
            return new Vector3(a.X / b.X, a.Y / b.Y, a.Z / b.Z);
        }

        public virtual float distance(Vector4 pos, float r = 0.0f)
        {
            return 0.0f;
        }

        public virtual float distance(Vector4 pos, out string key, float r = 0.0f)
        {
            key = this.key;
            return distance(pos, r);
        }

        public SDF sdfPick(Ray3D ray, float maxD, float rayWidth)
        {
            float hitT;
            return sdfPick(ray, maxD, rayWidth, out hitT);
        }

        public virtual SDF sdfPick(Ray3D ray, float maxD, float rayWidth, out float hitT)
        {
            // The hit is a fraction of the segment to maxD; anything below 1 means the surface was
            // reached before its end.
            hitT = castRay(ray.pos, ray.rayAt(maxD), rayWidth);
            if (hitT < 1)
            {
                return this;
            }

            return null;
        }

        Matrix4 inv;

        public Vector4 localPos(Vector4 pos)
        {
            if (sys == null)
            {
                return pos;
            }

            if (dirty)
            {
                inv = sys.mat.Inverted();
                dirty = false;
            }

            return pos * inv;
        }

        public Vector3 getGradient(Vector4 pos) // using calculus unfortunately does not see very effective..
        {
            float gx = distance(pos + exp);
            float gxn = distance(pos + exn);

            float gy = distance(pos + eyp);
            float gyn = distance(pos + eyn);

            float gz = distance(pos + ezp);
            float gzn = distance(pos + ezn);

            // Each component is d(p−e) − d(p+e), so after normalizing the vector points downhill,
            // toward decreasing distance; where the samples are equal it stays zero.
            Vector3 ng = new Vector3(gxn - gx, gyn - gy, gzn - gz);
            float l = ng.Length;
            if (l > 0)
            {
                ng *= 1 / l;
            }

            return ng;
        }

        public Vector4 surfaceProjection(Vector4 pos, float amount = 1.0f)
        {
            if (amount == 0)
            {
                return pos;
            }

            Vector3 grad = getGradient(pos);
            float dist = distance(pos) * amount;
            // Steps along the downhill gradient by the distance times amount: for a unit sphere at
            // the origin and pos (3,0,0), grad (−1,0,0) and dist 2 give (1,0,0) on the surface; w
            // is reset to 1.
            return new Vector4(pos.Xyz + grad * dist, 1);
        }

        public virtual float castRay(Vector4 p0, Vector4 p1, float rad = 0, float precision = 1E-04f)
        {
            float t = 0.0f;
            float m = 1.0f;
            Vector4 p;
            float len = (p1 - p0).Length;
            // Sphere tracing in segment fractions: each step adds distance divided by length to t,
            // e.g. length 10 and distance 2 add 0.2; it stops past the end or within precision,
            // and a start inside the shape gives a negative step, ends the loop and clamps to 0.
            while (t < 1.0 && m > precision)
            {
                p = p0 * (1 - t) + p1 * t;
                m = distance(p, rad);
                t += m / len;
            }

            return Math.Max(0.0f, Math.Min(1.0f, t));
        }

        public virtual float castRay(Ray3D ray, float len, float rad, float precision = 1E-04f)
        {
            float t = 0.0f;
            float m = 1.0f;
            Vector4 p0 = ray.pos;
            // Same march, with the end point at ray.pos + ray.dir * len and len as the divisor.
            Vector4 p1 = new Vector4(p0.Xyz + ray.dir * len, 1);
            Vector4 p;
            float aLen = len;
            while (t < 1.0 && m > precision)
            {
                p = p0 * (1 - t) + p1 * t;
                m = distance(p, rad);
                t += m / aLen;
            }

            return Math.Max(0.0f, Math.Min(1.0f, t));
        }

        public virtual float rayDist(Ray3D ray, float len, float rad = 0, float precision = 1E-04f)
        {
            float rt = 1.0f;
            float rd = len;
            float t = 0.0f;
            float m = 1.0f;
            Vector4 p0 = ray.pos;
            Vector4 p1 = new Vector4(p0.Xyz + ray.dir * len, 1);
            Vector4 p;
            float aLen = len;
            // Advances t by at most precision per step, so the default allows up to 10000 distance
            // calls, and remembers the t of the smallest distance; a closest point at t 0 is
            // reported as 1, the same as when nothing closer than len was found.
            while (t < 1.0 && m > precision)
            {
                p = p0 * (1 - t) + p1 * t;
                m = distance(p, rad);
                if (m < rd)
                {
                    rd = m;
                    rt = t;
                }

                t += Math.Min(precision, m / aLen);
            }

            if (rt == 0)
            {
                rt = 1;
            }

            return Math.Max(0.0f, Math.Min(1.0f, rt));
        }

        public float getOcclusion(Vector4 p0, Vector4 n, float t0, int iterations)
        {
            Vector4 p;
            float stepSize = 2.0f;
            float t = t0;
            float len = t0;
            // Steps along n from t0 by each distance capped at 2, while len grows by itself capped
            // at 2; e.g. t0 1 and two steps with distances of at least 2 give t 5 and len 4, so
            // 1.25.
            for (int i = 0; i < iterations; i++)
            {
                p = p0 + n * t;
                double d = distance(p);
                t += (float)Math.Min(stepSize, d);
                len += Math.Min(stepSize, len);
            }

            return t / len;
        }
    }
}
