using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OpenTK;
using Xunit;
using OTK3._apps;
using OTK3._apps.delaunay;
using OTK3._apps.swamp;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.mesh;
using OTK3.sdf;

namespace OTK3.Tests
{
	public class SingleAppClassesTests
	{
		/// no point lies inside a triangle's circumcircle; neighbours share an edge; Voronoi edges join them
		[Fact]
		public void delaunayTrianglesHaveEmptyCircumcircles()
		{
			var del = new DelaunayTriangulator();
			List<Point> points = del.GeneratePoints(40, 800, 600);
			var tris = del.BowyerWatson(points).ToList();
			Assert.True(tris.Count > 40);
			foreach (Triangle t in tris)
			{
				double r = Math.Sqrt(t.sq(t.Vertices[0]));
				Assert.All(t.Vertices, v => Assert.Equal(r, Math.Sqrt(t.sq(v)), 6));
				Assert.All(points, p => Assert.True(Math.Sqrt(t.sq(p)) > r - 1e-6));
				Assert.All(t.TrianglesWithSharedEdge, n => Assert.Equal(2, n.Vertices.Intersect(t.Vertices).Count()));
			}
			Assert.NotEmpty(new Voronoi().GenerateEdgesFromDelaunay(tris));
		}

		/// each P press splits the plan; every wall piece lies on the 25 grid inside the 1000x600 box
		[Fact]
		public void mazeWallsStayOnTheGridInsideTheBox()
		{
			TestWindow.get();
			var app = new App55_MazeGen();
			var input = new InputData { keyFire = "P" };
			for (int i = 0; i < 6; i++) app.mainloop(new Rect(0, 0, 640, 480), input);
			var walls = (List<MazeWall>)typeof(App55_MazeGen).GetField("walls", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
			Assert.True(walls.Count > 10);
			foreach (MazeWall w in walls)
			{
				float half = w.dir == 0 ? 300 : 500, along = w.dir == 0 ? 500 : 300;
				Assert.InRange(w.p, -half, half);
				Assert.Equal(0, (w.p + half) % 25);
				Assert.True(-along <= w.a && w.a <= w.e && w.e <= along);
			}
			Assert.Equal(new Vector4(3, 4, 0, 1), new wLine(1, 2, 3, 4).e);
		}

		/// a sphere meshes into triangles on its surface; the demo builds its mesh at construction
		[Fact]
		public void marchingTetraMeshesASphereOnItsSurface()
		{
			var sphere = new sdfSphere(new Vector4(0, 0, 0, 1), 2);
			var mt = new MarchingTetra();
			mt.update(sphere, 3, 0.5f);
			Assert.NotEmpty(mt.mesh.triangleList);
			Assert.All(mt.mesh.pointList, p => Assert.InRange(sphere.distance(p), -0.05f, 0.05f));
			Assert.NotEmpty(new MarchingTetraDemo().mesh.triangleList);
		}

		/// the mesh follows the moved primitive once dirty; the inspector steps the material and locks
		[Fact]
		public void editorPrimitiveRemeshesWhenMovedAndInspectorEditsIt()
		{
			var box = new sdfBox(new System3D(1, 0, 0), new Vector3(0.5f, 0.5f, 0.5f));
			var pri = new EditorPrimitive(2, box);
			pri.updateMesh();
			Assert.False(pri.dirty);
			Assert.Equal(1.5f, pri.mesh.pointList.Max(p => p.X), 4);
			box.sys.mat.Row3.X += 2;
			box.dirty = pri.dirty = true;
			pri.updateMesh();
			Assert.Equal(3.5f, pri.mesh.pointList.Max(p => p.X), 4);

			var layout = new Layout(24);
			layout.clear(new Rect(0, 0, 200, 200));
			layout.divideV("", "inspector.", 0, 0, 0);
			pri.inspector(layout, "inspector");
			Hotspot mat, locked;
			Assert.True(layout.tryGetSpot("material", out mat) && mat.parent.name == "inspector");
			Assert.True(layout.tryGetSpot("locked", out locked));
			mat.click = locked.click = true;
			pri.handle(mat);
			pri.handle(locked);
			Assert.Equal(3, pri.matId);
			Assert.True(pri.locked);
		}

		/// the boat takes a light in front of it once; driving into a loot box reports a hit once
		[Fact]
		public void swampBoatHarvestsLightsAndHitsBoxes()
		{
			var swamp = new Swamp(500, 500, 3);
			swamp.cam.setTo(100, 1.2f, 100);
			swamp.renderTo(TestWindow.get().renderer, swamp.cam, 0);
			Vector4 light = swamp.lights.layer.items2.Values.First().sys.Pos;
			swamp.cam.setTo(light.X, 1.2f, light.Z - 1);
			Assert.Equal(1, swamp.lights.tryHarvest(swamp.cam, 3, 0));
			Assert.Equal("", swamp.lights.checkHarvest(swamp.cam, 3, 0));

			Vector4 box = swamp.lootBoxes1.layer.items2.Values.First().sys.Pos;
			swamp.cam.setTo(box.X, 1.2f, box.Z);
			Assert.Equal(1, swamp.run());
			Assert.Equal(0, swamp.run());
		}
	}
}
