/*
 * Sphere distance: length from center minus rad minus r, e.g. center at the origin, rad 1, r 0.5
 * and point (3,0,0) give 1.5.
 */
using OpenTK;
using OTK3.basic;

namespace OTK3.sdf
{
    internal class sdfSphere : SDF
    {
        public Vector4 center;
        public float rad;

        public sdfSphere(Vector4 center, float rad)
        {
            geometry = "sphere";
            dirty = true;
            this.center = center;
            this.rad = rad;
            sys = new System3D(center);
        }

        public override float distance(Vector4 pos, float r = 0.0f)
        {
            var len = (pos.Xyz - center.Xyz).Length;
            return len - rad - r;
        }
    }
}
