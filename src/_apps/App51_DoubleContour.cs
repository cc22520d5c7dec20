/*
 * Sets up a 3D scene whose point layer receives, once in the constructor, a ring of 20 points on
 * the plane y = -2 around the origin. Each mainloop call resizes the view for the viewport and
 * camera, and render clears the screen before drawing the line layer and then the point layer.
 */
using System;
using System.Collections.Generic;
using OTK3._main;
using OTK3.basic;
using OpenTK;

namespace OTK3._apps
{
    class App51_DoubleContour : App
    {
        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        HWLayer gfxPoints = new HWLayer(FillMode.Points, BlendFunc.Normal);

        View3D view3D = new View3D(90, 0.01f, 10000);
        System3D cam = new System3D(0, 0, -10);

        List<float> outline1 = new List<float>();
        List<float> outline2 = new List<float>();


        public App51_DoubleContour():base()
        {

            addPoints(outline1, 0.4f, 
                    0.4f, 0.4f, 0.4f,
                    0.4f, 0.4f, 0.4f);

            addPoints(outline2, 0.4f,
                    0.4f, 0.4f, 0.4f,
                    0.4f, 0.4f, 0.4f);

            for (int a = 0; a < 20; a++)
            {
                // a/10 turns the step into a multiple of pi, so a = 0..19 spans 0 to 1.9 pi in
                // 18-degree steps; for example, a = 5 gives pi/2, so x = 0 and z = 3.
                float arad = (float)((a / 10f) * Math.PI);
                float x = (float)Math.Cos(arad) * 3;
                float z = (float)Math.Sin(arad) * 3;
                gfxPoints.drawPoint(new Vector4(x, -2, z, 1));
            }
        }

        /// <summary>
        /// Appends the values in the order given; params lets callers list them inline.
        /// </summary>
        void addPoints(List<float> target, params float[] positions)
        {
            foreach (float pos in positions)
            {
                target.Add(pos);
            }
        }
        public override void mainloop(Rect viewport, InputData input)
        {
            view3D.resize(viewport, cam);
        }

        public override void render(HWRenderer renderer)
        {
            renderer.setViewport(view3D, null);
            // Clears the screen before the layers are drawn.
            renderer.clearScreen(0.3f, true);

            renderer.drawLayer(gfxLines);
            renderer.drawLayer(gfxPoints);
        }
    }
}
