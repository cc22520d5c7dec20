using System;
using System.Collections.Generic;

namespace OTK3._apps.delaunay4
{
	/// <summary>
	/// Represents a triangle defined by three points with an index.
	/// </summary>
	public struct Triangle : ITriangle
	{
		/// <summary>
		/// Gets or sets the index of the triangle.
		/// </summary>
		public int Index { get; set; }

		/// <summary>
		/// Gets or sets the three points of the triangle.
		/// </summary>
		public IEnumerable<IPoint> Points { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Triangle"/> struct.
		/// </summary>
		/// <param name="t">The index of the triangle.</param>
		/// <param name="points">The three points that define the triangle.</param>
		public Triangle(int t, IEnumerable<IPoint> points)
		{
			Points = points;
			Index = t;
		}
	}
}
