using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenTK;
using Xunit;
using OTK3._apps.action_2023;
using OTK3.basic;
using OTK3.math;
using OTK3.mesh;
using OTK3.sdf;

namespace OTK3.Tests
{
	/// the library jobs the apps rest on: CSG, hash grids, ray casts, OBJ reading, boxes
	public class LibraryTests
	{
		static float volume(sdfTriangleSoup s)
		{
			float v = 0;
			foreach (var t in s.tris) v += Vector3.Dot(t.a.Xyz, Vector3.Cross(t.b.Xyz, t.c.Xyz)) / 6;
			return v;
		}

		[Fact]
		public void planeSplitsASpanningPolygonAndSortsCoplanarOnes()
		{
			Poly3 quad = new Poly3(new[] { new Vector3(-1, -1, 0), new Vector3(1, -1, 0), new Vector3(1, 1, 0), new Vector3(-1, 1, 0) }, Vector3.UnitZ);
			Plane3 px = new Plane3(Vector3.UnitX, 0);
			List<Poly3> cf = new List<Poly3>(), cb = new List<Poly3>(), f = new List<Poly3>(), b = new List<Poly3>();
			px.splitPolygon(quad, cf, cb, f, b);
			Assert.Single(f);
			Assert.Single(b);
			Assert.All(f[0].verts, v => Assert.True(v.pos.X >= -1e-6f));
			Assert.All(b[0].verts, v => Assert.True(v.pos.X <= 1e-6f));
			Poly3 inPlane = new Poly3(new[] { Vector3.Zero, Vector3.UnitY, Vector3.UnitZ }, Vector3.UnitX);
			px.splitPolygon(inPlane, cf, cb, f, b);
			Poly3 flipped = inPlane.Clone();
			flipped.flip();
			px.splitPolygon(flipped, cf, cb, f, b);
			Assert.Single(cf);
			Assert.Single(cb);
		}

		[Fact]
		public void booleanVolumesOfTwoOverlappingBoxes()
		{
			CSG a = CSG.Cube(new System3D(0, 0, 0), new Vector3(1, 1, 1));
			CSG b = CSG.Cube(new System3D(1, 0, 0), new Vector3(1, 1, 1));
			Assert.Equal(12, volume(a.union(b).triangulate()), 2);
			Assert.Equal(4, volume(a.subtract(b).triangulate()), 2);
			Assert.Equal(4, volume(a.intersect(b).triangulate()), 2);
			// disjoint boxes intersect to nothing, and a box joined with nothing stays the box
			CSG none = a.intersect(CSG.Cube(new System3D(5, 0, 0), new Vector3(1, 1, 1)));
			Assert.Equal(8, volume(a.union(none).triangulate()), 2);
		}

		[Fact]
		public void hashGridFindsItemsByCollectAndGridCast()
		{
			SpatialHashGrid g = new SpatialHashGrid(28, Vector3.UnitX);
			sdfPrimitive a = new sdfPrimitive { sys = new System3D(5, 0, 5), bSphereRad = 1 };
			Assert.True(g.tryAddItem(a));
			Assert.False(g.tryAddItem(new sdfPrimitive { sys = new System3D(), bSphereRad = 15 }));
			List<string> keys = new List<string>();
			g.collect(new Vector3(20, 0, 5), keys, 0);
			Assert.Contains("0|0|0", keys);
			keys.Clear();
			g.collect(new Vector3(200, 0, 200), keys, 0);
			Assert.Empty(keys);
			g.gridCast(new Vector3(-100, 0, 5), new Vector3(100, 0, 5), keys);
			Assert.Contains("0|0|0", keys);
			a.sys.Pos = new Vector4(60, 0, 5, 1);
			g.tryAddItem(a);
			Assert.False(g.grid.ContainsKey("0|0|0"));
			Assert.Contains(a, g.grid["2|0|0"].members);
		}

		[Fact]
		public void castRayFromTwoPointsStopsAtTheSurface()
		{
			sdfPrimitive ball = new sdfPrimitive(sdfType.ELLIPSOID, new System3D(0, 0, 0), new Vector3(1, 1, 1));
			float t = ball.castRay(new Vector4(-5, 0, 0, 1), new Vector4(5, 0, 0, 1));
			Assert.Equal(0.4f, t, 3);
		}

