/*
 * Distance to the segment from v0 to v1, turned into a capsule of radius r; sys is not applied.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;
using OpenTK.Input;

namespace OTK3.sdf
{
    class sdfLine : SDF
    {
        public Vector4 v0;
        public Vector4 v1;


        public sdfLine(Vector4 v0, Vector4 v1)
        {

            this.geometry = "line";
            this.dirty = true;
            this.v0 = v0;
            this.v1 = v1;
        }

        public override float distance(Vector4 pos, float r = 0)
        {
            Vector3 p = pos.Xyz - v0.Xyz;
            Vector3 d = v1.Xyz - v0.Xyz;

            // h is the projection of p onto d as a fraction of the segment, limited by clamp to
            // 0..1 so that points beyond the ends measure to the end point. Example: v0 at the
            // origin, v1 (2,0,0) and pos (3,1,0) give 1.5, clamped to 1, and a distance of √2
            // minus r.
            float h = clamp(Vector3.Dot(p, d) / Vector3.Dot(d, d), 0, 1);

            return ((p - d * h).Length) - r;
        }
    }
}
