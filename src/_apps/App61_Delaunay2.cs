/*
 * Builds a triangle mesh by incremental point insertion and shows it with the triangle under the
 * mouse highlighted. The constructor starts with one large enclosing triangle and feeds the six
 * polygon vertices into addPoint in order. Each insertion replaces `triList` with a new list. The
 * finished points and triangles are then baked into their layers once. Each frame only the
 * highlight layer is rebuilt from the mouse position, and render stacks the layers with the
 * highlight drawn last so it sits on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OTK3.basic;
using OTK3.mesh;
using OTK3.io;
using OTK3.math;
using OTK3.sdf;
using OTK3.move;
using OTK3._main;
namespace OTK3._apps
{
    class App61_Delaunay2 : App
    {
        Poly2D poly = new Poly2D();
        HWLayer gfxPoints = new HWLayer(FillMode.Points, BlendFunc.Normal);
        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        HWLayer gfxTris = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        HWLayer gfxHighlight = new HWLayer(FillMode.Lines, BlendFunc.Normal);

        List<Tri2D> triList = new List<Tri2D>();

        View3D view = new View3D(-1, 0.01f, 10000);

        public App61_Delaunay2()
        {
            float radius = 320;
            triList.Clear();
            _ = poly.verts.Count;
            // With radius 320 the enclosing triangle has corners (0,-960), (640,320) and
            // (-640,320), so at y=300 it spans x from -630 to 630 and holds every polygon vertex
            // added below.
            Tri2D superTri = new Tri2D(new Vector4(0, -radius * 3, 0, 1), new Vector4(radius * 2, radius, 0, 1), new Vector4(-radius * 2, radius, 0, 1));
            triList.Add(superTri);

            Noise noise = new Noise(123);
            for (int i = 0; i < 30; i++)
            {
                Vector4 v = new Vector4(noise.nextVector3(true) * radius * 0.9f, 1);
                v.Z = 0;
            }

            poly.Add(100,100);
            poly.Add(200,100);
            poly.Add(200,200);
            poly.Add(150,200);
            poly.Add(-10,300);
            poly.Add(0,50);

            // Each vertex that falls inside a triangle swaps one triangle for three, so if all six
            // are found the count printed next is 1 + 6*2 = 13.
            for (int i = 0; i < poly.verts.Count; i++)
            {
                addPoint(poly.verts[i]);
            }

            Console.WriteLine(triList.Count);
           
            drawPoints();
            drawTris();
            
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            gfxHighlight.clear();
            gfxHighlight.color(0, 1, 0, 1);

            view.resize(viewport);
            // Shifts the mouse position so the viewport centre becomes the origin, matching the
            // centred coordinates of the triangles; with an 800x600 viewport the mouse at
            // (400,300) maps to (0,0).
            Vector4 p = new Vector4(input.mpos.X - viewport.Width * 0.5f, input.mpos.Y - viewport.Height*0.5f, 0, 1);
            // Every triangle with a negative distance to the cursor is drawn green, and the layer
            // was cleared above, so only the current frame's hit shows.
            for (int i = 0; i < triList.Count; i++)
            {
                Tri2D tri = triList[i];
                if (tri.distance(p)<0)
                {
                    gfxHighlight.drawTriangle(tri.a, tri.b, tri.c, true);
                }
            }

        }

        /// <summary>
        /// Splits only the first triangle, in list order, whose distance to v is negative into a
        /// fan of three triangles around v, and keeps all others unchanged. A point inside no
        /// triangle leaves the list as it was apart from being copied.
        /// </summary>
        void addPoint(Vector4 v)
        {
            List<Tri2D> nl = new List<Tri2D>();
            int num = triList.Count;
            bool found = false;
            for (int i = 0; i < num; i++)
            {
                Tri2D tri = triList[i];
                if (!found)
                {   
                    if (tri.distance(v)<0)
                    {
                        // The three new triangles reuse the old corners in the order a-b, b-c,
                        // c-a, so they share v and together cover the old triangle.
                        nl.Add(new Tri2D(tri.a, tri.b, v));
                        nl.Add(new Tri2D(tri.b, tri.c, v));
                        nl.Add(new Tri2D(tri.c, tri.a, v));
                        found = true;
                    }
                    else
                    {
                        nl.Add(tri);
                    }
                }
                else
                {
                    nl.Add(tri);
                }
            }

            // The rebuilt list replaces the field only after the loop, so the loop above never
            // reads triangles added during this call.
            triList = nl;
        }

        void drawPoly()
        {
            gfxLines.clear();
            gfxLines.color(1, 1, 1, 1);

            step();

            int num = poly.verts.Count;
            for (int i = 0; i < num; i++)
            {
                gfxPoints.drawPoint(poly.verts[i]);
                // Index (i - 1 + num) % num wraps to the last vertex when i is 0, which closes the
                // outline.
                gfxLines.drawLine(poly.verts[(i - 1 + num) % num], poly.verts[i]);
            }
        }

        void drawPoints()
        {
            gfxPoints.clear();
            gfxPoints.color(1, 0, 0, 1);

            int num = poly.verts.Count;
            for (int i = 0; i < num; i++)
            {
                gfxPoints.drawPoint(poly.verts[i]);
            }
        }

        void drawTris()
        {
            gfxTris.clear();
            gfxTris.color(1,1,0,1);
            for (int i = 0; i < triList.Count; i++)
            {
                Tri2D t = triList[i];
                gfxTris.drawTriangle(t.a, t.b, t.c,true);
            }
        }

        void step()
        {
            int num = poly.verts.Count;
            for (int i = 0; i < num; i++)
            {
            
            }
        }

        /// <summary>
        /// For each triangle it computes the circumcircle, draws it, and splits the triangle around
        /// the circumcentre when v lies strictly inside that circle. The distance from corner a to
        /// the centre serves as the radius.
        /// </summary>
        void testPoint(Vector4 v)
        {
            List<Tri2D> nl = new List<Tri2D>();
            for (int i = 0; i < triList.Count; i++)
            {
                Tri2D t = triList[i];

                gfxTris.drawTriangle(t.a, t.b, t.c, true);
                Vector4 circle = t.circum();
                float rd = Vector3.Distance(t.a.Xyz, circle.Xyz);
                gfxPoints.drawPoint(circle);
                gfxTris.drawCircle(circle.X, circle.Y, rd, 1);

                if (Vector3.Distance(v.Xyz, circle.Xyz) < rd)
                {
                    nl.Add(new Tri2D(t.a, t.b, circle));
                    nl.Add(new Tri2D(t.b, t.c, circle));
                    nl.Add(new Tri2D(t.c, t.a, circle));
                }
                else
                {
                    nl.Add(t);
                }
            }

            triList = nl;
        }

        /// <summary>
        /// Layers are drawn in this order, so points cover triangle edges and the green highlight
        /// covers everything.
        /// </summary>
        public override void render(HWRenderer renderer)
        {
             renderer.drawLayer(gfxTris);
              renderer.drawLayer(gfxLines);
              renderer.drawLayer(gfxPoints);

            renderer.drawLayer(gfxHighlight);
        }
    }
}
