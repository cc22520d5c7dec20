using System;
using System.Collections.Generic;
using OpenTK;
using OTK3.basic;

namespace OTK3._apps.paint
{
	/// <summary>
	/// The model of E02_BuildCanvas: points and triangles between them (by point index), with the
	/// layers that show them. Edits set dirty; updatePointGfx rebuilds the layers and clears it.
	/// </summary>
	class BuildDocument
	{
		public List<Vector4> pointList = new List<Vector4>();
		List<int[]> triangles = new List<int[]>();
		public HWLayer gfxPoints = new HWLayer(FillMode.Points, BlendFunc.Normal) { pointSize = 6 };
		public HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
		public HWLayer gfxTriangles = new HWLayer(FillMode.Faces, BlendFunc.Normal);
		public bool dirty;

		public BuildDocument()
		{
			// flat grey with the colormap shader while no sketch maps are bound
			gfxTriangles.setVector("lightcol", new Vector4(0.75f, 0.75f, 0.75f, 1));
		}

		public void clear()
		{
			pointList.Clear();
			triangles.Clear();
			dirty = true;
		}

		/// <summary>
		/// Index of the point nearest to the ray's direction within about 1.8 degrees (1 - cos below
		/// 0.0005, as E02's foot pick), -1 if none.
		/// </summary>
		public int findPoint(Ray3D ray)
		{
			int best = -1;
			float bestCos = 0.9995f;
			for (int i = 0; i < pointList.Count; i++)
			{
				float c = Vector3.Dot(ray.dir.Normalized(), (pointList[i] - ray.pos).Xyz.Normalized());
				if (c > bestCos) { bestCos = c; best = i; }
			}
			return best;
		}

		public void addPoint(Vector4 p)
		{
			pointList.Add(new Vector4(p.Xyz, 1));
			dirty = true;
		}

		public void editPoint(int id, Vector4 p)
		{
			pointList[id] = new Vector4(p.Xyz, 1);
			dirty = true;
		}

		/// <summary>
		/// Adds the triangle unless a corner repeats or the same three points already form one (in
		/// any order).
		/// </summary>
		public void addTriangle(int a, int b, int c)
		{
			int[] t = { a, b, c };
			Array.Sort(t);
			if (t[0] == t[1] || t[1] == t[2]) return;
			foreach (int[] o in triangles)
				if (o[0] == t[0] && o[1] == t[1] && o[2] == t[2]) return;
			triangles.Add(new[] { a, b, c });
			dirty = true;
		}

		/// <summary>
		/// Quad between the strip edges a-b and c-d (E02 strips share c, d with the next quad's a, b):
		/// triangles a b c and c b d.
		/// </summary>
		public void addQuad(int a, int b, int c, int d)
		{
			addTriangle(a, b, c);
			addTriangle(c, b, d);
		}

		/// <summary>
		/// Points in white, each with a yellow line down to its foot on the ground; triangles filled
		/// and their edges in light blue.
		/// </summary>
		public void updatePointGfx(Plane3D ground)
		{
			gfxPoints.clear();
			gfxLines.clear();
			gfxTriangles.clear();
			foreach (Vector4 p in pointList)
			{
				gfxPoints.color(1, 1, 1, 1);
				gfxPoints.drawPoint(p);
				gfxLines.color(0.6f, 0.6f, 0, 1);
				gfxLines.drawLine(ground.surfaceProjection(p), p);
			}
			gfxLines.color(0.5f, 0.8f, 1, 1);
			foreach (int[] t in triangles)
			{
				Vector4 a = pointList[t[0]], b = pointList[t[1]], c = pointList[t[2]];
				gfxTriangles.drawTriangle(a, b, c, false);
				gfxLines.drawLine(a, b);
				gfxLines.drawLine(b, c);
				gfxLines.drawLine(c, a);
			}
			dirty = false;
		}
	}
}
