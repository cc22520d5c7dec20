/*
 * Visual test of 2D capsule overlap. Each frame, mainloop rebuilds two seeded random capsules, one
 * of them starting at the mouse, and test_Parallelogram reduces the gap between their core
 * segments to a signed point-to-polygon distance. The capsules turn red when that gap is below the
 * sum of their radii and green otherwise, and the closest-point connector and the parallelogram
 * are drawn with them.
 */
using System;
using OpenTK;
using OTK3.basic;
using  OTK3._main;
using OTK3.math;
namespace OTK3._apps.action_2023
{
    struct Capsule
    {
        public Vector2 a;
        public Vector2 b;
        public float r;
        public Capsule(Vector2 a, Vector2 b, float r)
        {
            this.a = a; this.b = b; this.r = r;
        }
        /// <summary>
        /// Returns the vector from p to the closest point of segment a-b, so its length is the
        /// distance. For a (0,0), b (10,0) and p (5,3): h = 50/100 = 0.5 and the result is (0,-3).
        /// If a equals b, the ratio is 0/0 and the result is NaN.
        /// </summary>
        public Vector2 dSegment(Vector2 p)
        {
            Vector2 pa = p - a, ba = b - a;
            float h = AppCapsule.clamp(Vector2.Dot(pa, ba) / Vector2.Dot(ba, ba), 0, 1);
            return ba * h - pa;
        }
    }
    class AppCapsule : App
    {
        public AppCapsule()
        {
            title = "lines";
        }

