/*
 * Stores polygons as lists of vertices, which clear() empties along with the id counter, and has a
 * private helper that pushes a point outward by the sign of each coordinate.
 */
using OpenTK;
using OTK3.basic;
using OTK3.math;
using OTK3.sdf;
using System;
using System.Collections.Generic;

namespace OTK3.mesh
{
	internal class BaseMesh
	{
		public List<List<uVert>> polygons = new List<List<uVert>>();
		int id = 0;

		public void clear()
		{
			polygons.Clear();
			id = 0;
		}
		private Vector4 transformed(Vector4 v, float taper)
		{
			
			float sx = Math.Sign(v.X);
			float sy = Math.Sign(v.Y);
			v.X += sx * (-v.Z + 5) * taper;
			v.Y += sy * (v.Z + 5) * taper;
			return v;
		}

	}
}