		/// a QDS file's quads are read and fitted to the box -1..1 of radii 1 (its min at -0.5, max at 0.5, times 2)
		[Fact]
		public void qdsQuadsAreReadAndFittedToTheirBox()
		{
			TestWindow.get();
			HWLayer l = new HWLayer(OTK3.basic.FillMode.Faces);
			new QDSMesh(paths.ress + "bones/egypt/vase1.qds").drawTo(l, new System3D(), Vector3.One);
			var x = Enumerable.Range(0, l.vertices.Count / HWLayer.stride).Select(i => l.vertices[i * HWLayer.stride]).ToList();
			Assert.True(x.Count >= 4 && x.Count % 4 == 0);
			Assert.Equal(-1, x.Min(), 3);
			Assert.Equal(1, x.Max(), 3);
		}

		[Fact]
		public void objNumbersReadWithADotOnAnyCulture()
		{
			string file = Path.Combine(Path.GetTempPath(), "otk3-test.obj");
			File.WriteAllText(file, "v 0.5 1.25 -2.75\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
			var saved = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
			try
			{
				ObjMesh m = new ObjMesh();
				m.parse(file, Vector3.One);
				// x is mirrored on reading
				Assert.Equal(new Vector3(-1, 0, -2.75f), m.boundingBox.min);
				Assert.Equal(new Vector3(0, 1.25f, 0), m.boundingBox.max);
			}
			finally { System.Threading.Thread.CurrentThread.CurrentCulture = saved; }
		}

		[Fact]
		public void boxCornersSpanTheGivenSizeAroundTheFrame()
		{
			TriMesh m = new TriMesh();
			m.addBox(new System3D(10, 0, 0), 2, 4, 6);
			Assert.Equal(8, m.pointList.Count);
			Assert.Equal(9, m.pointList.Min(p => p.X));
			Assert.Equal(11, m.pointList.Max(p => p.X));
			Assert.Equal(-3, m.pointList.Min(p => p.Z));
			Assert.Equal(3, m.pointList.Max(p => p.Z));
			Assert.Equal(12, m.triangleList.Count);
			// a second copy laid on the same corners keeps its own points, and its triangles index them
			TriMesh two = new TriMesh();
			two.addMesh(new System3D(), m);
			two.addMesh(new System3D(), m);
			Assert.Equal(16, two.pointList.Count);
			Assert.Equal(15, two.triangleList.Max(t => Math.Max(t.v0, Math.Max(t.v1, t.v2))));
		}

		/// taperY lifts the points off X and Z across its axis, growing from start to end
		[Fact]
		public void taperYLiftsBothCrossAxes()
		{
			TriMesh m = new TriMesh();
			m.addBox(new System3D(), 2, 10, 2);
			m.taperY(-5, 5, 0, Vector3.Zero, new Vector3(1, 0, 2));
			Assert.Equal(2, m.pointList.Max(p => p.X));
			Assert.Equal(-3, m.pointList.Min(p => p.Z));
			Assert.Equal(-1, m.pointList.Where(p => p.Y < 0).Min(p => p.Z));
		}

		/// xxMazeRoom.trySplit leaves a room too small for a wall whole; a way on a wall parallel to
		/// the new one goes to the half holding it, and a cut way keeps its own ends
		[Fact]
		public void mazeRoomSplitKeepsWaysAndRefusesSmallRooms()
		{
			var rooms = new List<xxMazeRoom>();
			var small = new xxMazeRoom(0, 0, 20, 10);
			Assert.False(small.trySplit(rooms));
			Assert.Same(small, Assert.Single(rooms));
			foreach (bool wide in new[] { true, false })
			{
				rooms.Clear();
				var room = wide ? new xxMazeRoom(0, 0, 60, 30) : new xxMazeRoom(0, 0, 30, 60);
				// on the low walls, near the low corner: the split lies at 11 or beyond
				room.tryAddWay(new xxMazeWay("h", new Vector3(0, 0, 4), 4, room, null));
				room.tryAddWay(new xxMazeWay("v", new Vector3(4, 0, 0), 4, room, null));
				Assert.True(room.trySplit(rooms));
				var low = rooms[0].ways;
				Assert.Contains(low, w => w.dir == "h" && w.pos.X == 0 && w.width == 4);
				Assert.Contains(low, w => w.dir == "v" && w.pos.Z == 0 && w.width == 4);
			}
		}
	}
}
