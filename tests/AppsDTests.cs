using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Input;
using Xunit;
using OTK3._apps;
using OTK3._apps.clicker;
using OTK3._apps.riddle;
using OTK3._apps.space;
using OTK3._apps.swamp;
using OTK3._apps.swamp.gfx;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.math;
using OTK3.move;
using OTK3.sdf;
using static OTK3.Tests.TestWindow;

namespace OTK3.Tests
{
	/// apps of group D, run through their own code: scripted input, then what they computed or drew
	public class AppsDTests
	{
		static HWWindow w { get { return TestWindow.get(); } }

		/// the ring of 20 points is drawn below the camera's eye line
		[Fact]
		public void doubleContourDrawsItsRingOfPoints()
		{
			var app = new App51_DoubleContour();
			TestWindow.frames(app, 2);
			var f = frame();
			int h = f.GetLength(1), lit = 0;
			for (int x = 0; x < f.GetLength(0); x++)
				for (int y = 0; y < h; y++) if (f[x, y, 0] == 255 && f[x, y, 1] == 255) { lit++; Assert.True(y >= h - h / 2); }
			Assert.Equal(20, indices(field<HWLayer>(app, "gfxPoints")));
			Assert.InRange(lit, 10, 80);
		}

		/// P splits the rooms, which keep tiling the 960x600 plan, with their doors on their walls; C resets to one room
		[Fact]
		public void mazeRoomsSplitIntoATilingOfThePlan()
		{
			var app = new App56_MazeRooms();
			for (int i = 0; i < 10; i++) hold(app, Key.P, 1);
			var rooms = field<List<mRoom>>(app, "rooms");
			Assert.True(rooms.Count >= 2);
			Assert.Equal(960 * 600, rooms.Sum(r => (r.c.X - r.a.X) * (r.c.Z - r.a.Z)), 0);
			Assert.True(rooms.Sum(r => r.doors.Count) >= rooms.Count - 1);
			// every door lies on its own room's wall
			foreach (var r in rooms)
				Assert.All(r.doors, d => Assert.True(d.pos.X >= r.a.X && d.pos.X <= r.c.X && d.pos.Z >= r.a.Z && d.pos.Z <= r.c.Z, d.pos + " " + r.a + " " + r.c));
			Assert.True(indices(field<HWLayer>(app, "gfxFaces")) > 6 * rooms.Count);
			// the red lines from the room centres to their doors show
			Assert.True(count((r, g, b) => r > 200 && g < 60 && b < 60) > 0);
			hold(app, Key.C, 1);
			Assert.Single(field<List<mRoom>>(app, "rooms"));
		}

		/// the turtle builds the wireframe; W flies the camera forward
		[Fact]
		public void salthookBuildsItsWireframeAndFlies()
		{
			var app = new App60_Salthook();
			w.step(app);
			Assert.True(indices(field<HWLayer>(app, "gfxLines")) > 500);
			Assert.NotEqual(new[] { 127, 127, 127 }, pixel(w.ClientSize.Width / 2, w.ClientSize.Height / 2 - 20));
			float z = field<System3D>(app, "cam").Pos.Z;
			hold(app, Key.W, 10);
			Assert.True(field<System3D>(app, "cam").Pos.Z > z + 10);
		}

		/// the six vertices fan-split the super triangle into 13 triangles; the cursor lies in exactly one
		[Fact]
		public void delaunayFanSplitHighlightsTheTriangleUnderTheCursor()
		{
			var app = new App61_Delaunay2();
			Assert.Equal(13, field<List<Tri2D>>(app, "triList").Count);
			foreach (var p in new[] { new Vector2(160, 150), new Vector2(50, 200), new Vector2(-100, -100), new Vector2(180, 120) })
			{
				w.input.mouseMove(w.ClientSize.Width / 2 + p.X, w.ClientSize.Height / 2 + p.Y);
				w.step(app);
				Assert.Equal(6, indices(field<HWLayer>(app, "gfxHighlight")));
			}
		}

		/// the polygon's red points land where its vertices are, 3 pixels a unit around the centre
		[Fact]
		public void polyToolDrawsItsPolygon()
		{
			var app = new App100_PolyTool();
			w.step(app);
			float cx = w.ClientSize.Width / 2, cy = w.ClientSize.Height / 2;
			Assert.Equal(new[] { 255, 0, 0 }, pixel(cx, cy));
			Assert.Equal(new[] { 255, 0, 0 }, pixel(cx + 30, cy + 150));
			Assert.Equal(new[] { 255, 255, 255 }, pixel(cx + 30, cy));
		}

