using System;
using System.Collections.Generic;
using System.Globalization;
using OpenTK;
using OTK3.basic;
using OTK3.sdf;

namespace OTK3.mesh
{
	/// <summary>
	/// Level from a turtle script. The turtle is a wall face; each move extrudes a face into a box cell
	/// (QuadWall.extrude) and findInnerWalls cuts away the parts where cells touch, so they join into rooms.
	/// Words, ';'-separated, lengths times the parse scale:
	/// MT id material; FD n extrude the face forward; LT / RT / UP / DN n turn to the last cell's left / right /
	/// top / bottom wall and extrude that (the turtle's up turns with it); BT / TP n move the face's bottom / top
	/// edge up; IN l r t b d move the face's left, right, top, bottom edges inward, then extrude d;
	/// SP name spawn at the cell centre, SW name at the face, both facing back into the cell; LB / GO name store /
	/// restore the turtle; MC name run a recorded script; [ ... ] the turtle returns to where the group began.
	/// </summary>
	class CellLevel3D
	{
		public Dictionary<int, sdfTriangleSoup> materials = new Dictionary<int, sdfTriangleSoup>();
		public List<SpawnPoint> spawns = new List<SpawnPoint>();
		public List<QuadWall> walls = new List<QuadWall>();
		Dictionary<string, string> recipes = new Dictionary<string, string>();
		Dictionary<string, (QuadWall, QuadWall[])> labels = new Dictionary<string, (QuadWall, QuadWall[])>();
		QuadWall face;
		QuadWall[] cell; // last cell: back, front, left, right, top, bottom
		int mat, collision = -1;
		float scale = 1;

		/// the start face: half extents rx, ry in the XY plane of profile, facing its Dir
		public void createWall(System3D profile, float rx, float ry, int matId)
		{
			face = QuadWall.create(profile, rx, ry, matId);
			mat = matId;
		}

		/// recording a name again appends to its script
		public void record(string name, string script)
		{
			string s;
			recipes[name] = (recipes.TryGetValue(name, out s) ? s + ";" : "") + script;
		}

		public void parse(string script, float scale)
		{
			this.scale = scale;
			run(script);
			findInnerWalls();
		}

		void run(string script)
		{
			var stack = new Stack<(QuadWall, QuadWall[])>();
			foreach (string part in script.Replace("[", ";[;").Replace("]", ";];").Split(';')) {
				string[] w = part.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (w.Length == 0) continue;
				float[] n = new float[5];
				for (int i = 1; i < w.Length && i < 6; i++) {
					float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out n[i - 1]);
					n[i - 1] *= scale;
				}
				switch (w[0]) {
					case "[": stack.Push((face, cell)); break;
					case "]": (face, cell) = stack.Pop(); break;
					case "MT": mat = int.Parse(w[1]); break;
					case "FD": move(face, n[0]); break;
					case "LT": move(cell[2], n[0]); break;
					case "RT": move(cell[3], n[0]); break;
					case "UP": move(cell[4], n[0]); break;
					case "DN": move(cell[5], n[0]); break;
					case "BT": face = inset(0, 0, 0, n[0]); break;
					case "TP": face = inset(0, 0, -n[0], 0); break;
					case "IN": face = inset(n[0], n[1], n[2], n[3]); move(face, n[4]); break;
					case "SP":
					case "SW":
						System3D s = frame(face).rotated(0, 180, 0);
						if (w[0] == "SP" && cell != null) s.Pos = (cell[0].getCenter() + cell[1].getCenter()) * 0.5f;
						spawns.Add(new SpawnPoint(w[1], s));
						break;
					case "LB": labels[w[1]] = (face, cell); break;
					case "GO": (face, cell) = labels[w[1]]; break;
					case "MC": run(recipes[w[1]]); break;
				}
			}
		}

		void move(QuadWall from, float d)
		{
			face = from.extrude(d, walls, mat);
			cell = walls.GetRange(walls.Count - 6, 6).ToArray();
		}

		QuadWall inset(float l, float r, float t, float b)
		{
			Vector4 R = (face.b.pos - face.a.pos).Normalized(), U = (face.a.pos - face.d.pos).Normalized();
			return new QuadWall(new Vertex(face.a.pos + R * l - U * t), new Vertex(face.b.pos - R * r - U * t),
				new Vertex(face.c.pos - R * r + U * b), new Vertex(face.d.pos + R * l + U * b), mat);
		}

		/// Right along a->b, Up along d->a, Dir the face normal, at the face centre
		static System3D frame(QuadWall q)
		{
			System3D s = new System3D();
			s.mat = new Matrix4(new Vector4((q.b.pos - q.a.pos).Xyz.Normalized(), 0), new Vector4((q.a.pos - q.d.pos).Xyz.Normalized(), 0),
				new Vector4(q.getNormal(), 0), q.getCenter());
			return s;
		}

