using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Input;
using Xunit;
using OTK3._apps;
using OTK3._apps.paint;
using OTK3._main;
using OTK3.basic;
using OTK3.shader;
using OTK3.layout;
using OTK3.sdf;
using static OTK3.Tests.TestWindow;

namespace OTK3.Tests
{
	/// DSketch (sketch and build tabs), SDF meshing, marching tetra and Delaunay3, run through their own code
	public class AppsA2Tests
	{
		static HWWindow w { get { return TestWindow.get(); } }

		/// the apps make GL objects in their constructors
		public AppsA2Tests() { TestWindow.get(); }

		/// the sketch tab paints a dark stroke across the canvas
		[Fact]
		public void dsketchPaintsAStrokeOnTheSketchCanvas()
		{
			var app = new App07_DSketch();
			TestWindow.frames(app, 2);
			click(app, spot(app, "sketch"));
			Rect c = spot(field<E01_SketchCanvas>(app, "sketcher"), "canvas");
			float y = c.Y + c.Height / 2;
			int[] before = pixel(c.X + c.Width / 2, y);
			drag(app, c.X + c.Width / 4, y, c.X + c.Width * 3 / 4, y, 20);
			w.step(app);
			int[] after = pixel(c.X + c.Width / 2, y);
			Assert.True(after[2] < before[2] - 50);
		}

		/// the build tab shows the ground grid; its planePoint tool adds a point lifted above the ground where the drag started
		[Fact]
		public void dsketchBuildTabPlacesAPointByDrag()
		{
			var app = new App07_DSketch();
			TestWindow.frames(app, 2);
			click(app, spot(app, "build"));
			var b = field<E02_BuildCanvas>(app, "builder");
			click(app, spot(b, "planePoint"));
			Rect c = spot(b, "canvas");
			int lit = 0;
			for (float y = c.Y + c.Height * 0.6f; y < c.Y + c.Height; y++) if (pixel(c.X + c.Width / 3, y)[1] > 100) lit++;
			Assert.True(lit > 3);
			drag(app, c.X + c.Width / 2, c.Y + c.Height * 0.8f, c.X + c.Width / 2, c.Y + c.Height * 0.6f);
			Assert.Single(b.myMesh.pointList);
			Assert.True(b.myMesh.pointList[0].Y > -5 + 0.5f);
		}

		/// the photo textures colour the wall; Ctrl+drag moves the picked box on the work plane, Ctrl+Delete removes it;
		/// round cone adds a cone
		[Fact]
		public void sdfMeshingTexturesMovesAndDeletes()
		{
			var app = new App21_SDF_Meshing();
			bool focus = w.input.focus;
			w.input.focus = true;
			TestWindow.frames(app, 2);
			Assert.Equal(new[] { 128, 152, 176 }, pixel(30, 40));
			var shapes = field<List<EditorPrimitive>>(app, "shapes");
			EditorPrimitive box = shapes[3];
			w.input.keyEvent(Key.ControlLeft, true);
			w.step(app);
			drag(app, 300, 380, 250, 380, 10);
			Assert.InRange(box.sdf.sys.mat.Row3.X, -1f, -0.2f);
			Assert.Equal(-1.25f, box.sdf.sys.mat.Row3.Y, 3);
			w.input.keyEvent(Key.Delete, true);
			w.step(app);
			w.input.keyEvent(Key.Delete, false);
			w.input.keyEvent(Key.ControlLeft, false);
			w.step(app);
			w.input.focus = focus;
			Assert.Equal(4, shapes.Count);
			Assert.DoesNotContain(box, shapes);
			// the round cone button adds a meshed cone
			click(app, spot(app, "round cone"));
			Assert.IsType<sdfRoundedCone>(shapes.Last().sdf);
			Assert.NotEmpty(shapes.Last().mesh.pointList);
		}

		/// the lit iso-surface fills the centre; a drag turns the model
		[Fact]
		public void marchingTetraShowsTheSurfaceAndTurns()
		{
			// the shared cubelight program as in a new process: App42 sets none of its uniforms, other apps did
			HWShader sh = ExampleShaders.getCubelightShader();
			foreach (string u in new[] { "lt", "rt", "tp", "bt", "fd", "bk", "values", "mainLightDir", "mainLightCol" }) sh.setVector(u, Vector4.Zero);
			var app = new App42_Marching_Tetra();
			TestWindow.frames(app, 2);
			sh.uniforms.Clear();
			int[] c = pixel(w.ClientSize.Width / 2, w.ClientSize.Height / 2);
			// the surface, not the 0.3 grey clear colour
			Assert.True(Math.Abs(c[0] - 76) + Math.Abs(c[2] - 76) > 40);
			drag(app, 200, 200, 300, 220);
			Assert.True(field<System3D>(app, "mod").mat.Row0.X < 0.99f);
		}

		/// white triangles, green Voronoi edges and red points are drawn
		[Fact]
		public void delaunay3DrawsTrianglesAndVoronoiEdges()
		{
			var app = new App62_Delaunay3();
			w.step(app);
			int white = count((r, g, b) => r > 200 && g > 200 && b > 200);
			int green = count((r, g, b) => r < 50 && g > 200 && b < 50);
			int red = count((r, g, b) => r > 200 && g < 50 && b < 50);
			Assert.True(white > 1000 && green > 1000 && red > 10);
		}
	}
}
