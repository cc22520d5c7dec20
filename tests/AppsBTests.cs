using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics.OpenGL;
using Xunit;
using OTK3._apps;
using OTK3._apps.elite;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.sdf;
using static OTK3.Tests.TestWindow;

namespace OTK3.Tests
{
	/// apps of group B, run through their own code: scripted input, then what they computed or drew
	public class AppsBTests
	{
		static HWWindow w { get { return TestWindow.get(); } }

		/// renders one frame of the app without swapping, so its pixels can be read
		static void draw(App app)
		{
			w.renderer.startFrame(new Rect(0, 0, w.ClientSize.Width, w.ClientSize.Height));
			app.render(w.renderer);
		}

		/// r, g, b of the window pixels in the block at x, y (top left origin)
		static List<int[]> pixels(int x, int y, int width = 1, int height = 1)
		{
			byte[] p = new byte[4 * width * height];
			GL.ReadPixels(x, w.ClientSize.Height - y - height, width, height, PixelFormat.Rgba, PixelType.UnsignedByte, p);
			List<int[]> l = new List<int[]>();
			for (int i = 0; i < p.Length; i += 4) l.Add(new int[] { p[i], p[i + 1], p[i + 2] });
			return l;
		}

		static Rect spot(Layout layout, string name)
		{
			Hotspot s;
			Assert.True(layout.tryGetSpot(name, out s), name);
			return s.rect;
		}

		static string[] console(Action a)
		{
			TextWriter o = Console.Out;
			StringWriter s = new StringWriter();
			Console.SetOut(s);
			try { a(); } finally { Console.SetOut(o); }
			return s.ToString().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
		}

		static string[] programs(string[] log)
		{
			return log.Where(l => l.Contains(" program ch=")).Select(l => l.Substring(l.IndexOf("ch="))).ToArray();
		}

		/// the sprite's quad facing the camera shows the texture; the labels sit where the 3D view shows their points
		[Fact]
		public void app00CrossSpriteFacesTheCameraWithItsLabels()
		{
			App00_test app = new App00_test();
			TestWindow.frames(app, 2);
			draw(app);
			// the view covers (100,100,800,600): the unit sprite, 200 px wide, centred at (500, 400)
			Assert.True(pixels(450, 350)[0][0] > 60, "the facing plane is lit");
			// "origin" is written in white right of and below the origin's projection, over the dark tile
			Assert.Contains(pixels(505, 402, 50, 20), c => c[0] > 220);
		}

		[Fact]
		public void app02MidiLoopPlaysItsFiveChannels()
		{
			string[] log = midi(() => new App02_midi(), 45);
			Assert.Equal(new[] { "ch=0 program=42", "ch=1 program=0", "ch=2 program=50", "ch=3 program=40", "ch=4 program=113" }, programs(log));
			Assert.Contains(log, l => l.Contains("note-on ch=0 note=42"));
		}

		[Fact]
		public void app02cMidiSongPlaysItsFiveChannels()
		{
			string[] log = midi(() => new App02c_midi(), 30);
			Assert.Equal(new[] { "ch=0 program=24", "ch=1 program=24", "ch=2 program=2", "ch=3 program=64", "ch=4 program=24" }, programs(log));
			Assert.Contains(log, l => l.Contains("note-on ch=0 note=50"));
		}

		/// the slices show in the sixdof frame, a drag there turns the camera, the file tab hides them
		[Fact]
		public void app04SlicesShowInTheSixdofFrameAndADragTurnsThem()
		{
			App04_slices app = new App04_slices();
			TestWindow.frames(app, 2);
			Layout layout = field<Layout>(app, "layout");
			Rect r = spot(layout, "sixdof");
			int x = (int)(r.X + r.Width / 2), y = (int)(r.Y + r.Height / 2);
			draw(app);
			Assert.True(pixels(x, y)[0][0] > 150, "the sphere inside the slices");
			Matrix4 cam = field<System3D>(app, "cam").mat;
			w.input.mouseMove(x, y);
			w.step(app);
			w.input.mouseButton(MouseButton.Left, true);
			w.input.mouseMove(x + 30, y);
			w.step(app);
			w.input.mouseButton(MouseButton.Left, false);
			w.step(app);
			Assert.NotEqual(cam, field<System3D>(app, "cam").mat);
			click(app, spot(layout, "file"));
			draw(app);
			Assert.True(pixels(x, y)[0][0] < 100, "no slices on the file tab");
		}