		/// <summary>
		/// Cuts from every wall the parts covered by a wall in the same plane facing it (where two cells
		/// touch), so the cells open into each other; what stays is split into rectangles.
		/// </summary>
		public void findInnerWalls()
		{
			int n = walls.Count;
			var nrm = new Vector3[n];
			var dst = new float[n];
			for (int i = 0; i < n; i++) {
				nrm[i] = walls[i].getNormal();
				dst[i] = Vector3.Dot(nrm[i], walls[i].getCenter().Xyz);
			}
			var res = new List<QuadWall>();
			for (int i = 0; i < n; i++) {
				QuadWall w = walls[i];
				Vector3 o = w.d.pos.Xyz, u = w.c.pos.Xyz - o, v = w.a.pos.Xyz - o;
				float lu = u.Length, lv = v.Length;
				if (lu < 1e-5f || lv < 1e-5f) continue;
				u /= lu;
				v /= lv;
				// rectangles as (u0, v0, u1, v1) in the wall's plane, from its corner d
				var rs = new List<Vector4> { new Vector4(0, 0, lu, lv) };
				for (int j = 0; j < n && rs.Count > 0; j++) {
					if (Vector3.Dot(nrm[i], nrm[j]) > -0.999f || Math.Abs(dst[i] + dst[j]) > 1e-3f) continue;
					Vector4 c = new Vector4(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
					foreach (Vertex p in new[] { walls[j].a, walls[j].b, walls[j].c, walls[j].d }) {
						float x = Vector3.Dot(p.pos.Xyz - o, u), y = Vector3.Dot(p.pos.Xyz - o, v);
						c = new Vector4(Math.Min(c.X, x), Math.Min(c.Y, y), Math.Max(c.Z, x), Math.Max(c.W, y));
					}
					rs = cut(rs, c);
				}
				Func<float, float, Vertex> at = (x, y) => new Vertex(new Vector4(o + u * x + v * y, 1));
				foreach (Vector4 r in rs)
					res.Add(new QuadWall(at(r.X, r.W), at(r.Z, r.W), at(r.Z, r.Y), at(r.X, r.Y), w.matId) { type = w.type });
			}
			walls = res;
		}

		/// the rectangles minus c
		static List<Vector4> cut(List<Vector4> rs, Vector4 c)
		{
			const float e = 1e-4f;
			var res = new List<Vector4>();
			foreach (Vector4 r in rs) {
				if (c.X >= r.Z - e || c.Z <= r.X + e || c.Y >= r.W - e || c.W <= r.Y + e) {
					res.Add(r);
					continue;
				}
				float y0 = Math.Max(r.Y, c.Y), y1 = Math.Min(r.W, c.W);
				if (c.Y > r.Y + e) res.Add(new Vector4(r.X, r.Y, r.Z, c.Y));
				if (c.W < r.W - e) res.Add(new Vector4(r.X, c.W, r.Z, r.W));
				if (c.X > r.X + e) res.Add(new Vector4(r.X, y0, c.X, y1));
				if (c.Z < r.Z - e) res.Add(new Vector4(c.Z, y0, r.Z, y1));
			}
			return res;
		}

		/// <summary>
		/// Writes the walls, moved by place, into materials[their matId] and all of them into
		/// materials[collision] as well (the soup for collision; drawToBuffers leaves it out). solid turns
		/// the faces outward (an object standing in the level), else they face into the cells.
		/// </summary>
		public void buildMesh(System3D place, int collision, bool solid)
		{
			this.collision = collision;
			foreach (QuadWall w in walls) {
				Vector4 a = place.transform(w.a.pos), b = place.transform(w.b.pos), c = place.transform(w.c.pos), d = place.transform(w.d.pos);
				Vector4[] p = solid ? new[] { b, a, d, c } : new[] { a, b, c, d };
				add(w.matId, p);
				if (w.matId != collision) add(collision, p);
			}
		}

		void add(int id, Vector4[] p)
		{
			sdfTriangleSoup s;
			if (!materials.TryGetValue(id, out s)) materials[id] = s = new sdfTriangleSoup();
			s.addQuad(p[0], p[1], p[2], p[3]);
		}

		/// one index buffer per material (layer.ibs[id]); each wall shows the whole texture, normals face like the triangles
		public void drawToBuffers(HWLayer layer)
		{
			Vector2[] uv = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
			foreach (var m in materials) {
				if (m.Key == collision) continue;
				layer.matId = m.Key;
				for (int i = 0; i < m.Value.tris.Count; i++) {
					sdfTriangle t = m.Value.tris[i];
					int k = i % 2 * 2; // quads come as triangles a b c, then c d a
					layer.writeData("vtexcoord", uv[k], uv[k + 1], uv[(k + 2) % 4]);
					layer.writeTriangle(t.a, t.b, t.c);
				}
			}
		}
	}
}
