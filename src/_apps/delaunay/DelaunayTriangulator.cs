using System;
using System.Collections.Generic;
using System.Linq;

namespace OTK3._apps.delaunay
{
	/// <summary>
	/// Random points and their Delaunay triangulation.
	/// </summary>
	public class DelaunayTriangulator
	{
		Random rnd = new Random();

		/// <summary>
		/// amount random points in [0,maxX) x [0,maxY)
		/// </summary>
		public List<Point> GeneratePoints(int amount, double maxX, double maxY)
		{
			var points = new List<Point>();
			for (int i = 0; i < amount; i++) points.Add(new Point(rnd.NextDouble() * maxX, rnd.NextDouble() * maxY));
			return points;
		}

		/// <summary>
		/// Bowyer-Watson: each point removes the triangles whose circumcircle holds it and joins the
		/// outline of that hole to itself. It starts from a triangle far around all points, whose
		/// triangles are dropped at the end, with their links in AdjacentTriangles.
		/// </summary>
		public IEnumerable<Triangle> BowyerWatson(List<Point> points)
		{
			double x0 = points.Min(p => p.X), y0 = points.Min(p => p.Y);
			double s = Math.Max(points.Max(p => p.X) - x0, points.Max(p => p.Y) - y0) * 100 + 1;
			var super = new[] { new Point(x0 - s, y0 - s), new Point(x0 + 2 * s, y0 - s), new Point(x0 - s, y0 + 2 * s) };
			var tris = new HashSet<Triangle> { new Triangle(super[0], super[1], super[2]) };

			foreach (Point p in points)
			{
				var bad = tris.Where(t => t.sq(p) < t.radiusSq).ToList();
				var outline = bad.SelectMany(t => new[] { new Edge(t.Vertices[0], t.Vertices[1]), new Edge(t.Vertices[1], t.Vertices[2]), new Edge(t.Vertices[2], t.Vertices[0]) })
					.GroupBy(e => e).Where(g => g.Count() == 1).Select(g => g.Key).ToList();
				foreach (var t in bad) drop(tris, t);
				foreach (var e in outline) tris.Add(new Triangle(e.Point1, e.Point2, p));
			}
			foreach (var t in tris.Where(t => t.Vertices.Any(super.Contains)).ToList()) drop(tris, t);
			return tris;
		}

		static void drop(HashSet<Triangle> tris, Triangle t)
		{
			tris.Remove(t);
			foreach (var v in t.Vertices) v.AdjacentTriangles.Remove(t);
		}
	}
}
