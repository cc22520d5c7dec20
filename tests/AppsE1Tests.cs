using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics.OpenGL;
using Xunit;
using OTK3._apps.action_2023;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using static OTK3.Tests.TestWindow;

namespace OTK3.Tests
{
	/// apps of group E1 (action_2023), run through their own code: scripted input, then what they computed or drew
	public class AppsE1Tests
	{
		static HWWindow w { get { return TestWindow.get(); } }

		/// the rect of the spot of that name and type; it hides TestWindow.spot, so that one is called by its full name here
		static Rect spot(App app, string name, string type)
		{
			return field<Layout>(app, "layout").spots.Single(s => s.name == name && s.type == type).rect;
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
		/// a second one; deleting its vertices one by one removes it without a throw; R and M edit
		/// the selected one; the OBJ export matches the 3D blocks
		[Fact]
		public void polyBlocksDrawsSelectsAndDeletesBlocks()
		{
			var app = new AppPolyBlocks();
			TestWindow.frames(app, 2);
			Rect c = TestWindow.spot(app, "canvas");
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
			// R and M turn and mirror the selected block, and the 3D canvas shows each at once
			bool focus = w.input.focus;
			w.input.focus = true;
			click(app, x, y);
			var gfx3D = field<HWLayer>(app, "gfx3D");
			foreach (var k in new[] { Key.R, Key.M })
			{
				var before = gfx3D.vertices.rawData.Take(gfx3D.vertices.Count).ToArray();
				hold(app, k, 1);
				Assert.NotEqual(before, gfx3D.vertices.rawData.Take(gfx3D.vertices.Count).ToArray());
			}
			w.input.focus = focus;
			// the OBJ holds the block where the 3D canvas has it, every face turned outward
			var obj = field<PolyBlockScene>(app, "scene").exportObj().Split('\n');
			var v = obj.Where(l => l.StartsWith("v ")).Select(l => l.Substring(2).Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
				.Select(n => float.Parse(n, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).Select(n => new Vector3(n[0], n[1], n[2])).ToList();
			Assert.Equal(polys[0].basePoly().Select(p => p.Xyz), v.Take(3));
			Vector3 centre = v.Aggregate((a, b) => a + b) / v.Count;
			foreach (var f in obj.Where(l => l.StartsWith("f ")))
			{
				var fv = f.Substring(2).Trim().Split(' ').Select(i => v[int.Parse(i) - 1]).ToList();
				Vector3 mid = fv.Aggregate((a, b) => a + b) / fv.Count;
				Assert.True(Vector3.Dot(Vector3.Cross(fv[1] - fv[0], fv[2] - fv[0]), mid - centre) > 0, f);
			}
		}

		/// a new mesh gets disks where the add tool clicks on the sketch plane; its quads are drawn; the next
		/// new mesh keeps the sketch placement
		[Fact]
		public void circleEditAddsDisksAndDrawsTheirQuads()
		{
			var app = new AppCircleEdit();
			TestWindow.frames(app, 2);
			click(app, spot(app, "add", "button"));
			Rect c = TestWindow.spot(app, "canvas");
			foreach (var x in new[] { 0.3f, 0.7f })
			{
				click(app, spot(app, "add", "tool"));
				click(app, c.X + c.Width * x, c.Y + c.Height / 2);
			}
			var disks = field<_apps.animate.CircleMesh>(app, "editMesh").disks;
			Assert.Equal(2, disks.Count);
			Assert.InRange(System.Math.Abs(disks[1].pos.X), 2, 8);
			Assert.Equal(0, disks[0].pos.X + disks[1].pos.X, 2);
			Assert.Equal(16 * 6, indices(field<HWLayer>(app, "gfxFaces")));
			// a mesh added next keeps the sketch where the tx slider put it
			Rect tx = spot(app, "tx", "hSlider");
			drag(app, tx.X + tx.Width / 2, tx.Y + tx.Height / 2, tx.X + tx.Width - 2, tx.Y + tx.Height / 2);
			var first = field<_apps.animate.CircleMesh>(app, "editMesh");
			Assert.True(first.sketchSys.Pos.X > 1);
			click(app, spot(app, "add", "button"));
			var added = field<_apps.animate.CircleMesh>(app, "editMesh");
			Assert.NotSame(first, added);
			Assert.Equal(first.sketchSys.Pos, added.sketchSys.Pos);
		}

		/// the 12 000 static boxes of the hash are drawn; the falling boxes come to rest on the
		/// ground; a click picks a box along the ray
		[Fact]
		public void divGridDrawsTheHashAndTheBoxesLandOnTheGround()
		{
			var app = new AppDivGrid();
			int box = indices(field<HWLayer>(app, "gfxMesh"));
			Assert.Equal(12000 * box, indices(field<HWLayer>(app, "gfxFaces")));
			TestWindow.frames(app, 260);
			var dyn = field<NewPhysEnvironment>(app, "world").dynamics.Keys;
			Assert.All(dyn, d => Assert.InRange(d.sys.Pos.Y, 0, 10));
			w.input.mouseMove(w.ClientSize.Width / 2, w.ClientSize.Height / 2);
			w.input.mouseButton(MouseButton.Left, true);
			w.step(app);
			Assert.True(indices(field<HWLayer>(app, "gfxDebug")) > 0);
			w.input.mouseButton(MouseButton.Left, false);
			w.step(app);
		}

		/// walking into an item collects it and removes its outline; inside the non-rigid trigger
		/// the player stays and keeps touching it
		[Fact]
		public void divGrid2CollectsItemsAndReportsTheTrigger()
		{
			var app = new AppDivGrid2();
			w.step(app);
			var player = field<NewPhysEnvironment>(app, "world").dynamics.Keys.Single();
			var items = field<Dictionary<sdf.sdfPrimitive, string>>(app, "collectibles");
			var item = items.Keys.First();
			int lines = indices(field<HWLayer>(app, "gfxLines"));
			player.sys.mat.Row3 = item.sys.Pos;
			TestWindow.frames(app, 2);
			Assert.Equal(9, items.Count);
			Assert.True(indices(field<HWLayer>(app, "gfxLines")) < lines);
			player.sys.mat.Row3 = new Vector4(4, 2, 0, 1);
			TestWindow.frames(app, 3);
			Assert.Equal(new Vector4(4, 2, 0, 1), player.sys.Pos);
			Assert.Contains(field<NewPhysEnvironment>(app, "world").collisions.Values, e => e.keys == "player:trigger" && e.state == CollState.TOUCH);
		}

		/// the turtle string gives three outlines: a square, a cut corner (GD) and a rectangle below
		[Fact]
		public void polyParserDrawsTheThreeOutlines()
		{
			var app = new AppPolyParser();
			w.step(app);
			float cx = w.ClientSize.Width / 2, cy = w.ClientSize.Height / 2, u = 40;
			System.Func<float, float, bool> lit = (x, y) => Enumerable.Range(-1, 3).Any(d => pixel(cx + x * u + d, cy + y * u + d)[0] > 200);
			foreach (var p in new[] { new Vector2(-3, -1), new Vector2(-2, -2), new Vector2(1, -2), new Vector2(3, -1.5f), new Vector2(4, -0.5f), new Vector2(2, 1), new Vector2(2, 3) })
				Assert.True(lit(p.X, p.Y), p.ToString());
			Assert.False(lit(3, -2));
			Assert.False(lit(2, 0.5f));
		}
	}
}
