using System;
using System.Collections.Generic;
using OpenTK;

using OTK3._main;
using OTK3.mesh;

namespace OTK3.basic {
	/// <summary>
	/// Geometry batch drawn in one go by HWRenderer.drawLayer. Vertices hold position(3) vcolor(4)
	/// vtexcoord(2) vnormal(3); every shape emits indices into ibs[matId] suited to the fillMode at
	/// write time (Faces: triangles, Lines: line pairs, Points: points).
	/// </summary>
	class HWLayer {
		internal const int stride = 12;
		public FillMode fillMode;
		public BlendFunc blend;
		public HWShader shader = defaultShader();
		public bool depthTest = true, depthWrite = true;
		/// 0 no culling, 1 cull back faces, -1 cull front faces
		public int cullFace = 0;
		public int matId = 0;
		public float lineWidth = 1, pointSize = 1;
		public Vector4 col = Vector4.One;
		public Vector4 refCol;
		internal Buffer<float> vertices = new Buffer<float>();
		public Dictionary<int, Buffer<uint>> ibs = new Dictionary<int, Buffer<uint>>();
		public Dictionary<string, HWTexture> uSamplers = new Dictionary<string, HWTexture>();
		internal Dictionary<string, Vector4> uVectors = new Dictionary<string, Vector4>();

		Vector3 tintOfs;
		// per-vertex values from writeData for the next write* primitive
		Dictionary<string, Vector4[]> pending = new Dictionary<string, Vector4[]>();

		public HWLayer(FillMode fillMode = FillMode.Faces, BlendFunc blend = BlendFunc.Normal) {
			this.fillMode = fillMode;
			this.blend = blend;
		}

		/// <summary>
		/// The shader a new layer gets: FragColor = texture(diffuse, uv) * vcolor (diffuse white when unset).
		/// </summary>
		internal static HWShader defaultShader() {
			HWShader sh = new HWShader();
			sh.requireLayout("position", 3);
			sh.requireLayout("vcolor", 4);
			sh.requireLayout("vtexcoord", 2);
			sh.requireLayout("vnormal", 3);
			sh.VS("#version 330 core");
			sh.VS("layout(location = 0) in vec3 position;");
			sh.VS("layout(location = 1) in vec4 vcolor;");
			sh.VS("layout(location = 2) in vec2 vtexcoord;");
			sh.VS("uniform mat4 mvp;");
			sh.VS("out vec4 color;");
			sh.VS("out vec2 uv;");
			sh.VS("void main(){ gl_Position = mvp * vec4(position, 1.0); color = vcolor; uv = vtexcoord; }");
			sh.FS("#version 330 core");
			sh.FS("in vec4 color;");
			sh.FS("in vec2 uv;");
			sh.FS("uniform sampler2D diffuse;");
			sh.FS("out vec4 FragColor;");
			sh.FS("void main(){ FragColor = texture(diffuse, uv) * color; }");
			return sh;
		}

		public void clear() {
			vertices.Clear();
			foreach (var ib in ibs.Values) ib.Clear();
			pending.Clear();
		}

		public void color(Vector4 c) { col = c; }
		public void color(Vector3 c, float a = 1) { col = new Vector4(c, a); }
		public void color(float r, float g, float b, float a = 1) { col = new Vector4(r, g, b, a); }
		public void color(float gray, float a = 1) { col = new Vector4(gray, gray, gray, a); }
		/// offset added to the colour of the following vertices
		public void tint(float r, float g, float b) { tintOfs = new Vector3(r, g, b); }

		public void setSampler(string name, HWTexture t) { uSamplers[name] = t; }
		public void setVector(string name, Vector4 v) { uVectors[name] = v; }

		public void renderTo(HWRenderer renderer, System3D sys = null) {
			renderer.drawLayer(this, sys);
		}

		// ---- vertices and indices ----

