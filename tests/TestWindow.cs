using System;
using System.IO;
using System.Linq;
using System.Reflection;
using OpenTK.Input;
using OpenTK.Graphics.OpenGL;
using Xunit;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;

namespace OTK3.Tests
{
	/// <summary>
	/// One window for every test that needs GL: the engine caches GL objects (default shader, white
	/// texture) that must outlive each test, so the context is never disposed during the run.
	/// </summary>
	static class TestWindow
	{
		static HWWindow window;

		public static HWWindow get()
		{
			if (window == null)
			{
				window = new HWWindow(640, 480, "tests");
				window.Visible = true;
			}
			window.MakeCurrent();
			return window;
		}

		/// Runs the app for some frames as the window's run loop does.
		public static void frames(App app, int n = 3)
		{
			HWWindow w = get();
			for (int i = 0; i < n; i++) w.step(app);
		}

		/// a field of o by name, public or not
		public static T field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// the rect of the hotspot name in the app's layout
		public static Rect spot(App app, string name)
		{
			Hotspot s;
			Assert.True(field<Layout>(app, "layout").tryGetSpot(name, out s), name);
			return s.rect;
		}

		/// pixel of the last drawn frame at x, y from the top left, as r, g, b in 0..255
		public static int[] pixel(float x, float y)
		{
			byte[] p = new byte[4];
			GL.ReadPixels((int)x, get().ClientSize.Height - 1 - (int)y, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, p);
			return new int[] { p[0], p[1], p[2] };
		}

		/// number of indices in the layer's index buffers
		public static int indices(HWLayer l) { return l.ibs.Values.Sum(b => b.Count); }

		/// the last drawn frame as r, g, b of each pixel from the top left
		public static int[,,] frame()
		{
			HWWindow w = get();
			int wd = w.ClientSize.Width, h = w.ClientSize.Height;
			byte[] p = new byte[wd * h * 4];
			GL.ReadPixels(0, 0, wd, h, PixelFormat.Rgba, PixelType.UnsignedByte, p);
			var f = new int[wd, h, 3];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < wd; x++)
					for (int c = 0; c < 3; c++) f[x, h - 1 - y, c] = p[(y * wd + x) * 4 + c];
			return f;
		}

		/// number of pixels of the last frame that match
		public static int count(Func<int, int, int, bool> match)
		{
			var f = frame();
			int n = 0;
			for (int x = 0; x < f.GetLength(0); x++)
				for (int y = 0; y < f.GetLength(1); y++)
					if (match(f[x, y, 0], f[x, y, 1], f[x, y, 2])) n++;
			return n;
		}

		/// holds the key for n frames, then releases it and steps one more frame
		public static void hold(App app, Key k, int n)
		{
			HWWindow w = get();
			w.input.keyEvent(k, true);
			for (int i = 0; i < n; i++) w.step(app);
			w.input.keyEvent(k, false);
			w.step(app);
		}

		/// drags with the left button from (x, y) to (x1, y1) in n frames
		public static void drag(App app, float x, float y, float x1, float y1, int n = 5)
		{
			HWWindow w = get();
			w.input.mouseMove(x, y);
			w.step(app);
			w.input.mouseButton(MouseButton.Left, true);
			for (int i = 1; i <= n; i++) { w.step(app); w.input.mouseMove(x + (x1 - x) * i / n, y + (y1 - y) * i / n); }
			w.step(app);
			w.input.mouseButton(MouseButton.Left, false);
			w.step(app);
		}

		/// presses and releases the left button at x, y, a frame each
		public static void click(App app, float x, float y)
		{
			HWWindow w = get();
			w.input.mouseMove(x, y);
			w.step(app);
			w.input.mouseButton(MouseButton.Left, true);
			w.step(app);
			w.input.mouseButton(MouseButton.Left, false);
			w.step(app);
		}

		/// clicks the centre of r
		public static void click(App app, Rect r) { click(app, r.X + r.Width / 2, r.Y + r.Height / 2); }

		/// the winmm stand-in's log of the frames the app runs
		public static string[] midi(Func<App> make, int frames)
		{
			string log = Path.GetTempFileName();
			Environment.SetEnvironmentVariable("OTK3_WINMM_LOG", log);
			try { TestWindow.frames(make(), frames); }
			finally { Environment.SetEnvironmentVariable("OTK3_WINMM_LOG", null); }
			return File.ReadAllLines(log);
		}
	}
}