		/// the wharf is lit by the system's sun; a star clicked on the map becomes the target and travel flies there
		/// (the system becomes the local one); dive moves it on
		[Fact]
		public void app05WharfIsLitAndTheMapTravelsToAClickedStar()
		{
			App05_elite app = new App05_elite();
			TestWindow.frames(app, 2);
			Layout layout = field<Layout>(app, "layout");
			click(app, spot(layout, "wharf"));
			guiShipWharf wharf = field<guiShipWharf>(app, "monWharf");
			Assert.Same(wharf, field<GuiSubSystem>(app, "activeApp"));
			Assert.True(wharf.lightDome.mainLightCol.Xyz.Length > 0, "the sun lights the hull");

			click(app, spot(layout, "map"));
			guiMap map = field<guiMap>(app, "monMap");
			datCommander cmd = field<datCommander>(app, "commander");
			View3D view = field<View3D>(map, "view");
			Rect c = view.viewport;
			// the first star the map's view shows inside its canvas, at its window pixel
			Vector2 px = Vector2.Zero;
			datSystem star = field<PickSet<datSystem>>(map, "pickObjects").items.First(s =>
			{
				Vector4 p = Vector4.Transform(new Vector4(s.sys.Pos.Xyz - cmd.spacePos.Xyz, 1), view.view * view.projection);
				px = new Vector2(c.X + (p.X / p.W * 0.5f + 0.5f) * c.Width, c.Y + (0.5f - p.Y / p.W * 0.5f) * c.Height);
				return p.W > 0 && c.containsPoint(px.X + 2, px.Y + 2) && c.containsPoint(px.X - 2, px.Y - 2);
			});
			// a click a few pixels off the centre still hits the drawn dot
			click(app, px.X + 2, px.Y + 2);
			Assert.Same(star, cmd.selTarget);
			click(app, spot(map.layout, "travel"));
			Assert.True(cmd.travelSequence > 0);
			for (int i = 0; i < 100 && cmd.travelSequence > 0; i++) w.step(app, 1);
			Assert.Equal(cmd.selTarget.sys.Pos.Xyz, cmd.spacePos.Xyz);
			Assert.Same(cmd.selTarget, cmd.system);
			// with the ship standing still, dragging the star size slider redraws the stars at the new size
			float size = map.gfxSky.objects[0].size;
			Rect s = spot(map.layout, "starsize");
			drag(app, s.X + s.Width / 2, s.Y + s.Height / 2, s.X + s.Width - 2, s.Y + s.Height / 2);
			Assert.True(map.gfxSky.objects[0].size > size);
			// dive leaves the ship 10 further on
			Vector4 at = cmd.spacePos;
			click(app, spot(map.layout, "dive"));
			w.step(app);
			Assert.Equal(at.Z - 10, cmd.spacePos.Z, 2);
		}

		[Fact]
		public void app07bReadsItsBrushFile()
		{
			Assert.Equal(new[] { "6", "8BIM", "samp" }, console(() => new App07b_ABRBrushes()));
		}

		/// the cubic traces the quadratic (printed distances), and the samples are drawn about the window centre
		[Fact]
		public void app09ElevatedCubicMatchesTheQuadratic()
		{
			App09_bezier2 app = null;
			string[] d = console(() => app = new App09_bezier2()).Where(l => l.Contains(' ')).ToArray();
			Assert.Equal(20, d.Length);
			Assert.All(d, l => Assert.True(float.Parse(l.Split(' ')[1]) < 1e-3f));
			TestWindow.frames(app, 1);
			draw(app);
			// the sample at t = 0.5 lies at (-237.5, 77.5), y down
			Assert.Contains(pixels(w.ClientSize.Width / 2 - 240, w.ClientSize.Height / 2 + 75, 5, 5), c => c[0] > 150);
		}

		/// 50 stamps fold into the offscreen texture that the quad shows; a click rolls new stamps
		[Fact]
		public void app10StampsFoldIntoTheTextureAndAClickRerolls()
		{
			App10_Procedural app = new App10_Procedural();
			TestWindow.frames(app, 1);
			draw(app);
			List<int[]> p = pixels(w.ClientSize.Width / 2 - 60, w.ClientSize.Height / 2 - 60, 120, 120);
			Assert.Contains(p, c => c[0] < 40);
			Assert.Contains(p, c => c[0] > 150 && c[0] < 250);
			Matrix4 first = field<List<System3D>>(app, "stamps")[0].mat;
			click(app, new Rect(10, 10, 0, 0));
			Assert.NotEqual(first, field<List<System3D>>(app, "stamps")[0].mat);
		}

