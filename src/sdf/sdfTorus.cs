/*
 * Distance to a torus lying in the local XY plane around the Z axis, with ring radius r0 and tube
 * radius r1.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;
using OpenTK.Input;

namespace OTK3.sdf
{
    class sdfTorus : SDF
    {
        public float r0, r1;

        public sdfTorus(float r0, float r1)
        {
            this.r0 = r0;
            this.r1 = r1;
        }

        public override float distance(Vector4 pos, float r = 0)
        {
            if (sys != null)
            {
                pos = localPos(pos);
            }
            
            // Example: r0 2, r1 0.5 and pos (2,0,1) give d (0,1) and a distance of 0.5.
            Vector2 d = new Vector2(pos.Xy.Length - r0, pos.Z);
            return d.Length - r1;
        }
    }
}