		int vx(Vector3 p, Vector4 c, Vector2 uv, Vector3 n) {
			vertices.write(p.X, p.Y, p.Z, c.X + tintOfs.X, c.Y + tintOfs.Y, c.Z + tintOfs.Z, c.W, uv.X, uv.Y, n.X, n.Y, n.Z);
			return vertices.Count / stride - 1;
		}
		void ix(params int[] ids) {
			Buffer<uint> ib;
			if (!ibs.TryGetValue(matId, out ib)) ibs[matId] = ib = new Buffer<uint>();
			foreach (int i in ids) ib.Add((uint)i);
		}
		void seg(int a, int b) {
			if (fillMode == FillMode.Faces) ix(a, b, b); else ix(a, b);
		}
		void tri(int a, int b, int c) {
			if (fillMode == FillMode.Lines) ix(a, b, b, c, c, a); else ix(a, b, c);
		}
		void quad(int a, int b, int c, int d) {
			if (fillMode == FillMode.Faces) ix(a, b, c, c, d, a);
			else if (fillMode == FillMode.Lines) ix(a, b, b, c, c, d, d, a);
			else ix(a, b, c, d);
		}
		/// polygon: filled fan on Faces, outline on Lines (closed or not), points on Points
		void poly(List<Vector3> pts, bool closed, Vector3 n) {
			if (pts.Count == 0) return;
			int first = vertices.Count / stride;
			foreach (var p in pts) vx(p, col, Vector2.Zero, n);
			int cnt = pts.Count;
			for (int i = 1; i < cnt; i++) {
				if (fillMode == FillMode.Faces) { if (i < cnt - 1) tri(first, first + i, first + i + 1); }
				else if (fillMode == FillMode.Points) ix(first + i - 1);
				else seg(first + i - 1, first + i);
			}
			if (fillMode == FillMode.Points) ix(first + cnt - 1);
			else if (fillMode == FillMode.Lines && closed && cnt > 2) seg(first + cnt - 1, first);
		}
		static Vector3 normal(Vector3 a, Vector3 b, Vector3 c) {
			Vector3 n = Vector3.Cross(b - a, c - a);
			float l = n.Length;
			return l > 0 ? n / l : n;
		}
		static Vector3 tp(System3D sys, Vector4 p) {
			return sys == null ? p.Xyz : Vector4.Transform(new Vector4(p.Xyz, 1), sys.mat).Xyz;
		}
		static Vector2 uvAt(Vector4 r, int corner) {
			return new Vector2(corner == 1 || corner == 2 ? r.Z : r.X, corner < 2 ? r.Y : r.W);
		}
		/// quad a b c d with uvs and colour; n = null uses the face normal
		void quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector4 cl, Vector2 ua, Vector2 ub, Vector2 uc, Vector2 ud, Vector3? n = null) {
			Vector3 nn = n ?? normal(a, b, c);
			quad(vx(a, cl, ua, nn), vx(b, cl, ub, nn), vx(c, cl, uc, nn), vx(d, cl, ud, nn));
		}
		/// w x h rectangle in the sys XY plane, centred; top-left (+Up) corner gets (u0,v0) of uv
		void texQuad(System3D sys, float w, float h, Vector4 cl, Vector4 uv, Vector3? n = null) {
			w *= 0.5f; h *= 0.5f;
			quad(tp(sys, new Vector4(-w, h, 0, 1)), tp(sys, new Vector4(w, h, 0, 1)), tp(sys, new Vector4(w, -h, 0, 1)), tp(sys, new Vector4(-w, -h, 0, 1)),
				cl, uvAt(uv, 0), uvAt(uv, 1), uvAt(uv, 2), uvAt(uv, 3), n);
		}
		List<Vector3> ellipse(System3D sys, Vector3 c, Vector3 ax, Vector3 ay, float detail) {
			int n = Math.Max(12, Math.Min(256, (int)(Math.Max(ax.Length, ay.Length) * detail)));
			var pts = new List<Vector3>();
			for (int i = 0; i < n; i++) {
				double a = i * Math.PI * 2 / n;
				pts.Add(tp(sys, new Vector4(c + ax * (float)Math.Cos(a) + ay * (float)Math.Sin(a), 1)));
			}
			return pts;
		}

		// ---- low level writes ----

		/// per-vertex values of an attribute for the next write* call (one per vertex, surplus ignored)
		public void writeData(string attr, params float[] v) {
			int n = attr == "vcolor" ? 4 : attr == "vtexcoord" ? 2 : 3;
			var r = new Vector4[v.Length / n];
			for (int i = 0; i < r.Length; i++)
				r[i] = new Vector4(v[i * n], v[i * n + 1], n > 2 ? v[i * n + 2] : 0, n > 3 ? v[i * n + 3] : 0);
			pending[attr] = r;
		}
		public void writeData(string attr, params Vector2[] v) { pending[attr] = Array.ConvertAll(v, x => new Vector4(x.X, x.Y, 0, 0)); }
		public void writeData(string attr, params Vector3[] v) { pending[attr] = Array.ConvertAll(v, x => new Vector4(x, 0)); }
		public void writeData(string attr, params Vector4[] v) { pending[attr] = v; }

