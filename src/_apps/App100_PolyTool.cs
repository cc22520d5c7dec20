/*
 * Shows a fixed seven-vertex polygon. The constructor fills the outline and point layers once from
 * the polygon's vertices. Each frame, mainloop fits the view to the viewport and render clears the
 * screen and draws the layers in order: gfxTris, outlines, then points. The class also holds 2D
 * helpers for cross products and triangle circumcenters.
 */
using OpenTK;
using OTK3._main;
using System.Collections.Generic;
using System.Linq;
using OTK3.basic;
using OTK3.mesh;

namespace OTK3._apps {
    class App100_PolyTool : App {

        private Polygon poly;
        private HWLayer gfxOutlines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        private HWLayer gfxPoints = new HWLayer(FillMode.Points, BlendFunc.Normal);
        private HWLayer gfxTris = new HWLayer(FillMode.Lines, BlendFunc.Normal);

        private View3D view = new View3D(-3f, 0.01f, 10000f);

        public App100_PolyTool() {
            Vector4 p0 = new Vector4(0f, 0f, 0f,1f);
            Vector4 p1 = new Vector4(20f, 0f, 0f, 1f);
            Vector4 p2 = new Vector4(20f, 10f, 0f, 1f);
            Vector4 p3 = new Vector4(10f, 50f, 0f, 1f);
            Vector4 p4 = new Vector4(-10f, 40f, 0f, 1f);
            Vector4 p5 = new Vector4(-50f, 30f, 0f, 1f);
            Vector4 p6 = new Vector4(-20f, 20f, 0f, 1f);

            this.poly = new Polygon(new Vector4[] { p0, p1, p2, p3, p4, p5, p6 });

            gfxOutlines.clear();
            gfxOutlines.lineWidth = 3f;
            gfxOutlines.color(1f, 1f, 1f, 1f);
            gfxOutlines.drawLines(poly.verts, false);

            gfxPoints.clear();
            gfxPoints.pointSize = 8f;
            gfxPoints.color(1f, 0f, 0f, 1f);
            // The same vertex data as the outline goes into a layer built with FillMode.Points,
            // where pointSize 8 applies.
            gfxPoints.drawLines(poly.verts, false);

            List<Vector2> verts = new List<Vector2>();
            foreach (var vs in poly.verts) {
                verts.Add(vs.Xy);
            }
        }

        public override void mainloop(Rect viewport, InputData input) {
            // This runs every frame, so the view tracks viewport size changes before render uses
            // it.
            view.resize(viewport);
        }

        public override void render(HWRenderer renderer) {
            renderer.clearScreen(.2f, true);

            renderer.setViewport(view, null);
            renderer.drawLayer(gfxTris);
            renderer.drawLayer(gfxOutlines);
            renderer.drawLayer(gfxPoints);
        }

        private float Cross2D(Vector2 a, Vector2 b) {
            return a.X * b.Y - a.Y * b.X;
        }
        /// <summary>
        /// Twice the signed area of triangle abc: positive when counter-clockwise. For example,
        /// a=(0,0), b=(1,0), c=(0,1) gives 1.
        /// </summary>
        private float Cross2D(Vector2 a, Vector2 b, Vector2 c) {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        /// <summary>
        /// Intersects the perpendicular bisectors of AB and AC. For a=(0,0), b=(2,0), c=(0,2):
        /// denominator 4, t=0.5, so the result is (1,0)+(0,2)*0.5=(1,1).
        /// </summary>
        public Vector2 getCircumcenter(Vector2 a, Vector2 b, Vector2 c) {
            Vector2 ab_mid = (a + b) * 0.5f; // Midpoint of AB
            Vector2 ac_mid = (a + c) * 0.5f; // Midpoint of AC

            Vector2 ab = b - a; // Direction vector AB
            Vector2 ac = c - a; // Direction vector AC

            Vector2 abPerp = new Vector2(-ab.Y, ab.X); // Perpendicular to AB
            Vector2 acPerp = new Vector2(-ac.Y, ac.X); // Perpendicular to AC
            Vector2 abMidToAcMid = ac_mid - ab_mid; // Direction vector from ab_mid to ac_mid

            // Solve for intersection of two perpendicular bisectors
            float denominator = Cross2D(abPerp, acPerp);

            // Degenerate (collinear) triangle
            if (denominator == 0) {
                return ab_mid;
            }

            float t = Cross2D(abMidToAcMid, acPerp) / denominator;
            Vector2 circumcenter = ab_mid + abPerp * t;

            return circumcenter;
        }
    }
}
