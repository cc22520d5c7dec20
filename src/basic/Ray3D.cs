/*
 * Represents a ray as a homogeneous origin point and a 3D direction, with helpers to build it from
 * two points, sample points along it and find its point nearest another ray.
 */
using OpenTK;

namespace OTK3.basic
{
    class Ray3D
    {
        public Vector4 pos;
        public Vector3 dir;

        public Ray3D()
        {

        }
        public Ray3D(Vector4 pos, Vector3 dir)
        {
            this.pos = pos;
            this.dir = dir;
        }

        public Ray3D(Vector3 pos, Vector3 dir)
        {
            this.pos = new Vector4(pos, 1);
            this.dir = dir;
        }

        public static Ray3D fromPositions(Vector4 p1, Vector4 p2)
        {
            // The direction is normalized so rayAt's t is a distance, e.g. p1=(0,0,0,1),
            // p2=(0,0,2,1) gives dir (0,0,1).
            return new Ray3D(p1, (p2-p1).Xyz.Normalized());
        }


        public void fromPoints(Vector4 v0, Vector4 v1)
        {
            pos = v0;
            dir = (v1-v0).Xyz;
            dir.Normalize();
        }

        public Vector4 rayAt(float t)
        {
            // pos.W is ignored and W is always 1.
            return new Vector4(pos.Xyz + dir * t, 1);
        }

        public Ray3D clone()
        {
            return (new Ray3D(pos, dir));
        }

        public void copyFrom(Ray3D ray)
        {
            pos = ray.pos;
            dir = ray.dir;
        }

        public Vector4 rayDist(Ray3D ray2)
        {
            // point on this ray closest to another line / ray.
            Vector3 n1 = Vector3.Cross(dir, ray2.dir);
            Vector3 n2 = Vector3.Cross(ray2.dir, n1);
            // t1 is where this ray meets the plane containing ray2 and n1; parallel rays make n1
            // zero, so t1 is not finite.
            float t1 = Vector3.Dot((ray2.pos.Xyz - pos.Xyz), n2) / Vector3.Dot(dir, n2);
            return rayAt(t1);
        }
    }
}