        public static float clamp(float v, float a, float b)
        {
            return Math.Max(a, Math.Min(b, v));
        }
        void test_Parallelogram(Capsule c0, Capsule c1)
        {
            Vector2 dd = c0.a - c0.b;

            // Since c0(s) = c0.a - s*dd, the gap c0(s) - c1(t) equals c0.a minus a point c1(t) +
            // s*dd of this parallelogram. The distance from c0.a to the parallelogram is therefore
            // the segment-to-segment distance, and it is negative when the segments cross.
            Vector2[] verts = new Vector2[4]
            {
                c1.a, c1.b,
                c1.b+dd, c1.a+dd,
            };
            Vector2 pos = new Vector2(0, 0);
            //distance
            float d;
            Vector2 dir;
            int surface;
            d = dPolygon(c0.a, verts, out dir, out surface);
            Vector2 rep;
            // The closest edge id picks the pair: 1 is c1 itself against c0.a, 3 is c1 shifted by
            // dd against c0.b, and 2 and 0 sweep c1.b and c1.a against c0. For 2 and 0, dir is
            // flipped so that rep - dir still lands on the other segment.
            switch (surface)
            {
                case 1:
                    rep = c0.a;
                    break;
                case 2:
                    rep = c1.b;
                    dir = -dir;
                    break;
                case 3:
                    rep = c0.b;
                    break;
                default:
                    rep = c1.a;
                    dir = -dir;
                    break;
            }
            if (d < c0.r + c1.r)
                gfxLines.color(1, 0, 0, 1);
            else
                gfxLines.color(0, 1, 0, 1);
            drawCapsule(c0);
            drawCapsule(c1);

            gfxLines.color(0, 0.5f, 1, 1);
            gfxLines.drawLine(rep, rep - dir);
            gfxLines.color(0.5f, 1);
            
            //intersection circle
            gfxLines.drawCircle(c0.a.X + pos.X, c0.a.Y + pos.Y, c0.r + c1.r, 1);
            gfxLines.color(0.5f, 1);
            gfxLines.drawLine(verts[0] + pos, verts[1] + pos);
            gfxLines.drawLine(verts[1] + pos, verts[2] + pos);
            gfxLines.drawLine(verts[2] + pos, verts[3] + pos);
            gfxLines.drawLine(verts[3] + pos, verts[0] + pos);
        }
        /// <summary>
        /// Signed distance to a closed polygon. The magnitude is the smallest point-to-edge
        /// distance, and the sign flips for each edge that the horizontal ray from p crosses, so it
        /// is negative inside. id is the closest edge i, which runs from verts[i-1] (the last
        /// vertex when i is 0) to verts[i], and dir is p minus that edge's closest point. Empty
        /// input returns float.MaxValue.
        /// </summary>
        public float dPolygon(Vector2 p, Vector2[] verts, out Vector2 dir, out int id)
        {
            dir = default;
            id = 0;
            if (verts.Length == 0)
                return float.MaxValue;

            // Edge 0 ends at verts[0], so its distance never exceeds this starting value, and dir
            // and id stay valid.
            float md = Vector2.Dot(p - verts[0], p - verts[0]);
            float s = 1.0f;

            int i = 0, j = verts.Length - 1;
            for (; i < verts.Length; j = i, i++)
            {
                Vector2 e = verts[j] - verts[i];
                Vector2 w = p - verts[i];
                float t = clamp(Vector2.Dot(w, e) / Vector2.Dot(e, e), 0, 1);

                float x = w.X - e.X * t;
                float y = w.Y - e.Y * t;

                Vector2 d = new Vector2(x, y);
                float lenSq = Vector2.Dot(d, d);
                if (i == 0)
                    dir = d;
                if (lenSq < md)
                {
                    md = lenSq;
                    dir = d;
                    id = i;
                }

                bool c1 = p.Y >= verts[i].Y;
                bool c2 = p.Y < verts[j].Y;
                bool c3 = e.X * w.Y > e.Y * w.X;

                if (c1 && c2 && c3 || !c1 && !c2 && !c3)
                    s *= -1;


            }

            return s * (float)Math.Sqrt(md);
        }
        /// <summary>
        /// Takes the smallest of the four endpoint-to-segment distances, drawing each candidate,
        /// and colours the winner by the radius sum.
        /// </summary>
        void test_LineMinimum(Capsule c0, Capsule c1)
        {
            float dd = float.MaxValue;
            gfxLines.color(0.2f, 0.5f, 0.5f, 1);
            Vector2 p;
            Vector2 d;

            //closest_points_between_two_line_segements
            Vector2 v0 = c0.a;
            Vector2 v1 = c1.dSegment(v0);
            gfxLines.drawLine(v0, v0 + v1);
            float l = v1.Length;
            dd = l;
            p = v0;
            d = v1;

            v0 = c0.b;
            v1 = c1.dSegment(v0);
            gfxLines.drawLine(v0, v0 + v1);
            l = v1.Length;
            if (l < dd)
            {
                dd = l;
                p = v0;
                d = v1;
            }
            gfxLines.color(0.5f, 0.2f, 0.5f, 1);
            v0 = c1.a;
            v1 = c0.dSegment(v0);
            gfxLines.drawLine(v0, v0 + v1);
            l = v1.Length;
            if (l < dd)
            {
                dd = l;
                p = v0;
                d = v1;
            }
            v0 = c1.b;
            v1 = c0.dSegment(v0);
            gfxLines.drawLine(v0, v0 + v1);
            l = v1.Length;
            if (l < dd)
            {
                dd = l;
                p = v0;
                d = v1;
            }
            if (dd < c0.r + c1.r)
                gfxLines.color(1, 0, 0, 1);
            else
                gfxLines.color(0, 1, 0, 1);
            gfxLines.drawLine(p, p + d);
        }
        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        Noise noise = new Noise(123);
        uint seed = 123;
        public override void mainloop(Rect viewport, InputData input)
        {
            if (input.mClick)
                seed++;

            // Resetting to the same seed each frame keeps both capsules fixed; a click moves on to
            // the next seed.
            noise.reset(seed);

            gfxLines.clear();

            Vector2 p0 = input.mpos.Xy - new Vector2(viewport.Width / 2, viewport.Height / 2);
            Vector2 d0 = noise.nextVector3(true).Xy;
            // Length is NextFloat*200+150 and radius is NextFloat*20+5, so draws of 0.5 give 250
            // and 15.
            d0 = d0.Normalized() * (noise.NextFloat() * 200 + 150);
            float r0 = noise.NextFloat() * 20 + 5;
            Capsule c0 = new Capsule(p0, p0 + d0, r0);

            Vector2 p1 = new Vector2(0, 0);
            Vector2 d1 = noise.nextVector3(true).Xy;
            d1 = d1.Normalized() * (noise.NextFloat() * 200 + 150);
            float r1 = noise.NextFloat() * 20 + 5;
            Capsule c1 = new Capsule(p1 - d1 * 0.5f, p1 + d1 * 0.5f, r1);

            gfxLines.color(1, 1);
            drawCapsule(c0);
            drawCapsule(c1);
            test_Parallelogram(c0, c1);
        }
        void drawCapsule(Capsule c)
        {
            gfxLines.drawCircle(c.a.X, c.a.Y, c.r, 1);
            gfxLines.drawCircle(c.b.X, c.b.Y, c.r, 1);
            Vector2 rn = c.b - c.a;
            // Unit perpendicular to the axis; the two side lines sit r away from the axis, one on
            // each side.
            rn = new Vector2(rn.Y, -rn.X).Normalized();
            gfxLines.drawLine(c.a + rn * c.r, c.b + rn * c.r);
            gfxLines.drawLine(c.a - rn * c.r, c.b - rn * c.r);
        }
        public override void render(HWRenderer renderer)
        {
            renderer.clearScreen(0.2f, true);
            gfxLines.renderTo(renderer);
        }
    }
}