		int wv(Vector4 p, int k, Vector2 uv, Vector3 n) {
			Vector4[] d;
			Vector4 c = pending.TryGetValue("vcolor", out d) && k < d.Length ? d[k] : col;
			if (pending.TryGetValue("vtexcoord", out d) && k < d.Length) uv = d[k].Xy;
			if (pending.TryGetValue("vnormal", out d) && k < d.Length) n = d[k].Xyz;
			return vx(p.Xyz, c, uv, n);
		}
		public void writeLine(Vector4 a, Vector4 b) {
			seg(wv(a, 0, Vector2.Zero, Vector3.Zero), wv(b, 1, Vector2.Zero, Vector3.Zero));
			pending.Clear();
		}
		public void writeTriangle(Vector4 a, Vector4 b, Vector4 c) {
			Vector3 n = normal(a.Xyz, b.Xyz, c.Xyz);
			tri(wv(a, 0, Vector2.Zero, n), wv(b, 1, Vector2.UnitX, n), wv(c, 2, Vector2.UnitY, n));
			pending.Clear();
		}
		public void writeQuad(Vector4 a, Vector4 b, Vector4 c, Vector4 d) {
			Vector3 n = normal(a.Xyz, b.Xyz, c.Xyz);
			quad(wv(a, 0, Vector2.Zero, n), wv(b, 1, Vector2.UnitX, n), wv(c, 2, Vector2.One, n), wv(d, 3, Vector2.UnitY, n));
			pending.Clear();
		}

		// ---- shapes (all use col) ----

		/// one vertex and one index (consecutive points pair into segments on a Lines layer)
		public void drawPoint(Vector4 p) { ix(vx(p.Xyz, col, Vector2.Zero, Vector3.Zero)); }
		public void drawPoint(Vector3 p) { drawPoint(new Vector4(p, 1)); }
		public void drawPoint(Vector2 p) { drawPoint(new Vector4(p.X, p.Y, 0, 1)); }
		public void drawPoints(List<Vector2> pts) { foreach (var p in pts) drawPoint(p); }

		public void drawLine(Vector4 a, Vector4 b) { seg(vx(a.Xyz, col, Vector2.Zero, Vector3.Zero), vx(b.Xyz, col, Vector2.UnitX, Vector3.Zero)); }
		public void drawLine(Vector3 a, Vector3 b) { drawLine(new Vector4(a, 1), new Vector4(b, 1)); }
		public void drawLine(Vector2 a, Vector2 b) { drawLine(new Vector4(a.X, a.Y, 0, 1), new Vector4(b.X, b.Y, 0, 1)); }
		public void drawLine(float x0, float y0, float x1, float y1) { drawLine(new Vector4(x0, y0, 0, 1), new Vector4(x1, y1, 0, 1)); }

		/// polyline through the points, back to the first when closed
		public void drawLines(List<Vector4> pts, bool closed) {
			if (pts.Count == 0) return;
			int first = vertices.Count / stride;
			foreach (var p in pts) vx(p.Xyz, col, Vector2.Zero, Vector3.Zero);
			for (int i = 1; i < pts.Count; i++) seg(first + i - 1, first + i);
			if (closed && pts.Count > 2) seg(first + pts.Count - 1, first);
		}
		public void drawLines(List<Vector2> pts, bool closed) { drawLines(pts.ConvertAll(p => new Vector4(p.X, p.Y, 0, 1)), closed); }
		/// filled (Faces) or outlined polygon in the XY plane
		public void drawPoly(List<Vector2> pts) { poly(pts.ConvertAll(p => new Vector3(p.X, p.Y, 0)), true, -Vector3.UnitZ); }

