/*
 * Approximate signed distance to an ellipsoid with semi-axes radii around the origin of sys; the
 * first constructor builds sys from a centre point.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;
using OpenTK.Input;

namespace OTK3.sdf
{
    class sdfEllipsoid : SDF
    {
        public Vector3 radii;

        //special case: center.xyz uses system3d, radii.xyz scales it

        public sdfEllipsoid(Vector4 center, Vector3 radii)
        {
            this.geometry = "ellipsoid";
            sys = new basic.System3D(center);
            
            this.radii = radii;
        }

        public sdfEllipsoid(basic.System3D sys, Vector3 radii)
        {
            this.geometry = "ellipsoid";
            this.sys = sys;
            this.radii = radii;
        }

        public override float distance(Vector4 pos, float r = 0)
        {
            // localPos is applied with no null check here, so sys must be set.
            pos = localPos(pos);

            float k0 = cmpDiv(pos.Xyz, radii).Length;
            float k1 = cmpDiv(pos.Xyz, radii * radii).Length;
            // k0 is 1 on the surface, so the value is zero there, negative inside and positive
            // outside.
            return k0 * (k0 - 1) / k1 - r;
        }
    }
}
