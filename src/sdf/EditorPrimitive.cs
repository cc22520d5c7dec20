using OTK3.layout;
using OTK3.mesh;

namespace OTK3.sdf
{
	/// <summary>
	/// An SDF primitive in a scene editor: its material (texture index), a lock against moving and
	/// deleting, and its mesh, rebuilt by updateMesh while dirty.
	/// </summary>
	internal class EditorPrimitive
	{
		public int matId;
		public SDF sdf;
		public TriMesh mesh = new TriMesh();
		public bool dirty = true;
		public bool locked;

		public EditorPrimitive(int matId, SDF sdf)
		{
			this.matId = matId;
			this.sdf = sdf;
		}

		/// <summary>
		/// Meshes the primitive at its current place (box, ellipsoid, rounded cone, quad).
		/// </summary>
		public void updateMesh()
		{
			if (!dirty) return;
			switch (sdf)
			{
				case sdfBox b: mesh = TriMesh.sdfBox(b); break;
				case sdfEllipsoid e: mesh = TriMesh.sdfEllipsoid(e); break;
				case sdfRoundedCone c: mesh = TriMesh.sdfRoundedCone(c); break;
				case sdfQuad q: mesh = TriMesh.sdfQuad(q); break;
			}
			dirty = false;
		}

		/// <summary>
		/// Fills the parent spot with a material button (next texture) and a lock toggle.
		/// </summary>
		public void inspector(Layout layout, string parentSpot)
		{
			layout.divideV(parentSpot, "material:button-|locked:button-", 4, 0, 0);
		}

		public void handle(Hotspot spot)
		{
			if (spot.name == "material")
			{
				if (spot.click) matId++;
				spot.caption = "material " + matId;
			}
			if (spot.name == "locked") locked = spot.checkbox(locked);
		}
	}
}
