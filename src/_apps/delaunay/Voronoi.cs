using System.Collections.Generic;
using System.Linq;

namespace OTK3._apps.delaunay
{
	/// <summary>
	/// Provides a method for deriving Voronoi edges from an existing Delaunay triangulation.
	/// </summary>
	public class Voronoi
	{
		/// <summary>
		/// Generates a set of Voronoi edges from the given Delaunay triangulation.
		/// </summary>
		/// <param name="triangulation">A collection of <see cref="Triangle"/> objects representing the Delaunay triangulation.</param>
		/// <returns>A collection of <see cref="Edge"/> objects representing the Voronoi diagram edges derived from the input triangulation.</returns>
		public IEnumerable<Edge> GenerateEdgesFromDelaunay(IEnumerable<Triangle> triangulation)
		{
			var result = new HashSet<Edge>();
			foreach (var triangle in triangulation)
			{
				foreach (var neighbour in triangle.TrianglesWithSharedEdge)
				{
					var edge = new Edge(triangle.Circumcenter, neighbour.Circumcenter);
					result.Add(edge);
				}
			}

			return result;
		}
	}
}
