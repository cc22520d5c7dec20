using System.Collections.Generic;
using OpenTK;

namespace OTK3.mesh
{
	/// <summary>
	/// One cell of a PatchGroup: its site (core), an animated offset and rotation (degrees), and its
	/// corners as ids into the group's vertex list.
	/// </summary>
	class Patch
	{
		public Vector4 core;
		public Vector4 offset;
		public float rotation;
		public List<int> ids = new List<int>();

		// Wraps, so corner ids.Count is the first corner again and outlines close.
		public int getVertexId(int local)
		{
			return ids[local % ids.Count];
		}
	}
}
