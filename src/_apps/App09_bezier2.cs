/*
 * Draws a quadratic Bezier curve and the same curve raised to a cubic, then samples both at
 * matching parameters to show they coincide. The constructor builds everything once through test
 * and fills the point and line layers; mainloop does nothing, and render only redraws those layers
 * each frame.
 */
using System;
using OpenTK;
using OTK3._main;

using OTK3.basic;

namespace OTK3._apps
{
    class App09_bezier2 : App
    {
        View3D view = new View3D(-1f, 0.01f, 10000f);
        HWLayer points = new HWLayer(FillMode.Points);
        HWLayer points2 = new HWLayer(FillMode.Points);
        HWLayer lines = new HWLayer(FillMode.Lines);

        public App09_bezier2()
        {
            Console.WriteLine(">>" + 6.1035156e-05f.ToString());
            test();
        }
        public override void mainloop(Rect viewport, InputData input)
        {
            
        }
        private void test()
        {
            view.resize(viewport);

            points.clear();
            points2.clear();
            lines.clear();
            Vector4 p0 = new Vector4(-600, 230, 0, 1);
            Vector4 p1 = new Vector4(-400, -10, 0, 1);
            Vector4 p2 = new Vector4(450, 100, 0, 1);

            // Degree elevation puts the inner cubic controls two thirds of the way from each end
            // toward p1. For c1 that is (-400,-10) - (200,-240)/3 = (-466.67, 70), which is the
            // same as p0 + 2/3(p1 - p0).
            Vector4 c0 = p0;
            Vector4 c1 = p1 - (p1 - p0) * 1f / 3;
            Vector4 c2 = p1 - (p1 - p2) * 1f / 3;
            Vector4 c3 = p2;

            lines.color(1, 1, 1, 1);
            lines.drawLine(p0, p1);
            lines.drawLine(p1, p2);

            lines.color(1, 0.5f, 0.5f, 1);
            lines.drawLine(c0, c1);
            lines.drawLine(c2, c3);
            

            int steps = 20;

            points.color(0.7f, 0.7f, 0.7f, 1);
            points2.color(0.7f, 0.0f, 0.0f, 1);

            for (int i = 0; i < steps; i++)
            {
                // t runs 0, 0.05 … 0.95. The loop stops before t = 1, so the end point p2 is drawn
                // only by the separate call below.
                float t = (float)i / steps;
                Vector4 v0 = getQuadratic(t, p0, p1, p2);
                Vector4 v1 = getCubic(t, c0, c1, c2, c3);
                //^--- brings identical results,

                points.drawPoint(v0);
                points2.drawPoint(v1);

                // Prints the gap between the two samples. The cubic is an elevation of the
                // quadratic, so the values stay near zero apart from float rounding.
                Console.WriteLine(i + " " + (v0 - v1).Length);
            }

            points.color(1, 1, 1, 1);
            points.pointSize = 3;
            points2.pointSize = 5;
            points.drawPoint(p0);
            points.drawPoint(p1);
            points.drawPoint(p2);
            points2.color(1, 0, 0, 1); ;
            points2.drawPoint(c0);
            points2.drawPoint(c1);
            points2.drawPoint(c2);
            points2.drawPoint(c3);
            
        }

        /// <summary>
        /// De Casteljau evaluation: blend along each control leg with t, then blend those two
        /// results with the same t.
        /// </summary>
        private Vector4 getQuadratic(float t, Vector4 q0, Vector4 q1, Vector4 q2)
        {
            Vector4 q3 = q0 * (1 - t) + q1 * t;
            Vector4 q4 = q1 * (1 - t) + q2 * t;

            return q3 * (1 - t) + q4 * t;
        }
        /// <summary>
        /// One round of blending turns the four cubic controls into three, and getQuadratic
        /// finishes from there.
        /// </summary>
        private Vector4 getCubic(float t, Vector4 c0, Vector4 c1, Vector4 c2, Vector4 c3)
        {
            Vector4 c4 = c0 * (1 - t) + c1 * t;
            Vector4 c5 = c1 * (1 - t) + c2 * t;
            Vector4 c6 = c2 * (1 - t) + c3 * t;

            return getQuadratic(t, c4, c5, c6);
        }

        public override void render(HWRenderer renderer)
        {
            renderer.clearScreen(0.3f);

            renderer.drawLayer(lines);
            renderer.drawLayer(points2);
            renderer.drawLayer(points);
        }
    }   
}
