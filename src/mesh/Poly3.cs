using System.Collections.Generic;
using System.Linq;
using OpenTK;

namespace OTK3.mesh
{
	/// <summary>
	/// A CSG corner: position (w = 1) and normal. A value type, so polygons never share corners
	/// and flipping one leaves the others alone.
	/// </summary>
	struct Vertex3
	{
		public Vector4 pos;
		public Vector3 normal;

		public Vertex3(Vector3 pos, Vector3 normal)
		{
			this.pos = new Vector4(pos, 1);
			this.normal = normal;
		}
	}

	/// <summary>
	/// A CSG plane: the points p with dot(normal, p) == w. Its front is the side normal points to.
	/// </summary>
	class Plane3
	{
		const float EPS = 1e-5f;
		const int COPLANAR = 0, FRONT = 1, BACK = 2, SPANNING = 3;
		public Vector3 normal;
		public float w;

		public Plane3(Vector3 normal, float w)
		{
			this.normal = normal;
			this.w = w;
		}

		public Plane3 clone()
		{
			return new Plane3(normal, w);
		}

		public void flip()
		{
			normal = -normal;
			w = -w;
		}

		/// <summary>
		/// Puts p into one list: coplanar ones by facing (same as this plane: coplanarFront), others
		/// by side. A polygon with corners on both sides is cut on the plane, and its front and back
		/// pieces go to front and back.
		/// </summary>
		public void splitPolygon(Poly3 p, List<Poly3> coplanarFront, List<Poly3> coplanarBack, List<Poly3> front, List<Poly3> back)
		{
			int n = p.verts.Count, all = 0;
			int[] side = new int[n];
			for (int i = 0; i < n; i++)
			{
				float t = Vector3.Dot(normal, p.verts[i].pos.Xyz) - w;
				side[i] = t < -EPS ? BACK : t > EPS ? FRONT : COPLANAR;
				all |= side[i];
			}
			if (all == COPLANAR) (Vector3.Dot(normal, p.plane.normal) > 0 ? coplanarFront : coplanarBack).Add(p);
			else if (all == FRONT) front.Add(p);
			else if (all == BACK) back.Add(p);
			else
			{
				List<Vertex3> f = new List<Vertex3>(), b = new List<Vertex3>();
				for (int i = 0; i < n; i++)
				{
					Vertex3 vi = p.verts[i], vj = p.verts[(i + 1) % n];
					if (side[i] != BACK) f.Add(vi);
					if (side[i] != FRONT) b.Add(vi);
					if ((side[i] | side[(i + 1) % n]) == SPANNING)
					{
						// The edge crosses the plane: add the crossing point to both pieces.
						float t = (w - Vector3.Dot(normal, vi.pos.Xyz)) / Vector3.Dot(normal, vj.pos.Xyz - vi.pos.Xyz);
						Vertex3 v = new Vertex3(Vector3.Lerp(vi.pos.Xyz, vj.pos.Xyz, t), Vector3.Lerp(vi.normal, vj.normal, t));
						f.Add(v);
						b.Add(v);
					}
				}
				if (f.Count >= 3) front.Add(new Poly3(f, p.plane.clone()));
				if (b.Count >= 3) back.Add(new Poly3(b, p.plane.clone()));
			}
		}
	}

	/// <summary>
	/// A convex CSG polygon. Corners wind counter-clockwise seen from the front (the side the plane
	/// normal points to).
	/// </summary>
	class Poly3
	{
		public List<Vertex3> verts;
		public Plane3 plane;

		/// Every corner gets the given normal; the plane comes from the winding.
		public Poly3(Vector3[] corners, Vector3 normal) : this(corners.Select(c => new Vertex3(c, normal)).ToList())
		{
		}

		/// Without a plane, it is taken from the first three corners.
		public Poly3(List<Vertex3> verts, Plane3 plane = null)
		{
			this.verts = verts;
			if (plane == null)
			{
				Vector3 a = verts[0].pos.Xyz, n = Vector3.Cross(verts[1].pos.Xyz - a, verts[2].pos.Xyz - a).Normalized();
				plane = new Plane3(n, Vector3.Dot(n, a));
			}
			this.plane = plane;
		}

		public Poly3 Clone()
		{
			return new Poly3(new List<Vertex3>(verts), plane.clone());
		}

		/// Turns the polygon to face the other way: reversed winding, negated normals and plane.
		public void flip()
		{
			verts.Reverse();
			for (int i = 0; i < verts.Count; i++)
			{
				Vertex3 v = verts[i];
				v.normal = -v.normal;
				verts[i] = v;
			}
			plane.flip();
		}
	}
}
