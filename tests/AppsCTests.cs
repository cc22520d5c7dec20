using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using OpenTK;
using OpenTK.Input;
using Xunit;
using OTK3._apps;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.mesh;
using OTK3.move;
using static OTK3.Tests.TestWindow;

namespace OTK3.Tests
{
	/// apps of group C, run through their own code: scripted input, then what they computed or drew
	public class AppsCTests
	{
		static HWWindow w { get { return TestWindow.get(); } }

		/// a click on the canvas adds a site where it lands; the sites' cells are drawn with the texture
		[Fact]
		public void voronoiClicksAddSitesWithTexturedCells()
		{
			var app = new App15_Voronoi();
			w.step(app);
			Rect c = spot(app, "canvas");
			click(app, c.X + c.Width / 2 - 60, c.Y + c.Height / 2);
			click(app, c.X + c.Width / 2 + 60, c.Y + c.Height / 2 + 30);
			List<Patch> sites = field<PatchGroup>(app, "mesh").patches;
			Assert.Equal(2, sites.Count);
			Vector4 p = field<View3D>(app, "view").spaceCoords(new Vector4(c.X + c.Width / 2 + 60, c.Y + c.Height / 2 + 30, 1, 1));
			Assert.Equal(p.Xy, sites[1].core.Xy);
			Assert.NotNull(field<HWTexture>(app, "tex").bitmap);
			// each cell is a fan of triangles from its site
			Assert.True(field<HWLayer>(app, "gfxFaces").ibs[0].Count >= 3 * (sites[0].ids.Count + sites[1].ids.Count));
		}

		/// three clicks give three sites joined by the closed orange polygon (three lines)
		[Fact]
		public void voronoiPolyJoinsItsSitesInAClosedPolygon()
		{
			var app = new App15c_Voronoi_Poly();
			click(app, 200, 150);
			click(app, 400, 200);
			click(app, 300, 350);
			Assert.Equal(3, field<PatchGroup>(app, "patchgroup").patches.Count);
			Assert.Equal(6, field<HWLayer>(app, "gfxPoly").ibs[0].Count);
			Assert.True(field<HWLayer>(app, "gfxPatches").ibs[0].Count > 6);
		}

