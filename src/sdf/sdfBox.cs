/*
 * Signed distance to an axis-aligned box with half-extents radii, centred on the origin or on sys
 * when one is given.
 */
using System;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;
using OpenTK.Input;

namespace OTK3.sdf
{
    class sdfBox : SDF
    {
        public Vector3 radii;

        public sdfBox(Vector3 radii)
        {
            this.geometry = "box";
            this.radii = radii;
        }

        public sdfBox(basic.System3D sys, Vector3 radii)
        {
            this.geometry = "box";
            this.sys = sys;
            this.radii = radii;
        }

        public override float distance(Vector4 pos, float r = 0)
        {
            if (sys != null)
            {
                pos = localPos(pos);
            }

            Vector3 d = new Vector3(Math.Abs(pos.X), Math.Abs(pos.Y), Math.Abs(pos.Z)) - radii;
            Vector3 d2 = new Vector3(Math.Max(d.X, 0), Math.Max(d.Y, 0), Math.Max(d.Z, 0));
            // Outside, the result is the length of the positive excess; inside, it is the largest
            // negative excess. Example with radii (1,1,1): pos (3,0,0) gives 2 and pos (0.5,0,0)
            // gives -0.5. r thickens the box.
            return d2.Length + Math.Min(Math.Max(d.X, Math.Max(d.Y, d.Z)), 0) - r;
        }
    }
}
