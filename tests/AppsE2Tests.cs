using System;
using System.Reflection;
using OpenTK;
using OpenTK.Input;
using Xunit;
using OTK3._apps.action_2023;
using OTK3._apps.animate;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using static OTK3.Tests.TestWindow;

namespace OTK3.Tests
{
	/// mondrian maze, maze stub, capsule distance, billboard bones and the Grabräuber app, run through their own code
	public class AppsE2Tests
	{
		static HWWindow w { get { return TestWindow.get(); } }

		static void key(App app, Key k)
		{
			w.input.keyEvent(k, true);
			w.step(app);
			w.input.keyEvent(k, false);
			w.step(app);
		}

		/// gives the window input focus or takes it away, as a window manager would (Xvfb has none); no
		/// ProcessEvents, which must run on the thread that made the window
		static void focus(bool on)
		{
			object impl = typeof(NativeWindow).GetField("implementation", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w);
			impl.GetType().GetField("has_focus", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(impl, on);
		}

		/// the mondrian maze is drawn as lit boxes over the grey; G ghosts it (additive, no depth), which changes the picture
		[Fact]
		public void maze5DrawsTheMazeAndGhostsItOnG()
		{
			var app = new App111_Maze5();
			TestWindow.frames(app, 2);
			Assert.True(count((r, g, b) => r != 51 || g != 51 || b != 51) > 10000);
			var solid = frame();
			key(app, Key.G);
			Assert.True(field<bool>(app, "ghosted"));
			var ghost = frame();
			int diff = 0;
			for (int x = 0; x < 640; x++) for (int y = 0; y < 480; y++) if (Math.Abs(ghost[x, y, 0] - solid[x, y, 0]) > 20) diff++;
			Assert.True(diff > 1000, "" + diff);
		}

		/// the stub draws its wall bar and the upright rectangle as lines right of and below the centre
		[Fact]
		public void maze6DrawsItsTwoRectangles()
		{
			TestWindow.frames(new App112_Maze6(), 2);
			Assert.True(count((r, g, b) => r > 100) > 300);
			var f = frame();
			for (int x = 0; x < 640; x++)
				for (int y = 0; y < 480; y++)
					if (f[x, y, 0] > 100) Assert.True(x >= 318 && x <= 471 && y >= 229 && y <= 341, x + " " + y);
		}

		/// the capsule on the mouse shows red while it overlaps the one at the centre, green when moved away
		[Fact]
		public void capsuleTurnsRedOnOverlap()
		{
			var app = new AppCapsule();
			w.input.mouseMove(320, 240);
			TestWindow.frames(app, 2);
			Assert.True(count((r, g, b) => r > 200 && g < 50) > 300);
			Assert.Equal(0, count((r, g, b) => g > 200 && r < 50));
			w.input.mouseMove(639, 479);
			TestWindow.frames(app, 2);
			Assert.Equal(0, count((r, g, b) => r > 200 && g < 50));
			Assert.True(count((r, g, b) => g > 200 && r < 50) > 300);
		}

		/// the bone quads show the bone texture (ressources/bones/part01.png) at the centre; moving the mouse turns them
		[Fact]
		public void billboardBoneShowsItsTextureAndTurnsWithTheMouse()
		{
			var app = new AppBillboardBone();
			w.input.mouseMove(320, 240);
			TestWindow.frames(app, 2);
			int[,,] f = frame();
			Assert.True(f[320, 240, 0] - f[320, 240, 2] > 20, f[320, 240, 0] + " " + f[320, 240, 2]);
			Matrix4 m = field<System3D>(app, "objSys").mat;
			w.input.mouseMove(400, 260);
			TestWindow.frames(app, 2);
			Assert.NotEqual(m, field<System3D>(app, "objSys").mat);
		}

		/// Level 1 from the menu starts the game; W walks the player forward, M goes back to the menu
		[Fact]
		public void basicShooterLevel1WalkAndMenu()
		{
			var app = new AppBasicShooter();
			focus(true);
			try
			{
				w.step(app);
				Hotspot s;
				Assert.True(field<Layout>(app, "layout").tryGetSpot("Level 1", out s));
				click(app, s.rect.X + 20, s.rect.Y + 10);
				Assert.Equal("game", field<string>(app, "state"));
				MyShooter game = field<MyShooter>(app, "logics");
				Vector2 p = game.playerSys.Pos.Xz;
				w.input.keyEvent(Key.W, true);
				TestWindow.frames(app, 40);
				w.input.keyEvent(Key.W, false);
				Assert.True((game.playerSys.Pos.Xz - p).Length > 1.5f);
				Assert.StartsWith("life 100%   caskets 0/", game.data);
				key(app, Key.M);
				Assert.Equal("menu", field<string>(app, "state"));
			}
			finally { focus(false); w.audio.stopMusic(); }
		}

		/// the testbed's side panel shows its seed field and info beside the minimap, not under it
		[Fact]
		public void basicShooterTestbedPanelShowsBesideTheMinimap()
		{
			var app = new AppBasicShooter();
			w.step(app);
			click(app, spot(app, "Testbed"));
			Rect rt = spot(app, "rt"), info = spot(app, "info"), map = field<View3D>(app, "viewMap").viewport;
			Assert.True(map.X >= 0 && map.X + map.Width <= rt.X && info.Y < map.Height);
			int[,,] f = frame();
			// the info row's empty right end has the panel's colour, as the panel's foot does
			int d = 0;
			for (int c = 0; c < 3; c++) d += Math.Abs(f[(int)(rt.X + rt.Width) - 20, (int)(rt.Y + rt.Height) - 20, c] - f[(int)(info.X + info.Width) - 4, (int)(info.Y + info.Height / 2), c]);
			Assert.True(d < 10, "info row " + d);
		}
	}
}