		/// test.dat loads into a tube shrunk onto its blob, cut from the cutplane on; reload sketch reloads the shown sketch;
		/// Backspace while the file dialog is open keeps the selected blob, Delete on the canvas removes it;
		/// a saved file keeps the depth
		[Fact]
		public void shrinktubeLoadsShrinksAndDeletesOnlyFromTheCanvas()
		{
			var app = new App16_Shrinktube();
			w.input.focus = true;
			w.step(app);
			// the button lies below the 640x480 window's panel: its click goes straight to the handler
			Hotspot reload;
			field<Layout>(app, "layout").tryGetSpot("reload sketch", out reload);
			reload.click = true;
			typeof(App16_Shrinktube).GetMethod("handler", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, new object[] { reload });
			Assert.NotNull(field<BlobMesh>(app, "boneMesh").tex.bitmap);
			typeof(App16_Shrinktube).GetMethod("load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, new object[] { paths.ress + "test.dat" });
			w.step(app);
			BlobMesh blob = field<BlobMesh>(app, "boneMesh");
			Assert.Single(blob.shapes);
			Assert.True(blob.sverts.Count(v => Math.Abs((v.Xyz - new Vector3(0, 0.3f, 0)).Length - 0.5f) < 0.05f) > blob.sverts.Count / 2);
			// the cut slices start at the cutplane slider's value
			Rect cut = spot(app, "cutplane");
			drag(app, cut.X + 2, cut.Y + cut.Height / 2, cut.X + cut.Width / 2, cut.Y + cut.Height / 2);
			float dx = field<float>(app, "dx");
			Assert.InRange(dx, 0.2f, 0.8f);
			Assert.Equal(dx, field<List<Polygon>>(app, "polySlices")[0].verts.Average(v => v.X), 2);

			Rect c = spot(app, "canvas");
			click(app, c);
			Assert.Equal(0, field<int>(app, "selID"));
			click(app, spot(app, "save"));
			io.FileDialog dialog = field<io.FileDialog>(app, "dialog");
			Assert.True(dialog.show);
			Hotspot name;
			Assert.True(dialog.layout.tryGetSpot("filename", out name));
			click(app, name.rect);
			hold(app, Key.BackSpace, 2);
			Assert.Single(blob.shapes);
			// with no name left, save is greyed and takes no click
			Assert.True(dialog.layout.tryGetSpot("exec", out name) && name.greyed);
			click(app, name.rect);
			Assert.True(dialog.show);
			Assert.True(dialog.layout.tryGetSpot("cancel", out name));
			click(app, name.rect);
			Assert.False(dialog.show);
			click(app, c);
			hold(app, Key.Delete, 2);
			Assert.Empty(blob.shapes);
			// a saved file brings back the depth factor and depth image
			blob.depthfac = 0.4f;
			blob.changeDepth(paths.ress + "bones/depth/putin01_d.png");
			string saved = Path.GetTempFileName();
			typeof(App16_Shrinktube).GetMethod("save", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, new object[] { saved });
			typeof(App16_Shrinktube).GetMethod("load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, new object[] { saved });
			File.Delete(saved);
			Assert.Equal(0.4f, field<BlobMesh>(app, "boneMesh").depthfac);
			Assert.Equal(blob.depthfile, field<BlobMesh>(app, "boneMesh").depthfile);
		}

		/// holding a pose button pulls the joints toward that pose
		[Fact]
		public void bonetestPoseButtonPullsJointsToThePose()
		{
			var app = new App17_Bonetest();
			w.step(app);
			BoneSet skel = field<BoneSet>(app, "skel");
			Vector4 target = skel.poses[0].joints[2];
			float before = (skel.joints[2].sys.Pos - target).Length;
			Rect r = spot(app, "pose0");
			w.input.mouseMove(r.X + r.Width / 2, r.Y + r.Height / 2);
			w.input.mouseButton(MouseButton.Left, true);
			for (int i = 0; i < 60; i++) w.step(app);
			w.input.mouseButton(MouseButton.Left, false);
			w.step(app);
			Assert.True((skel.joints[2].sys.Pos - target).Length < before / 3);
			Assert.NotNull(field<HWTexture>(app, "tex").bitmap);
		}

		/// Ctrl+drag turns the box about its X axis in place; Shift+drag moves it along X only
		[Fact]
		public void gizmosRotateAndMoveTheBox()
		{
			var app = new App17b_Gizmos();
			// a 45 pixel mouse move orbits the camera by 45 degrees
			w.input.mouseMove(320, 240);
			w.input.endFrame();
			w.input.mouseMove(365, 240);
			w.step(app);
			System3D mdl = field<System3D>(app, "mdl");
			View3D v = field<View3D>(app, "view3D");
			Vector4 c = Vector4.Transform(mdl.Pos, v.view * v.projection);
			float x = (c.X / c.W + 1) * 320, y = (1 - c.Y / c.W) * 240;
			Vector4 pos = mdl.Pos;
			Vector3 up = mdl.Up, right = mdl.Right;
			w.input.keyEvent(Key.ControlLeft, true);
			drag(app, x + 40, y - 40, x + 40, y + 40);
			w.input.keyEvent(Key.ControlLeft, false);
			Assert.Equal(pos, mdl.Pos);
			Assert.True(Vector3.Dot(up, mdl.Up) < 0.9f);
			Assert.Equal(1, Vector3.Dot(right, mdl.Right), 3);
			w.input.keyEvent(Key.ShiftLeft, true);
			drag(app, x, y, x + 60, y);
			w.input.keyEvent(Key.ShiftLeft, false);
			Assert.NotEqual(pos.X, mdl.Pos.X, 2);
			Assert.Equal(pos.Y, mdl.Pos.Y, 3);
			Assert.Equal(pos.Z, mdl.Pos.Z, 3);
		}

		/// Alt+click adds a joint under the cursor; dragging a joint moves it with the mouse
		[Fact]
		public void editor2DAddsAndDragsJoints()
		{
			var app = new App18_Editor_Dev_2D();
			w.step(app);
			BoneSet skel = field<BoneSet>(app, "skel");
			w.input.keyEvent(Key.AltLeft, true);
			click(app, 100, 100);
			w.input.keyEvent(Key.AltLeft, false);
			Assert.Equal(3, skel.joints.Count);
			View3D view = field<View3D>(app, "view");
			Vector4 at = view.spaceCoords(new Vector4(100, 100, 1, 1));
			Assert.Equal(at.X, skel.joints[2].sys.Pos.X, 2);
			Assert.Equal(at.Y, skel.joints[2].sys.Pos.Y, 2);
			drag(app, 100, 100, 150, 140);
			at = view.spaceCoords(new Vector4(150, 140, 1, 1));
			Assert.Equal(at.X, skel.joints[2].sys.Pos.X, 2);
			Assert.Equal(at.Y, skel.joints[2].sys.Pos.Y, 2);
		}

		/// a building unlocks once its cost was earned; bought, it produces its pumpkins per second
		[Fact]
		public void idleGameBuildingsProducePumpkins()
		{
			var app = new App23_IdleGame();
			w.step(app);
			var templates = field<List<Ressource>>(app, "templates");
			for (int i = 0; i < 14; i++) click(app, spot(app, "dig"));
			// costs are stored negative: the dung hills stay unknown until their 15 were earned
			Assert.True(templates[0].locked);
			click(app, spot(app, "dig"));
			click(app, spot(app, "building0"));
			Assert.Equal(1, templates[0].count);
			RessourceVec pumpkins = field<RessourceVec>(app, "ressources");
			Assert.InRange(pumpkins.read("pumpkins"), 0, 0.5f);
			float before = pumpkins.read("pumpkins");
			for (int i = 0; i < 4; i++) w.step(app, 0.5);
			// dung hills yield 4 a second
			Assert.Equal(before + 8, pumpkins.read("pumpkins"), 3);
		}

		/// the music is an existing file; each click plays the button sound through winmm
		[Fact]
		public void wavLoopsMusicAndPlaysTheButtonOnClick()
		{
			string log = Path.GetTempFileName();
			Environment.SetEnvironmentVariable("OTK3_WINMM_LOG", log);
			var app = new App43_WAV();
			try { click(app, 100, 100); }
			finally { Environment.SetEnvironmentVariable("OTK3_WINMM_LOG", null); }
			var player = field<sound.MciPlayer>(app, "player");
			player.stopMusic();
			Assert.True(File.Exists(player.music.SoundLocation));
			Assert.Single(File.ReadAllLines(log), l => l.Contains("play \"" + paths.ress + "button.xps\""));
			Assert.True(File.Exists(paths.ress + "button.xps"));
		}

		/// the arrow keys push the circle; it bounces off the walls and stays in the box
		[Fact]
		public void sphereSweepBouncesInsideTheBox()
		{
			var app = new App44_SphereSweep();
			hold(app, Key.Right, 10);
			var thingies = field<logics.ComponentList<PhysComponent>>(app, "thingies");
			PhysComponent ball;
			Assert.True(thingies.tryGetFor(field<logics.ComponentList<Steer>>(app, "players").entities[0], out ball));
			Assert.True(ball.velocity.X > 0 && ball.sys.Pos.X > 0);
			for (int i = 0; i < 300 && ball.velocity.X > 0; i++) w.step(app);
			Assert.True(ball.velocity.X < 0);
			Assert.InRange(ball.sys.Pos.X, -300, 300);
		}

		/// a click starts the collapse; cells settle to single options frame by frame
		[Fact]
		public void waveCollapseSettlesCellsAfterAClick()
		{
			TextWriter o = Console.Out;
			Console.SetOut(TextWriter.Null);
			App45_WaveCollapse app;
			try
			{
				app = new App45_WaveCollapse();
				click(app, 100, 100);
				for (int i = 0; i < 20; i++) w.step(app);
			}
			finally { Console.SetOut(o); }
			List<string> cells = field<TileList>(app, "output").tiles;
			// the 76 border cells and more
			Assert.True(cells.Count(t => t.Length == 1) > 80);
			Assert.NotNull(field<HWTexture>(app, "tex").bitmap);
		}

		/// the packed image read back from the pack fills the window
		[Fact]
		public void streamShowsTheImageReadBackFromThePack()
		{
			var app = new App46_Stream();
			w.renderer.startFrame(new Rect(0, 0, w.ClientSize.Width, w.ClientSize.Height));
			app.render(w.renderer);
			// p1/p1005.png is a blank of rgb(64, 128, 192)
			Assert.Equal(new[] { 64, 128, 192 }, pixel(w.ClientSize.Width / 2, w.ClientSize.Height - 1 - w.ClientSize.Height / 2));
		}
	}
}
