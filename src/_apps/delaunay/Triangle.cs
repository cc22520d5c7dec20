using System.Collections.Generic;
using System.Linq;

namespace OTK3._apps.delaunay
{
	/// <summary>
	/// Triangle of a triangulation. It adds itself to its vertices' AdjacentTriangles; the
	/// circumcenter is made once, so Voronoi edges of both neighbours share the same Point.
	/// </summary>
	public class Triangle
	{
		public Point[] Vertices { get; }
		public Point Circumcenter { get; }
		internal double radiusSq;

		public Triangle(Point a, Point b, Point c)
		{
			Vertices = new[] { a, b, c };
			double d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
			double a2 = a.X * a.X + a.Y * a.Y, b2 = b.X * b.X + b.Y * b.Y, c2 = c.X * c.X + c.Y * c.Y;
			Circumcenter = new Point((a2 * (b.Y - c.Y) + b2 * (c.Y - a.Y) + c2 * (a.Y - b.Y)) / d,
				(a2 * (c.X - b.X) + b2 * (a.X - c.X) + c2 * (b.X - a.X)) / d);
			radiusSq = sq(a);
			foreach (var v in Vertices) v.AdjacentTriangles.Add(this);
		}

		/// <summary>
		/// Neighbours across an edge: the other triangles holding two of these vertices.
		/// </summary>
		public IEnumerable<Triangle> TrianglesWithSharedEdge
		{
			get { return Vertices.SelectMany(v => v.AdjacentTriangles).Where(t => t != this && t.Vertices.Count(Vertices.Contains) == 2).Distinct(); }
		}

		// squared distance of p to the circumcenter
		internal double sq(Point p)
		{
			double dx = p.X - Circumcenter.X, dy = p.Y - Circumcenter.Y;
			return dx * dx + dy * dy;
		}
	}
}
