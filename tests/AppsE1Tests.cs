using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics.OpenGL;
using Xunit;
using OTK3._apps.action_2023;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;

namespace OTK3.Tests
{
	/// apps of group E1 (action_2023), run through their own code: scripted input, then what they computed or drew
	public class AppsE1Tests
	{
		static HWWindow w { get { return TestWindow.get(); } }

		static T field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static Rect spot(App app, string name)
		{
			Hotspot s;
			Assert.True(field<Layout>(app, "layout").tryGetSpot(name, out s), name);
			return s.rect;
		}

		static int indices(HWLayer l) { return l.ibs.Values.Sum(b => b.Count); }

		static void hold(App app, Key k, int n)
		{
			w.input.keyEvent(k, true);
			for (int i = 0; i < n; i++) w.step(app);
			w.input.keyEvent(k, false);
			w.step(app);
		}

		static void click(App app, float x, float y)
		{
			w.input.mouseMove(x, y);
			w.step(app);
			w.input.mouseButton(MouseButton.Left, true);
			w.step(app);
			w.input.mouseButton(MouseButton.Left, false);
			w.step(app);
		}

		/// holds Ctrl and clicks a triangle (x, y), (x + 50, y), (x, y + 50) in screen pixels
		static void ctrlTriangle(App app, float x, float y)
		{
			w.input.keyEvent(Key.ControlLeft, true);
			click(app, x, y); click(app, x + 50, y); click(app, x, y + 50);
			w.input.keyEvent(Key.ControlLeft, false);
			w.step(app);
		}

		/// Ctrl+clicks draw a block, shown in 3D; after a vertex click then an empty click Ctrl draws
		/// a second one; deleting its vertices one by one removes it without a throw
		[Fact]
		public void polyBlocksDrawsSelectsAndDeletesBlocks()
		{
			var app = new AppPolyBlocks();
			TestWindow.frames(app, 2);
			Rect c = spot(app, "canvas");
			float x = c.X + 20, y = c.Y + 20;
			var polys = field<PolyBlockScene>(app, "scene").polygons;
			ctrlTriangle(app, x, y);
			Assert.Equal(3, polys.Single().verts.Count);
			Assert.True(indices(field<HWLayer>(app, "gfx3D")) > 0);
			click(app, x + 50, y);
			click(app, x + 150, y + 150);
			ctrlTriangle(app, x + 100, y);
			Assert.Equal(2, polys.Count);
			foreach (var d in new[] { 50, 0 })
			{
				click(app, x + 100 + d, y + 50 - d);
				hold(app, Key.Delete, 1);
			}
			Assert.Single(polys);
		}
	}
}
