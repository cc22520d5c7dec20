/*
 * Distance to an axis-aligned rectangle in the XY plane centered at (x, y) with width w and height
 * h; Z is ignored and r grows the shape.
 */
using System;
using OpenTK;

namespace OTK3.sdf
{
    internal class sdfRect : SDF
    {
        public float x;
        public float y;
        public float w;
        public float h;

        public sdfRect(float x, float y, float w, float h)
        {
            this.x = x;
            this.y = y;
            this.w = w;
            this.h = h;
        }

        public override float distance(Vector4 pos, float r = 0.0f)
        {
            var cx = Math.Abs(pos.X - x) - w * 0.5f;
            var cy = Math.Abs(pos.Y - y) - h * 0.5f;
            var c = new Vector2(Math.Max(cx, 0), Math.Max(cy, 0));
            // E.g. center at the origin, w and h 2: (2,0) gives 1 outside, and (0,0) gives −1 from
            // the inner term.
            return c.Length + Math.Min(Math.Max(cx, cy), 0) - r;
        }
    }
}
