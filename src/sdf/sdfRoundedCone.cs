/*
 * Rounded cone between end a with radius r1 and end b with radius r2 on the local up axis,
 * evaluated after mapping the point into sys's local space.
 */
using System;
using OpenTK;
using OTK3.basic;

namespace OTK3.sdf
{
    internal class sdfRoundedCone : SDF
    {
        public Vector3 a;
        public Vector3 b;
        public float r1;
        public float r2;

        /// <summary>
        /// Axis endpoints are built along the local up axis; distance() maps into sys's local space
        /// first.
        /// </summary>
        public sdfRoundedCone(System3D sys, float h, float r1, float r2)
        {
            geometry = "roundedcone";
            this.sys = sys;
            a = Vector3.UnitY * -h * 0.5f;
            b = Vector3.UnitY * h * 0.5f;
            this.r1 = r1;
            this.r2 = r2;
        }

        /// <summary>
        /// Squared quantities are scaled by l2 to avoid divisions and il2 undoes it; the three
        /// returns are the b sphere, the a sphere and the slanted side. E.g. h 2, r1 = r2 = 1 at
        /// local (0,3,0): l2 4, y 8, z 4, x2 0, z2 64, so 8·0.25 − 1 = 1.
        /// </summary>
        public override float distance(Vector4 pos, float r = 0.0f)
        {
            pos = localPos(pos);

            var ba = b - a;
            float l2 = Vector3.Dot(ba, ba);
            float rr = r1 - r2;
            float a2 = l2 - rr * rr;
            float il2 = 1.0f / l2;

            var pa = pos.Xyz - a;
            float y = Vector3.Dot(pa, ba);
            float z = y - l2;
            float x2 = dot2(pa * l2 - ba * y);
            float y2 = y * y * l2;
            float z2 = z * z * l2;

            float k = Math.Sign(rr) * rr * rr * x2;
            if (Math.Sign(z) * a2 * z2 > k)
            {
                return (float)Math.Sqrt(x2 + z2) * il2 - r2;
            }

            if (Math.Sign(y) * a2 * y2 < k)
            {
                return (float)Math.Sqrt(x2 + y2) * il2 - r1;
            }

            return (float)(Math.Sqrt(x2 * a2 * il2) + y * rr) * il2 - r1;
        }
    }
}