		public void drawTriangle(Vector4 a, Vector4 b, Vector4 c, bool flag) {
			Vector3 n = normal(a.Xyz, b.Xyz, c.Xyz);
			tri(vx(a.Xyz, col, Vector2.Zero, n), vx(b.Xyz, col, Vector2.UnitX, n), vx(c.Xyz, col, Vector2.UnitY, n));
		}
		public void drawTriangle(Vector3 a, Vector3 b, Vector3 c, bool flag) { drawTriangle(new Vector4(a, 1), new Vector4(b, 1), new Vector4(c, 1), flag); }
		public void drawQuad(Vector4 a, Vector4 b, Vector4 c, Vector4 d, bool flag) {
			quad(a.Xyz, b.Xyz, c.Xyz, d.Xyz, col, Vector2.Zero, Vector2.UnitX, Vector2.One, Vector2.UnitY);
		}
		public void drawQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 color, bool flag) {
			quad(a, b, c, d, new Vector4(color, 1), Vector2.Zero, Vector2.UnitX, Vector2.One, Vector2.UnitY);
		}

		/// rectangle in the XY plane at depth z
		public void drawRect(Rect r, float z = 0) {
			quad(new Vector3(r.X, r.Y, z), new Vector3(r.X + r.Width, r.Y, z), new Vector3(r.X + r.Width, r.Y + r.Height, z), new Vector3(r.X, r.Y + r.Height, z),
				col, Vector2.Zero, Vector2.UnitX, Vector2.One, Vector2.UnitY);
		}
		public void drawRect(float x, float y, float w, float h) { drawRect(new Rect(x, y, w, h)); }
		/// rectangle on the ground plane: Rect X/Y are world X/Z
		public void drawRectXZ(Rect r) {
			quad(new Vector3(r.X, 0, r.Y), new Vector3(r.X + r.Width, 0, r.Y), new Vector3(r.X + r.Width, 0, r.Y + r.Height), new Vector3(r.X, 0, r.Y + r.Height),
				col, Vector2.Zero, Vector2.UnitX, Vector2.One, Vector2.UnitY);
		}

		/// circles: outline on Lines, disc on Faces; detail scales the segment count (radius * detail, 12..256)
		public void drawCircle(float cx, float cy, float r, float detail = 1) {
			poly(ellipse(null, new Vector3(cx, cy, 0), Vector3.UnitX * r, Vector3.UnitY * r, detail), true, -Vector3.UnitZ);
		}
		public void drawCircleXZ(float cx, float cz, float r) {
			poly(ellipse(null, new Vector3(cx, 0, cz), Vector3.UnitX * r, Vector3.UnitZ * r, 1), true, Vector3.UnitY);
		}
		public void drawCircleZ(Vector4 center, float r, float detail = 1) {
			poly(ellipse(null, center.Xyz, Vector3.UnitX * r, Vector3.UnitY * r, detail), true, -Vector3.UnitZ);
		}
		/// ellipse with radii rx, ry in the XY plane of sys
		public void drawCircleAligned(System3D sys, float rx, float ry, float detail = 1) {
			poly(ellipse(sys, Vector3.Zero, Vector3.UnitX * rx, Vector3.UnitY * ry, detail), true, -sys.Dir);
		}
		/// three rings (XY, XZ, YZ) of the ellipsoid, each with the given segment count
		public void drawPreviewSphere(Vector4 pos, Vector3 radii, int segments) {
			float d = segments / Math.Max(0.001f, Math.Max(radii.X, Math.Max(radii.Y, radii.Z)));
			poly(ellipse(null, pos.Xyz, Vector3.UnitX * radii.X, Vector3.UnitY * radii.Y, d), true, -Vector3.UnitZ);
			poly(ellipse(null, pos.Xyz, Vector3.UnitX * radii.X, Vector3.UnitZ * radii.Z, d), true, Vector3.UnitY);
			poly(ellipse(null, pos.Xyz, Vector3.UnitY * radii.Y, Vector3.UnitZ * radii.Z, d), true, Vector3.UnitX);
		}

		/// <summary>
		/// Box of full extents w, h, d centred on sys, in colour c, outward normals. The trailing
		/// parameters are accepted as the callers pass them (always 0,0,0[,-1]) and not used.
		/// </summary>
		public void drawBox(System3D sys, float w, float h, float d, Vector4 c, float p0 = 0, float p1 = 0, float p2 = 0, float p3 = -1) {
			var v = new Vector3[8];
			for (int i = 0; i < 8; i++)
				v[i] = tp(sys, new Vector4(((i + 1) & 2) == 0 ? -w / 2 : w / 2, i % 4 < 2 ? h / 2 : -h / 2, i < 4 ? -d / 2 : d / 2, 1));
			int[] f = { 0, 1, 2, 3, 5, 4, 7, 6, 4, 5, 1, 0, 1, 5, 6, 2, 3, 2, 6, 7, 4, 0, 3, 7 };
			for (int i = 0; i < 24; i += 4)
				quad(v[f[i]], v[f[i + 1]], v[f[i + 2]], v[f[i + 3]], c, Vector2.Zero, Vector2.UnitX, Vector2.One, Vector2.UnitY);
		}

		/// <summary>
		/// Triangles of the mesh (edges on a Lines layer), moved by sys when given. Normals come from
		/// normalList when it has one per point, else the face normal; uvs from uvList when it has one
		/// per triangle corner, else the Tri's own. The flag is accepted as the callers pass it.
		/// </summary>
		public void drawMesh(TriMesh mesh, System3D sys = null, bool flag = false) {
			bool pn = mesh.normalList.Count == mesh.pointList.Count, puv = mesh.uvList.Count == mesh.triangleList.Count * 3;
			for (int t = 0; t < mesh.triangleList.Count; t++) {
				Tri tr = mesh.triangleList[t];
				int[] id = { tr.v0, tr.v1, tr.v2 };
				Vector2[] uv = puv ? new[] { mesh.uvList[t * 3], mesh.uvList[t * 3 + 1], mesh.uvList[t * 3 + 2] } : new[] { tr.uv0, tr.uv1, tr.uv2 };
				var p = new Vector3[3];
				for (int k = 0; k < 3; k++) p[k] = tp(sys, mesh.pointList[id[k]]);
				Vector3 fn = normal(p[0], p[1], p[2]);
				var v = new int[3];
				for (int k = 0; k < 3; k++) {
					Vector3 n = fn;
					if (pn) n = sys == null ? mesh.normalList[id[k]] : Vector3.TransformVector(mesh.normalList[id[k]], sys.mat);
					v[k] = vx(p[k], col, uv[k], n);
				}
				tri(v[0], v[1], v[2]);
			}
		}

		/// three crossed quads (XY w*h, ZY d*h, XZ w*d) with uvs (u,v)..(u+tile,v+tile)
		public void drawCrossSprite(System3D sys, float w, float h, float d, float u, float v, float tile) {
			Vector4 uv = new Vector4(u, v, u + tile, v + tile);
			texQuad(sys, w, h, col, uv);
			System3D s = sys.clone();
			s.mat = Matrix4.CreateRotationY((float)Math.PI / 2) * sys.mat;
			texQuad(s, d, h, col, uv);
			s.mat = Matrix4.CreateRotationX((float)Math.PI / 2) * sys.mat;
			texQuad(s, w, d, col, uv);
		}

		// ---- textured quads: w x h centred on sys (origin when none); the +Up edge gets v0 ----

		public void drawTexQuad(float w, float h) { texQuad(null, w, h, col, new Vector4(0, 0, 1, 1)); }
		public void drawTexQuad(float w, float h, Vector4 c) { texQuad(null, w, h, c, new Vector4(0, 0, 1, 1)); }
		public void drawTexQuad(System3D sys, float w, float h, Vector4 c) { texQuad(sys, w, h, c, new Vector4(0, 0, 1, 1)); }
		/// uv = corner pair (u0, v0, u1, v1)
		public void drawTexQuad(System3D sys, float w, float h, Vector4 c, Vector4 uv) { texQuad(sys, w, h, c, uv); }
		public void drawTexQuad(System3D sys, float w, float h, Vector4 c, Vector4 uv, Vector3 bentNormal) { texQuad(sys, w, h, c, uv, bentNormal); }
		/// uv offset (u, v) and extent (du, dv)
		public void drawTexQuad(System3D sys, float w, float h, Vector4 c, float u, float v, float du, float dv) { texQuad(sys, w, h, c, new Vector4(u, v, u + du, v + dv)); }
		/// corners p0..p3 (uv 0,0 / 1,0 / 1,1 / 0,1) local to sys
		public void drawTexQuad(System3D sys, Vector4 p0, Vector4 p1, Vector4 p2, Vector4 p3, Vector4 c) {
			quad(tp(sys, p0), tp(sys, p1), tp(sys, p2), tp(sys, p3), c, Vector2.Zero, Vector2.UnitX, Vector2.One, Vector2.UnitY);
		}
		public void drawTexQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector2 uva, Vector2 uvb, Vector2 uvc, Vector2 uvd) {
			quad(a, b, c, d, col, uva, uvb, uvc, uvd);
		}
	}
}
