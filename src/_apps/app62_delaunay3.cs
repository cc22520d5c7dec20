/*
 * Shows a Delaunay triangulation of 60 generated points together with the Voronoi edges derived
 * from it. The constructor does all the work once, with each point shifted by (-400,-300) so the
 * 800x600 generation area is centred on the origin. The triangle result feeds the Voronoi step,
 * and render draws the three baked layers in a fixed stacking order.
 */
using System.Collections.Generic;
using OpenTK;
using OTK3.basic;
using OTK3._main;
using OTK3.io;
using OTK3.math;
using OTK3.move;
using OTK3._apps.delaunay;


namespace OTK3._apps
{
    class App62_Delaunay3 : App
    {
        DelaunayTriangulator delaunay = new DelaunayTriangulator();
        Voronoi voronoi = new Voronoi();

        HWLayer gfxPoints = new HWLayer(FillMode.Points, BlendFunc.Normal);
        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        HWLayer gfxLines2 = new HWLayer(FillMode.Lines, BlendFunc.Normal);

        public App62_Delaunay3()
        {
            // Points are generated inside 800x600, which is why every coordinate below subtracts
            // 400 and 300.
            List<Point> points = delaunay.GeneratePoints(60, 800, 600);
            gfxPoints.color(1, 0, 0, 1);
            foreach (Point point in points)
            {
                gfxPoints.drawPoint(new Vector4((float)point.X-400, (float)point.Y-300, 0,1));
            }

            

            // diagram
            IEnumerable<Triangle> trianglesByDel = delaunay.BowyerWatson(points);
            gfxLines.color(1, 1, 1, 1);
            foreach (Triangle t in trianglesByDel)
            {

                Vector4 a = new Vector4((float)t.Vertices[0].X - 400, (float)t.Vertices[0].Y - 300, 0, 1);
                Vector4 b = new Vector4((float)t.Vertices[1].X - 400, (float)t.Vertices[1].Y - 300, 0, 1);
                Vector4 c = new Vector4((float)t.Vertices[2].X - 400, (float)t.Vertices[2].Y - 300, 0, 1);

                gfxLines.drawTriangle(a, b, c,true);
            }

            // voronoi
           
            IEnumerable<Edge> edgesByVor = voronoi.GenerateEdgesFromDelaunay(trianglesByDel);
            gfxLines2.color(0, 1, 0, 1);
            foreach (Edge v in edgesByVor)
            {
                Vector4 a = new Vector4((float)v.Point1.X - 400, (float)v.Point1.Y - 300, 0, 1);
                Vector4 b = new Vector4((float)v.Point2.X - 400, (float)v.Point2.Y - 300, 0, 1);

                gfxLines2.drawLine(a, b);
            }
        }

        /// <summary>
        /// Voronoi edges go first and points last, so the red points stay visible above both line
        /// layers.
        /// </summary>
        public override void render(HWRenderer renderer)
        {
             renderer.drawLayer(gfxLines2);
             renderer.drawLayer(gfxLines);
             renderer.drawLayer(gfxPoints);
        }
    }
}
