/*
 * Builds a tube from an ordered list of disks, joining each neighbouring pair with a ring of quads
 * and giving every vertex a uv from its place in the sketch frame. Editing goes through shared
 * fields: getLineDist finds the nearest point on the path through the disk centres and leaves
 * lineId and linePos for addDiskAtPos, which inserts a disk there. pickPoint finds the nearest
 * handle. serialize and parse store the editable disks, serializeQuads writes the generated
 * buffers, and CircleMeshCollection groups meshes under one texture name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OTK3.basic;
using OTK3.shader;
using OTK3.math;
using OTK3._main;
using OTK3.layout;
using Vec2Bool = System.Collections.Generic.Dictionary<string, OpenTK.Vector2>;
using OTK3.sdf;
using OTK3.io;

namespace OTK3._apps.animate
{
	class CircleMesh
	{
		public Vector3 linePos;
		public Vector3 linePos0;
		public string name = "mesh";
		public List<CircleDisk> disks = new List<CircleDisk>();
		public List<Vector3> quads = new List<Vector3>();
		public List<Vector2> uvs = new List<Vector2>();
		public System3D sketchSys = new System3D(0, 0, 0);
		public Vector3 pRotate = new Vector3(0, 0, 0);
		public Vector3 pTranslate = new Vector3(0, 0, 0);
		/// <summary>
		/// Index of the disk that ends the nearest segment, as set by getLineDist; 0 inserts at the
		/// front, and the starting -1 makes addDiskAtPos insert nothing.
		/// </summary>
		public int lineId = -1;
		/// <summary>
		/// Quads per ring segment; updateQuads floors it, so 16.7 acts as 16.
		/// </summary>
		public float resolution = 16;

		public CircleMesh()
		{
			sketchSys = new System3D(pTranslate, pRotate);
		}

		public void serialize(MemStream2 stream)
		{
			stream.writeString(name);
			// Only the sketch pose, resolution and disks are stored; updateQuads rebuilds the quad
			// and uv buffers from them.
			stream.writeVec(new Vector4(pRotate, 0));
			stream.writeVec(new Vector4(pTranslate, 0));
			stream.writeFloat(resolution);
			stream.writeInt(disks.Count);
			foreach (CircleDisk disk in disks)
				disk.serialize(stream);
		}

		public void serializeQuads(MemStream2 stream)
		{
			// Rebuilds the buffers first so the written data matches the current disks.
			updateQuads();
			stream.writeString("[type, num, vec4], [], EOF");

			stream.writeString("quads");
			// There are four vertices per quad: three disks at resolution 16 give 2*16 quads, so
			// 128 vertices and 128 uvs.
			stream.writeInt(quads.Count);
			foreach (Vector3 q in quads)
				stream.writeVec(new Vector4(q, 1));

			stream.writeString("uvs");
			stream.writeInt(uvs.Count);
			foreach (Vector2 uv in uvs)
				stream.writeVec(new Vector4(uv.X, uv.Y, 0, 0));

			stream.writeString("EOF");
		}

		public static CircleMesh parse(MemStream2 stream)
		{
			CircleMesh rv = new CircleMesh();
			rv.name = stream.readString();
			rv.pRotate = stream.readVec().Xyz;
			rv.pTranslate = stream.readVec().Xyz;
			rv.resolution = stream.readFloat();
			int n = stream.readInt();
			for (int i = 0; i < n; i++)
			{
				rv.disks.Add(CircleDisk.parse(stream));
			}
			return rv;
		}

		public void updateSketchSys()
		{
		}

		public sdfPrimitive addPointAt(int id, sdfPrimitiveGroup points, Vector3 p)
		{
			sdfPrimitive prim = new sdfPrimitive(sdfType.ELLIPSOID, new System3D(p), new Vector3(0.01f, 0.01f, 0.01f), 0);
			points.members.Insert(id, prim);
			return prim;
		}

		public CircleDisk addDiskAt(int id, Vector3 pos, Vector3 rad)
		{
			CircleDisk disk = new CircleDisk(pos, rad);
			disks.Insert(id, disk);
			return disk;
		}

		/// <summary>
		/// Expects getLineDist to have just set lineId and linePos, with t being its returned
		/// segment parameter. Returns the new disk's index, or selId unchanged when nothing is
		/// inserted.
		/// </summary>
		public int addDiskAtPos(int selId, float t)
		{
			if (lineId > 0 && lineId < disks.Count)
			{
				int id0 = lineId - 1;
				int id1 = lineId;
				// The handle and y factor are blended between the segment's two disks at t; for
				// example, t 0.25 takes three quarters of the first. The radius is that blended
				// handle taken relative to the new centre.
				Vector3 rad = disks[id0].lt * (1 - t) + disks[id1].lt * t - linePos;
				float ry = disks[id0].ry * (1 - t) + disks[id1].ry * t;

				//before the first disk
				if (id0 == 0 && t == 0)
				{
					// Clamped at the start, the new disk copies the first disk's radius and goes
					// in front of it.
					rad = disks[0].lt - disks[0].pos;
					lineId = id0;
				}

				//after the last disk
				if (id1 == disks.Count - 1 && t == 1)
				{
					// Clamped at the end, the new disk copies the last disk's radius and is
					// appended after it.
					rad = disks[id1].lt - disks[id1].pos;
					lineId = id1 + 1;
				}

				// Otherwise lineId is still id1, so the disk lands between the segment's two
				// disks.
				addDiskAt(lineId, linePos, rad).ry = ry;
				selId = lineId;
			}
			else if (lineId == 0)
			{
				Vector3 rad = new Vector3(1, 0, 0);
				if (disks.Count > 0)
					rad = disks[0].lt - disks[0].pos;
				addDiskAt(0, linePos, rad).ry = disks[0].ry;
				selId = 0;
			}
			return selId;
		}

		/// <summary>
		/// Searches both handles of every disk, checking lt first, so on a tie the lt handle wins.
		/// Returns -1 when no handle lies within 1 unit, including when there are no disks.
		/// </summary>
		public int pickPoint(Vector3 pos, out bool lt)
		{
			int rv = -1;
			lt = false;
			float minDist = float.MaxValue;
			for (int i = 0; i < disks.Count; i++)
			{
				float dl = Vector3.Distance(pos, disks[i].lt);
				float dr = Vector3.Distance(pos, disks[i].rt);
				if (dl < minDist)
				{
					rv = i;
					lt = true;
					minDist = dl;
				}
				if (dr < minDist)
				{
					rv = i;
					lt = false;
					minDist = dr;
				}
			}
			if (minDist > 1) rv = -1;
			return rv;
		}

		public float getLineDist(Vector3 pos, bool addDisk)
		{
			Vector3 p0 = new Vector3();
			Vector3 p1 = new Vector3();
			float minDist = float.MaxValue;
			Vector3 closest = new Vector3();
			int id = -1;
			float tMin = -1;
			Vector3 onLine;
			for (int i = 1; i < disks.Count; i++)
			{
				p0 = disks[i - 1].pos;
				p1 = disks[i].pos;
				Vector3 d = pos - p0;
				Vector3 seg = p1 - p0;
				// Projects pos onto the segment and clamps to its ends. With p0 (0,0,0), p1
				// (2,0,0) and pos (1,1,0), this gives t 0.5 and distance 1.
				float t = Math.Max(0, Math.Min(1, Vector3.Dot(d, seg) / Vector3.Dot(seg, seg)));
				float dist = (d - seg * t).Length;
				// The strict comparison keeps the earlier segment on ties.
				if (dist < minDist)
				{
					minDist = dist;
					id = i;
					closest = p0 * (1 - t) + p1 * t;
					tMin = t;
				}
			}
			lineId = id;
			onLine = closest;

			//beyond the ends of the line
			if (id == 1 && tMin == 0) closest = pos;
			if (id == disks.Count - 1 && tMin == 1) closest = pos;

			// With fewer than two disks the loop never runs and tMin stays -1. The cursor is then
			// used directly, and lineId 0 sends the new disk to the front.
			if (disks.Count == 0)
			{
				closest = pos;
				onLine = pos;
				id = 0;
			}
			if (disks.Count == 1)
			{
				closest = pos;
				onLine = disks[0].pos;
				id = 0;
			}
			lineId = id;
			linePos = closest;
			linePos0 = onLine;
			return tMin;
		}

		public void updateQuads()
		{
			sketchSys = new System3D(pTranslate, pRotate);
			quads.Clear();
			uvs.Clear();
			float res = (float)Math.Floor(resolution);
			for (int i = 1; i < disks.Count; i++)
			{
				CircleDisk d0 = disks[i - 1];
				CircleDisk d1 = disks[i];
				// When j+1 reaches res the angle is 2π, which matches the point at j 0 up to
				// rounding, so each ring closes.
				for (float j = 0; j < res; j++)
				{
					Vector3 v00 = d0.getPoint(res, j);
					Vector3 v01 = d0.getPoint(res, j + 1);
					Vector3 v10 = d1.getPoint(res, j);
					Vector3 v11 = d1.getPoint(res, j + 1);
					// The order v00, v01, v11, v10 runs around the quad rather than across it.
					addQuad(v00, v01, v11, v10);
				}
			}
		}

		private void addQuad(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3)
		{
			quads.Add(v0);
			quads.Add(v1);
			quads.Add(v2);
			quads.Add(v3);
			uvs.Add(getUv(v0));
			uvs.Add(getUv(v1));
			uvs.Add(getUv(v2));
			uvs.Add(getUv(v3));
		}

		private Vector2 getUv(Vector3 pos)
		{
			// Inverting sketchSys takes world points into sketch coordinates.
			System3D inv = sketchSys.clone();
			System3D mirror = new System3D(0, 0, 0);
			inv.mat.Invert();
			Vector3 p = pos;

			//mirror points in front of the plane
			float d = Vector3.Dot(mirror.Dir, pos);
			// Points on the positive side of mirror.Dir are reflected through the plane through
			// the origin, so both sides of the mesh map to the same texture area.
			if (d > 0)
				p -= 2 * d * mirror.Dir;

			p = inv.transform(new Vector4(p, 1)).Xyz;
			// A 10-unit square centred on the sketch origin covers the texture, with y flipped:
			// sketch (5,-5) maps to (1,1) and (0,0) maps to (0.5,0.5).
			return new Vector2(p.X / 10 + 0.5f, -p.Y / 10 + 0.5f);
		}
	}

	class CircleMeshCollection
	{
		public HWTexture tex;
		public List<CircleMesh> meshes = new List<CircleMesh>();
		public string texName = "";

		public void serialize(MemStream2 stream)
		{
			stream.writeString(texName);
			stream.writeInt(meshes.Count);
			foreach (CircleMesh mesh in meshes)
				mesh.serialize(stream);
		}

		/// <summary>
		/// Unlike serialize, this writes the generated buffers: the texture name, the mesh count,
		/// then each mesh's name followed by its quad block. parse reads only the serialize layout.
		/// </summary>
		public void serializeQuads(MemStream2 stream)
		{
			stream.writeString(texName);

			//int num meshes
			stream.writeInt(meshes.Count);
			foreach (CircleMesh mesh in meshes)
			{
				stream.writeString(mesh.name);

				//write quad buffer from mesh
				mesh.serializeQuads(stream);
			}
		}


		public static CircleMeshCollection parse(MemStream2 stream)
		{
			CircleMeshCollection rv = new CircleMeshCollection();
			rv.texName = stream.readString();
			// The texture is loaded from the stored name as soon as the collection is parsed.
			rv.tex= new HWTexture(rv.texName);
			int n = stream.readInt();
			for(int i=0;i<n;i++)
			{
				rv.meshes.Add(CircleMesh.parse(stream));	
			}
			return rv;
		}
	}

}
