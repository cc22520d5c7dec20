using System;
using System.Linq;
using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics.OpenGL;
using Xunit;
using OTK3._apps;
using OTK3._apps.swamp;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using static OTK3.Tests.TestWindow;

namespace OTK3.Tests
{
	/// apps of helper a1 (App01, App03_experimental, App70_swamp), run through their own code
	public class AppsA1Tests
	{
		static HWWindow w { get { return TestWindow.get(); } }

		/// App01: GAME locks the mouse and W walks the camera along the floor of the level, which its lit spawns light
		[Fact]
		public void app01GameButtonWalksTheCameraThroughTheLitLevel()
		{
			var app = new App01();
			TestWindow.frames(app, 60);
			System3D cam = field<System3D>(app, "cam");
			Vector4 p0 = cam.Pos;
			Rect g = spot(app, "game");
			click(app, g.X + g.Width / 2, g.Y + g.Height / 2);
			Assert.True(app.mouseLock);
			hold(app, Key.W, 30);
			Assert.True((cam.Pos - p0).Xz.Length > 0.2f, "walked " + (cam.Pos - p0));
			Assert.InRange(cam.Pos.Y - p0.Y, -0.05f, 0.05f);
			Assert.True(field<Buffer<float>>(app, "lights").Count >= 3);
			app.mouseLock = false;
			w.step(app);
		}

		/// App01: the music loop's channels play at the volumes they were built with
		[Fact]
		public void app01MusicPlaysAtItsChannelVolumes()
		{
			string[] log = midi(() => new App01(), 40);
			Assert.Equal(new[] { "ch=0 ctrl=7 value=70", "ch=1 ctrl=7 value=100", "ch=2 ctrl=7 value=90", "ch=3 ctrl=7 value=70", "ch=4 ctrl=7 value=110" },
				log.Where(l => l.Contains("ctrl=7")).Select(l => l.Substring(l.IndexOf("ch="))));
		}

		/// App03: held for half a second, Left turns the view by tens of degrees
		[Fact]
		public void app03LeftKeyTurnsTheView()
		{
			var app = new App03_experimental();
			System3D cam = field<System3D>(app, "cam");
			Vector3 d0 = cam.Dir;
			hold(app, Key.Left, 30);
			Assert.InRange(Vector3.CalculateAngle(d0, cam.Dir) * 180 / Math.PI, 30, 90);
		}

		/// App03: turned toward its two point lights, the first frame shows their warm light on the wall; turned away, the fog
		[Fact]
		public void app03LightsTheWallNearItsTwoLights()
		{
			int cx = w.ClientSize.Width / 2, cy = w.ClientSize.Height / 2;
			var app = new App03_experimental();
			System3D cam = field<System3D>(app, "cam");
			cam.steer(0, 135, 0);
			// as at the start of a run, no program is bound before the first frame
			GL.UseProgram(0);
			w.step(app);
			int[] lit = pixel(cx, cy);
			Assert.True(lit[0] > lit[2] + 100, "lit " + string.Join(",", lit));
			int prog = field<HWLayer>(app, "gfx").shader.handle;
			int[] n = new int[1];
			GL.GetUniform(prog, GL.GetUniformLocation(prog, "numLights"), n);
			Assert.Equal(2, n[0]);
			cam.steer(0, -45, 0);
			w.step(app);
			int[] fog = pixel(cx, cy);
			Assert.True(fog[2] > fog[0], "unlit " + string.Join(",", fog));
		}

		/// App70: M on the canvas starts the motor, which drives the boat (and the view) forward and burns gas, and the distance shows; textures come from ressources
		[Fact]
		public void app70MotorDrivesTheBoatForward()
		{
			var app = new App70_swamp();
			Assert.True(app.texMoon.tw == 8 && app.texClouds.tw == 8, "textures loaded");
			w.input.mouseMove(320, 240);
			TestWindow.frames(app, 2);
			System3D cam = field<Swamp>(app, "swamp").cam;
			Vector4 p0 = cam.Pos;
			hold(app, Key.M, 1);
			Assert.True(field<bool>(app, "motor"));
			TestWindow.frames(app, 60);
			Vector3 d = (cam.Pos - p0).Xyz;
			Assert.True(Vector3.Dot(d, cam.Dir) > 0.1f, "moved " + d);
			Assert.True(field<float>(app, "kmh") > 1);
			Assert.True(field<float>(app, "gas") < 1);
			// the info label gives the distance from the last saved point
			for (int i = 0; i < 20; i++) w.step(app, 0.5);
			Hotspot info;
			Assert.True(field<Layout>(app, "layout").tryGetSpot("info", out info));
			Assert.True(int.Parse(info.caption.Split('\n').Single(l => l.StartsWith("dist")).Substring(4)) > 0, info.caption);
		}
	}
}