		/// the eye button of the top row hides that layer and the composite changes
		[Fact]
		public void app11EyeButtonHidesALayerFromTheComposite()
		{
			App11_UiList app = new App11_UiList();
			TestWindow.frames(app, 2);
			Layout layout = field<Layout>(app, "layout");
			Rect main = spot(layout, "main");
			int x = (int)(main.X + main.Width / 2), y = (int)(main.Y + main.Height / 2);
			draw(app);
			int[] before = pixels(x, y)[0];
			// row 0 lists the last layer, "hello", blended with screen
			click(app, layout.spots.First(s => s.name == "eye").rect);
			Assert.False(field<List<DummyLayer>>(app, "layers")[9].visible);
			draw(app);
			Assert.NotEqual(before, pixels(x, y)[0]);
		}

		/// with debug off the AI walks past an obstacle to the player placed by the mouse
		[Fact]
		public void app12AiWalksPastAnObstacleToThePlayer()
		{
			App12_AI app = new App12_AI();
			TestWindow.frames(app, 1);
			sdfUnion level = field<sdfUnion>(app, "level");
			level.members.Clear();
			level.members.Add(new sdfRect(100, 60, 40, 40));
			Layout layout = field<Layout>(app, "layout");
			Rect main = spot(layout, "main");
			click(app, new Rect(main.X + main.Width / 2 + 200, main.Y + main.Height / 2, 0, 0));
			System3D player = field<System3D>(app, "player"), ai = field<System3D>(app, "ai");
			Assert.Equal(200, player.Pos.X, 0);
			click(app, spot(layout, "debug"));
			TestWindow.frames(app, 400);
			Assert.True((ai.Pos.Xyz - player.Pos.Xyz).Length < 30, "the AI reached the player");
		}

		/// the layer tree is printed post-order; the test slider follows a drag
		[Fact]
		public void app13PrintsItsLayerTreeAndItsSliderFollowsADrag()
		{
			App13_UiCheck app = null;
			string[] l = console(() => app = new App13_UiCheck());
			Assert.Equal(14, l.Length);
			Assert.Equal("scene.ground.sky.self - multiply", l[0]);
			Assert.Equal("scene - normal", l[13]);
			TestWindow.frames(app, 1);
			Rect r = spot(field<Layout>(app, "layout"), "test");
			w.input.mouseMove(r.X + r.Width / 2, r.Y + r.Height / 2);
			w.step(app);
			w.input.mouseButton(MouseButton.Left, true);
			w.step(app);
			w.input.mouseMove(r.X + r.Width + 50, r.Y + r.Height / 2);
			w.step(app);
			w.input.mouseButton(MouseButton.Left, false);
			w.step(app);
			Assert.Equal(1, field<float>(app, "test"), 2);
		}

		/// every OBJ quad becomes a card lit by its own vn normal (the file has fewer normals than vertices)
		[Fact]
		public void app14DrawsObjQuadsAsCardsLitByTheirNormals()
		{
			App14_trees app = new App14_trees();
			Assert.Equal(18, field<HWLayer>(app, "gfx").ibs[0].Count);
			TestWindow.frames(app, 2);
			draw(app);
			Rect r = spot(field<Layout>(app, "layout"), "main");
			List<int[]> p = pixels((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);
			// foliage05 is (68,153,51): green 153 * 0.8 * (normal.y + 1) / 2
			Assert.Contains(p, c => Math.Abs(c[1] - 122) <= 2);
			Assert.Contains(p, c => Math.Abs(c[1] - 104) <= 2);
		}

		[Fact]
		public void app22FillsItsQuadWithOrganicNoise()
		{
			App22_Perlin app = new App22_Perlin();
			TestWindow.frames(app, 1);
			draw(app);
			List<int[]> p = pixels(w.ClientSize.Width / 2 - 50, w.ClientSize.Height / 2 - 50, 100, 100);
			// colmap: green and blue above red
			Assert.All(p, c => Assert.True(c[1] > c[0] && c[2] > c[0]));
			Assert.True(p.Select(c => c[1]).Distinct().Count() > 10, "the noise varies");
		}
	}
}
