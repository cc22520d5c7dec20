/*
 * Turns a signed distance field into a triangle mesh. update stores the field, clears the mesh,
 * scans a grid of cubic cells around the origin, and then recomputes normals. Each cell is cut
 * into six tetrahedra. Each tetrahedron whose corners differ in sign emits a triangle or a quad,
 * with corners placed at the interpolated zero crossings on its edges. Normals come from the
 * field's gradient at each emitted point, not from the faces.
 */
using OpenTK;
using OpenTK.Graphics.ES11;
using OTK3.sdf;
using System.CodeDom;
using System.Runtime.CompilerServices;

namespace OTK3.mesh
{
	internal class MarchingTetra
	{
		SDF sdf;
		public float iso = 0;
		public float smooth = 1;
		public TriMesh mesh = new TriMesh();
		public MarchingTetra() { }

		/// <summary>
		/// This uniform overload uses one scan width as the radius on all three axes.
		/// </summary>
		public void update(SDF sdf, float scanWidth = 5, float cellSize = .5f)
		{
			update(sdf, new Vector3(scanWidth, scanWidth, scanWidth), cellSize);
		}
		public void update(SDF sdf, Vector3 scanRadii, float cellSize = .5f)
		{
			this.sdf = sdf;

			this.mesh.clear();
			scan(scanRadii, cellSize, smooth, iso);
			smoothNormals(smooth, iso);
		}

