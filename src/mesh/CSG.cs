/*
 * Builds solids as polygon lists and combines them with binary space partitioning trees. Node
 * builds a tree by splitting polygons against each node's plane. clipPolygons sends a polygon list
 * down a tree and drops the pieces that end up behind a plane with no back child, and invert swaps
 * the solid and empty sides. union, subtract and intersect clone both operands, build one tree
 * from each, clip the trees against each other in a fixed sequence, and merge the surviving
 * polygons into a new CSG. Cube and Sphere create primitives, and triangulate turns polygons into
 * a triangle soup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OTK3.sdf;
using OTK3.basic;

using OpenTK;
using OpenTK.Graphics.OpenGL4;

namespace OTK3.mesh
{
	internal class Node
	{
		public Plane3 plane;
		public Node front;
		public Node back;
		List<Poly3> polygons = new List<Poly3>();

		/// <summary>
		/// This is the recursion limit for build: past this depth, the pieces meant for a child are
		/// not stored anywhere.
		/// </summary>
		public static int maxDepth = 10000;

		public Node()
		{
			polygons = new List<Poly3>();
		}
		public Node(List<Poly3> fromPolygons)
		{
			// A null list leaves an empty node with no plane, and clipPolygons passes every
			// polygon through such a node unchanged.
			if(fromPolygons == null)
			{
				this.polygons = new List<Poly3>();
				return;
			}
			build(fromPolygons);
			
		}
		/// <summary>
		/// build can run again on a node that already has a plane: that plane is kept and the new
		/// polygons are split down the existing tree, which is how the boolean operations merge b
		/// into a.
		/// </summary>
		public void build(List<Poly3> fromPolygons, int depth = 0)
		{
			if(fromPolygons == null || fromPolygons.Count <= 0 )
			{
				return;
			}

			if(plane == null)
			{
				// The splitting plane is a clone() of the first polygon's plane, so flipping this
				// node's plane goes through its own copy.
				plane = fromPolygons[0].plane.clone();
			}
			if(plane == null)
			{
				Console.WriteLine("nullplane");
			}
			List<Poly3> polyFront = new List<Poly3>();
			List<Poly3> polyBack = new List<Poly3>();
			
			for (int i = 0; i < fromPolygons.Count; i++)
			{
				// The first two output lists are both this node's own list, so whatever
				// splitPolygon puts there stays here; the last two collect pieces for the front
				// and back children.
				plane.splitPolygon(fromPolygons[i], polygons, polygons, polyFront, polyBack);
			}
			if(polyFront.Count > 0 && depth < maxDepth)
			{
				if(front == null)
				{
					front = new Node();
				}
				front.build(polyFront, depth + 1);
			}
			if(polyBack.Count > 0 && depth < maxDepth)
			{
				Console.WriteLine(polyBack.Count);
				if(back == null)
				{
					back = new Node();
				}
				back.build(polyBack, depth + 1);
					
			}
		}

		/// <summary>
		/// Pieces in front of a node with no front child are kept, and pieces behind a node with no
		/// back child are dropped; an empty tree returns a shallow copy of the input.
		/// </summary>
		public List<Poly3> clipPolygons(List<Poly3> cPolygons)
		{
			if(plane is null)
			{
				List<Poly3> copyPolys = new List<Poly3>();
				foreach (var p in cPolygons)
				{
					copyPolys.Add(p);
				}
				return copyPolys;
			}

			List<Poly3> newFront = new List<Poly3>();
			List<Poly3> newBack = new List<Poly3>();

			for(int i = 0; i < cPolygons.Count; i++)
			{
				// Unlike build, nothing stays at this node, because the first two outputs are the
				// same front and back lists.
				plane.splitPolygon(cPolygons[i], newFront, newBack, newFront, newBack);
			}
			if(front != null)
			{
				newFront = front.clipPolygons(newFront);

			}
			if(back != null)
			{
				newBack = back.clipPolygons(newBack);
			} else
			{
				newBack = new List<Poly3>();
			}

			return newFront.Concat(newBack).ToList();
		}
		public void clipTo(Node bsp)
		{
			// Replaces the polygons of this node and of every descendant with what survives
			// clipping against bsp; the shape of the tree does not change.
			polygons = bsp.clipPolygons(polygons);
			if(front != null)
				front.clipTo(bsp);
			if(back != null)
				back.clipTo(bsp);
		}

		/// <summary>
		/// Turns solid into empty space: it flips every polygon and plane and swaps the children.
		/// An empty node has no plane to flip.
		/// </summary>
		public void invert()
		{
			for(int i = 0; i < polygons.Count; i++)
			{
				polygons[i].flip();
			}
			if(plane != null)
				plane.flip();
			if(front != null)
				front.invert();
			if(back != null)
				back.invert();
			// The children are swapped after each subtree has been inverted, so the old front
			// subtree now sits behind the flipped plane.
			Node temp = front;
			front = back;
			back = temp;
		}

		/// <summary>
		/// Collects deep copies of the polygons in order: this node first, then the front subtree,
		/// then the back subtree.
		/// </summary>
		public List<Poly3> allPolygons()
		{
			List<Poly3> oot = new List<Poly3>();
			foreach (var p in polygons)
			{
				oot.Add(p.Clone());
			}
			
			if(front != null)
				oot = oot.Concat(front.allPolygons()).ToList();
			if(back != null)
				oot = oot.Concat(back.allPolygons()).ToList();
			return oot;
		}
	}

	internal class CSG
	{
		public List<Poly3> polygons;

		public CSG()
		{
			polygons = new List<Poly3>();
		}
		public CSG(List<Poly3> fromPolys)
		{
			// The caller's list is stored as it is, not copied, so later changes to that list show
			// through.
			polygons = fromPolys;
		}

		public CSG clone()
		{
			CSG oot = new CSG();

			foreach (Poly3 p in polygons)
			{
				oot.polygons.Add(p.Clone());
			}

			return oot;
		}
		/// <summary>
		/// radii are half-extents. Each corner is placed at plus or minus radii and transformed by
		/// sys.mat as a point with w 1, while the axis vectors use w 0 and so get no translation.
		/// With an identity matrix and radii (1, 2, 3), the box spans -1..1, -2..2 and -3..3.
		/// </summary>
		public static CSG Cube(System3D sys, Vector3 radii)
		{

			float x = radii.X;
			float y = radii.Y;
			float z = radii.Z;

			CSG oot = new CSG();
			
			Vector3 ppp = (new Vector4(-x, y, -z, 1) * sys.mat).Xyz;
			Vector3 pnp = (new Vector4(x, y, -z, 1) * sys.mat).Xyz;
			Vector3 npn = (new Vector4(x, -y, -z, 1) * sys.mat).Xyz;
			Vector3 nnn = (new Vector4(-x, -y, -z, 1) * sys.mat).Xyz;
			Vector3 ppn = (new Vector4(-x, y, z, 1) * sys.mat).Xyz;
			Vector3 pnn = (new Vector4(x, y, z, 1) * sys.mat).Xyz;
			Vector3 npp = (new Vector4(x, -y, z, 1) * sys.mat).Xyz;
			Vector3 nnp = (new Vector4(-x, -y, z, 1) * sys.mat).Xyz;

			Vector3 dpp = (new Vector4(1, 0, 0, 0) * sys.mat).Xyz;
			Vector3 pdp = (new Vector4(0, 1, 0, 0) * sys.mat).Xyz;
			Vector3 ppd = (new Vector4(0, 0, 1, 0) * sys.mat).Xyz;

			// Each face gets four corners and a normal taken from the transformed axes, negated
			// for the minus side.
			oot.polygons.Add(new Poly3(new Vector3[] { ppp, pnp, npn, nnn }, -ppd));
			oot.polygons.Add(new Poly3(new Vector3[] { pnn, ppn, nnp, npp }, ppd));
			oot.polygons.Add(new Poly3(new Vector3[] { ppn, ppp, nnn, nnp }, -dpp));
			oot.polygons.Add(new Poly3(new Vector3[] { pnp, pnn, npp, npn }, dpp));
			oot.polygons.Add(new Poly3(new Vector3[] { ppn, pnn, pnp, ppp }, pdp));
			oot.polygons.Add(new Poly3(new Vector3[] { npp, nnp, nnn, npn }, -pdp));

			return oot;
		}
		/// <summary>
		/// Only sys.Pos is used, so orientation is ignored. 16 slices by 8 stacks give 128
		/// polygons: the first and last stacks touch a pole and become triangles, and every other
		/// stack gives quads.
		/// </summary>
		public static CSG Sphere(System3D sys, float rad)
		{
			Vector3 center = sys.Pos.Xyz;
			float slices = 16;
			float stacks = 8;

			CSG oot = new CSG();

			for (float i = 0; i < slices; i++)
			{
				for (float j = 0; j < stacks; j++)
				{
					List<Vertex3> tri = new List<Vertex3>();

					tri.Add(sphereVertex(i / slices, j / stacks, center, rad));
					if (j > 0)
					{
						tri.Add(sphereVertex((i + 1) / slices, j / stacks, center, rad));
					}
					if (j < stacks - 1)
					{
						tri.Add(sphereVertex((i + 1) / slices, (j + 1) / stacks, center, rad));
					}
					tri.Add(sphereVertex(i / slices, (j + 1) / stacks, center, rad));

					oot.polygons.Add(new Poly3(tri));
				}
			}
			return oot;
		}
		/// <summary>
		/// theta and phi come in as fractions from 0 to 1 and become 0..2π around Y and 0..π down
		/// from the +Y pole, and the unit direction also serves as the vertex normal. For example,
		/// phi 0.5 gives y = cos(π/2) = 0, on the equator.
		/// </summary>
		private static Vertex3 sphereVertex(float theta, float phi, Vector3 center, float rad)
		{
			theta *= 2 * (float)Math.PI;
			phi *= (float)Math.PI;

			Vector3 dir = new Vector3((float)(Math.Cos(theta) * Math.Sin(phi)), (float)Math.Cos(phi), (float)(Math.Sin(theta) * Math.Sin(phi)));
			return new Vertex3(center + dir * rad, dir);
		}

		public CSG union(CSG csg)
		{
			Console.WriteLine("xx");
			CSG thisCsg = clone();
            Console.WriteLine("yy");
            CSG otherCsg = csg.clone();
			Node a = new Node(thisCsg.polygons);
			Node b = new Node(otherCsg.polygons);
			// a loses the pieces that b clips away, and b loses the pieces that a clips away;
			// inverting b around the second clip applies a's planes to b from the other side, and
			// the second invert restores b's orientation before its polygons are merged into a.
			a.clipTo(b);
			b.clipTo(a);
			b.invert();
			b.clipTo(a);
			b.invert();
			a.build(b.allPolygons(), 0);

			return new CSG(a.allPolygons());
		}
		public CSG subtract(CSG csg)
		{
			CSG thisCsg = clone();
			CSG otherCsg = csg.clone();
			Node a = new Node(thisCsg.polygons);
			Node b = new Node(otherCsg.polygons);
			// Inverting a here and again at the end makes the union-style steps work on a's
			// complement; the final invert turns the result back.
			a.invert();
			a.clipTo(b);
			b.clipTo(a);
			b.invert();
			b.clipTo(a);
			b.invert();
			a.build(b.allPolygons(), 0);
			a.invert();
			return new CSG(a.allPolygons());
		}
		public CSG intersect(CSG csg)
		{
			Console.WriteLine("intersect");
			CSG thisCsg = clone();
			CSG otherCsg = csg.clone();
			Node a = new Node(thisCsg.polygons);
			Node b = new Node(otherCsg.polygons);
			// a is inverted and clipping runs in both directions with b inverted in between; the
			// final invert of a also flips the polygons of b that were merged into it.
			a.invert();
			b.clipTo(a);
			b.invert();
			a.clipTo(b);
			b.clipTo(a);
			a.build(b.allPolygons(), 0);
			a.invert();
			return new CSG(a.allPolygons());
		}

		public sdfTriangleSoup triangulate()
		{
			sdfTriangleSoup tri = new sdfTriangleSoup();
			foreach (Poly3 poly in polygons)
			{
				// Fans from the first vertex, so a polygon with n vertices gives n - 2 triangles:
				// a quad 0,1,2,3 yields (0,1,2) and (0,2,3), and a polygon with fewer than three
				// vertices gives none.
				int n = poly.verts.Count();
				Vertex3 a = poly.verts[0];
				for (int i = 2; i < n; i++)
				{
					Vertex3 b = poly.verts[i - 1];
					Vertex3 c = poly.verts[i];
					tri.addTri(a.pos, b.pos, c.pos);
				}
			}
			return tri;
		}
	}
}