		/// the motor drives the boat (kmh follows), a solid stops it and the hit wears it; a light it
		/// enters is collected and comes back after its regeneration; every blossom kind is drawn
		[Fact]
		public void swampBoatDrivesCollidesCollectsAndLightsComeBack()
		{
			var app = new App71_Swamp2();
			var g = field<GridWorld>(app, "gWorld");
			PhysComponent ph;
			w.step(app);
			Assert.True(g.physLoop.hulls.tryGetFor(g.playerId, out ph));
			hold(app, Key.Number1, 1);
			TestWindow.frames(app, 60);
			Assert.InRange(field<float>(app, "kmh"), 5, 30);

			SDF wall = g.layerByName["grasswall"].solids.members[0];
			ph.sys.mat.Row3 = new Vector4(wall.sys.Pos.X + 5, 1.2f, wall.sys.Pos.Z, 1);
			hold(app, Key.Number1, 1);
			for (int i = 0; i < 150; i++) { ph.velocity = new Vector3(-0.1f, 0, 0); w.step(app); }
			Assert.InRange(ph.sys.Pos.X, wall.sys.Pos.X + 0.5f, wall.sys.Pos.X + 2);
			Assert.True(field<float>(app, "integrity") < 1);

			var lights = field<RessourceGrid3<GridItem3>>(app, "rgLights");
			GridItem3 light;
			string key;
			lights.findNearest(ph.sys.Pos, -1, out light, out key);
			Vector4 back = ph.sys.Pos;
			ph.sys.mat.Row3 = new Vector4(light.sys.Pos.X, 1.2f, light.sys.Pos.Z, 1);
			TestWindow.frames(app, 2);
			Assert.True(lights.regenerating.ContainsKey(key));
			w.step(app, 400);
			ph.sys.mat.Row3 = back + new Vector4(300, 0, 0, 0);
			w.step(app);
			Assert.True(lights.items.ContainsKey(key));

			var flowers = new RessourceGrid3<GridItem3>(1, 1, 1, 0, 1) { gfx = new HWLayer() };
			for (uint s = 0; s < 40; s++) SwampVegetation.spawnBlossom(flowers, new GridItem3 { sys = new System3D() }, false, null, s * 7);
			Assert.Equal(40 * 2 * 6, indices(flowers.gfx));
		}

		/// flying forward into the first wreck collects it and logs it
		[Fact]
		public void spacePlayerCollectsTheWreckAhead()
		{
			var app = new SpaceApp();
			w.input.focus = true;
			click(app, 300, 200);
			var scene = field<SpaceScene>(app, "scene");
			hold(app, Key.W, 60);
			Assert.Contains("wreck", field<List<string>>(app, "log"));
			Assert.Equal("wreck", scene.logics.readState("collect"));
		}

		/// a gem dragged onto another swaps places with it
		[Fact]
		public void stageTestSwapsDraggedGems()
		{
			var app = new StageTest();
			w.step(app);
			var gems = field<_apps.riddle.GfxLayer>(app, "layChars").sprites;
			float s = w.ClientSize.Width / 2 / 9f;
			Func<float, float, Vector2> at = (x, y) => new Vector2(w.ClientSize.Width / 2 + x * s, w.ClientSize.Height / 2 - y * s);
			Vector2 a = at(-2.5f, 2.5f), b = at(2.5f, 2.5f);
			drag(app, a.X, a.Y, b.X, b.Y);
			Assert.Equal(new Vector4(2.5f, 2.5f, 9, 1), gems[0].sys.Pos);
			Assert.Equal(new Vector4(-2.5f, 2.5f, 9, 1), gems[5].sys.Pos);
		}

		/// its GUI is drawn; dragging a plot onto another of a different family swaps them and counts
		[Fact]
		public void miniPuzzleShowsItsGuiAndSwapsPlots()
		{
			var app = new MiniPuzzle();
			w.step(app);
			Rect c = spot(app, "canvas"), reset = spot(app, "reset");
			Assert.NotEqual(new[] { 0, 0, 0 }, pixel(reset.X + 2, reset.Y + reset.Height / 2));
			float s = c.Width / 2 / 8;
			drag(app, c.X + c.Width / 2 - 3 * s, c.Y + c.Height / 2 - 5 * s, c.X + c.Width / 2 + 3 * s, c.Y + c.Height / 2 - 5 * s);
			var quads = field<List<Quad>>(app, "quads");
			Assert.Equal("B", quads[1].content);
			Assert.Equal("A", quads[2].content);
			Assert.Equal(1, field<int>(app, "counter"));
		}

		/// the map, the scene picture and the buttons show; clicking an exit walks to its location
		[Fact]
		public void riddleGameWalksThroughASceneExit()
		{
			var app = new RiddleGame();
			for (int i = 0; i < 8; i++) w.step(app, 0.5);
			Rect sc = spot(app, "scene"), ways = spot(app, "ways");
			Assert.Equal(new[] { 0x5a, 0x82, 0x82 }, pixel(sc.X + 5, sc.Y + 5));
			Assert.NotEqual(pixel(ways.X + 2, ways.Y + 2), pixel(ways.X + 2, ways.Y + ways.Height * 3));
			click(app, ways.X + ways.Width / 2, ways.Y + ways.Height / 2);
			Assert.True(field<bool>(app, "showWays"));
			// the exit to img0 at (50, -90) on the picture 100 units ahead
			click(app, sc.X + sc.Width / 2 * 1.5f, sc.Y + sc.Height / 2 + sc.Width / 2 * 0.9f);
			for (int i = 0; i < 10; i++) w.step(app, 0.5);
			Assert.Equal("img0", field<string>(app, "currImg"));
			Assert.Equal(new[] { 0x6e, 0x7d, 0x5a }, pixel(sc.X + 5, sc.Y + 5));
		}

		/// a template dragged onto a free spot on the ground is placed once
		[Fact]
		public void clickerPlacesADraggedBuilding()
		{
			var app = new Clicker01_boxes();
			w.step(app);
			Rect b = spot(app, "box1"), c = spot(app, "canvas");
			float s = c.Width / 2 / 500;
			drag(app, b.X + b.Width / 2, b.Y + b.Height / 2, c.X + c.Width / 2, c.Y + c.Height / 2 - 20 * s, 8);
			var level = field<BoxSystem>(app, "level");
			Assert.Single(level.buildings);
			Assert.Equal(20, level.buildings[0].sys.Pos.Y, 0);
		}
	}
}