		void smoothNormals(float smooth, float iso)
		{
			this.mesh.normalList.Clear();
			for (int i = 0; i < mesh.pointList.Count; i++)
			{
				// There is one normal per mesh point, the negated gradient, so normalList indices
				// line up with pointList.
				var grad = sdf.getGradient(mesh.pointList[i]);
				mesh.normalList.Add(-grad);
			}
		}
		void scan(Vector3 scanRadii, float cellSize, float smooth,  float iso)
		{
			// Cell centres run from -radius to +radius in steps of cellSize, so radius 4 with 0.4
			// cells gives up to 21 centres per axis. Each cell takes eight distance samples, so
			// the cost grows with the cube of radius divided by cellSize.
			for (float x = -scanRadii.X; x <= scanRadii.X; x += cellSize)
			{
				for (float y = -scanRadii.Y; y <= scanRadii.Y; y += cellSize)
				{
					for (float z = -scanRadii.Z	; z <= scanRadii.Z	; z += cellSize)
					{
						splitCube(new Vector4(x, y, z, 1), cellSize, smooth, iso);
					}
				}
			}
		}
		void splitCube(Vector4 p, float scanSize, float smooth, float iso)
		{
			float halfSize = scanSize * .5f;
			// All six tetrahedra below share the diagonal from v1 to v7. Their other edges go
			// round the loop v0, v3, v2, v6, v5, v4, so together they fill the cell.
			Vector4 v0 = p + new Vector4(-halfSize, halfSize, -halfSize, 0);
			Vector4 v1 = p + new Vector4(halfSize, halfSize, -halfSize, 0);
			Vector4 v2 = p + new Vector4(halfSize, -halfSize, -halfSize, 0);
			Vector4 v3 = p + new Vector4(-halfSize, -halfSize, -halfSize, 0);
			Vector4 v4 = p + new Vector4(-halfSize, halfSize, halfSize, 0);
			Vector4 v5 = p + new Vector4(halfSize, halfSize, halfSize, 0);
			Vector4 v6 = p + new Vector4(halfSize, -halfSize, halfSize, 0);
			Vector4 v7 = p + new Vector4(-halfSize, -halfSize, halfSize, 0);

			float d0 = sdf.distance(v0, iso);
			float d1 = sdf.distance(v1, iso);
			float d2 = sdf.distance(v2, iso);
			float d3 = sdf.distance(v3, iso);
			float d4 = sdf.distance(v4, iso);
			float d5 = sdf.distance(v5, iso);
			float d6 = sdf.distance(v6, iso);
			float d7 = sdf.distance(v7, iso);

			// left face
			tetra(v3, v0, v1, v7, d3, d0, d1, d7);
			tetra(v1, v2, v3, v7, d1, d2, d3, d7);

			// right
			tetra(v6, v2, v1, v7, d6, d2, d1, d7);
			tetra(v7, v6, v5, v1, d7, d6, d5, d1);

			//top
			tetra(v5, v4, v7, v1, d5, d4, d7, d1);
			tetra(v7, v4, v0, v1, d7, d4, d0, d1);


		}
		void tetra(Vector4 v0, Vector4 v1, Vector4 v2, Vector4 v3, float d0, float d1, float d2, float d3)
		{
			//2^d0, etc.
			int config = 0;	


			// Bit i is set when corner i is strictly negative, so a distance of exactly zero
			// counts as outside. For example, if only d0 and d2 are negative, config is 1 + 4 = 5,
			// which makes a quad.
			if (d0 < 0) config |= (1 << 0);
			if (d1 < 0) config |= (1 << 1);
			if (d2 < 0) config |= (1 << 2);
			if (d3 < 0) config |= (1 << 3);

			if (config == 0 || config == 15)
				return;

			switch (config)
			{
				// With one corner inside, that corner is passed first and a triangle is built
				// around it.
				case 1: addTri(v0, v1, v2, v3, d0, d1, d2, d3, 1);
					break;

				case 2: addTri(v1, v0, v3, v2, d1, d0, d3, d2, 1);
					break;
				case 4: addTri(v2, v0, v1, v3, d2, d0, d1, d3, 1);
					break;
				case 8: addTri(v3, v0, v2, v1, d3, d0, d2, d1, 1);
					break;

				// With three corners inside, the lone outside corner is passed first and the other
				// three in reversed order, so the triangle faces the other way from the one-inside
				// cases.
				case 14: addTri(v0, v3, v2, v1, d0, d3, d2, d1, -1);
					break;
				case 13: addTri(v1, v2, v3, v0, d1, d2, d3, d0, -1);
					break;
				case 11: addTri(v2, v3, v1, v0, d2, d3, d1, d0, -1);
					break;
				case 7: addTri(v3, v1, v2, v0, d3, d1, d2, d0, -1);
					break;

				// With two corners inside, the two inside corners are passed first and the outside
				// pair after them.
				case 3: addQuad(v0, v1, v2, v3, d0, d1, d2, d3);
					break;
				case 5: addQuad(v0, v2, v3, v1, d0, d2, d3, d1);
					break;
				case 6: addQuad(v1, v2, v0, v3, d1, d2, d0, d3);
					break;
				case 12: addQuad(v2, v3, v0, v1, d2, d3, d0, d1);
					break;
				case 10: addQuad(v1, v3, v2, v0, d1, d3, d2, d0);
					break;
				case 9: addQuad(v3, v0, v2, v1, d3, d0, d2, d1);
					break;
				default:
					return;
			}
		}
		/// <summary>
		/// v0 is the corner that stands alone. Both branches emit the crossings on the edges to v3,
		/// v2 and v1 in that order; dir only chooses which end of each edge the interpolation
		/// starts from.
		/// </summary>
		void addTri(Vector4 v0, Vector4 v1, Vector4 v2, Vector4 v3, float d0, float d1, float d2, float d3, float dir)
		{
			if (dir < 0)
			{
				mesh.addTriangle(surface(v0, v3, d0, d3), surface(v0, v2, d0, d2), surface(v0, v1, d0, d1));
			} else
			{
				mesh.addTriangle(surface(v3, v0, d3, d0), surface(v2, v0, d2, d0), surface(v1, v0, d1, d0));
			}
		}
		void addQuad(Vector4 v0, Vector4 v1, Vector4 v2, Vector4 v3, float d0, float d1, float d2, float d3)
		{
			// The four crossings lie on the edges that join each outside corner (v2, v3) to each
			// inside corner (v0, v1). They are listed so that neighbours share an endpoint, which
			// closes the loop.
			mesh.addQuad
				(	surface(v2, v1, d2, d1), 
					surface(v3, v1, d3, d1),
					surface(v3, v0, d3, d0),
					surface(v2, v0, d2, d0),
					1
				);
		}

		Vector4 surface(Vector4 v0, Vector4 v1, float d0, float d1)
		{
			// This finds the linear zero crossing: with d0 = -1 and d1 = 3, t is 0.25, a quarter
			// of the way from v0. Callers pass only edges whose ends differ in sign, so d1 - d0 is
			// never zero.
			float t = -d0 / (d1 - d0);
			return v0 + (v1 - v0) * t;
		}
	}

	/// <summary>
	/// Demo iso-surface, meshed at construction: a sphere smoothly joined to a tilted ring.
	/// </summary>
	internal class MarchingTetraDemo : MarchingTetra
	{
		public MarchingTetraDemo()
		{
			// Scans a radius of 4 on each axis with 0.4 cells.
			update(new sdfUnion(new sdfSphere(new Vector4(0, 0, 0, 1), 2), new sdfTorus(3, 0.6f) { sys = new basic.System3D(0, 0, 0, 60, 0, 0) }) { smooth = 0.5f }, 4, 0.4f);
		}
	}
}
