using System.IO;
using System.Linq;
using OpenTK;
using Xunit;
using OTK3.basic;
using OTK3._apps.paint;

namespace OTK3.Tests
{
	/// DSketch: the project file round trip and BuildDocument's point and triangle rules
	public class DSketchTests
	{
		/// <summary>
		/// Every field changed before saving is reset to another value before loading, so each
		/// assertion below can only pass if loadFile restored it.
		/// </summary>
		[Fact]
		public void saveThenLoadGivesTheSameDocumentBack()
		{
			var renderer = TestWindow.get().renderer;
			var doc = new SketchDocument();
			var projects = new E00_ProjectExplorer(doc);
			string file = Path.Combine(Path.GetTempPath(), "dsketch_test.json");
			// The file is removed first so loadFile starts from a missing file; the assertion
			// shows it still takes the path as the project's file name.
			File.Delete(file);
			projects.loadFile(file);
			Assert.Equal(file, projects.project.fileName);

			doc.canvasDist = 77;
			doc.lights[1].color = new Vector4(0.1f, 0.2f, 0.3f, 1);
			doc.lights[2].visible = false;
			doc.layers[3].mode = "screen";
			doc.layers[3].col = new Vector4(0.5f, 0.25f, 0, 1);
			doc.layers[3].opacity = 0.4f;
			doc.layers[2].visible = false;
			doc.layers[2].alphaMap.tex.setPixel(10, 20, new Vector4(1, 0.5f, 0, 1));
			projects.saveFile(renderer);
			// The bytes are taken after saving, so they are the state on disk that the reload must
			// reproduce.
			byte[] map = doc.layers[2].alphaMap.tex.getByteArray();
			// Texel (10, 20) of a 2048-wide texture with 4 bytes per texel starts at (20 * 2048 +
			// 10) * 4 = 163880; byte 2 of it reads 255, from a channel set to 1.
			Assert.Equal(255, map[(20 * 2048 + 10) * 4 + 2]);

			doc.canvasDist = 30;
			doc.lights[1].color = Vector4.One;
			doc.lights[2].visible = true;
			doc.layers[3].mode = "normal";
			doc.layers[3].col = Vector4.Zero;
			doc.layers[3].opacity = 1;
			doc.layers[2].visible = true;
			doc.layers[2].alphaMap.tex.setPixel(10, 20, Vector4.Zero);
			projects.loadFile(file);
			File.Delete(file);

			Assert.Equal(77, doc.canvasDist);
			Assert.Equal(new Vector4(0.1f, 0.2f, 0.3f, 1), doc.lights[1].color);
			Assert.False(doc.lights[2].visible);
			Assert.Equal("screen", doc.layers[3].mode);
			Assert.Equal(new Vector4(0.5f, 0.25f, 0, 1), doc.layers[3].col);
			Assert.Equal(0.4f, doc.layers[3].opacity);
			Assert.False(doc.layers[2].visible);
			// Layer 1 was never touched; loading must not hide layers that were visible.
			Assert.True(doc.layers[1].visible);
			Assert.True(map.SequenceEqual(doc.layers[2].alphaMap.tex.getByteArray()));
		}

		[Fact]
		public void pointsArePickedByRayAndEditsMarkDirty()
		{
			var b = new BuildDocument();
			b.addPoint(new Vector4(0, 0, 10, 1));
			b.addPoint(new Vector4(1, 0, 10, 1));
			Assert.True(b.dirty);
			// Updating the graphics clears dirty; the ground plane lies at y = -5, below the
			// points.
			b.updatePointGfx(new Plane3D(new Vector4(0, -5, 0, 1), Vector3.UnitY));
			Assert.False(b.dirty);
			Assert.Equal(2, b.gfxPoints.ibs[0].Count);

			var eye = new Vector4(0, 0, 0, 1);
			// Both points are 10 ahead. A ray leaning 0.01 passes 0.1 from point 0, and one
			// leaning 0.09 passes 0.1 from point 1.
			Assert.Equal(0, b.findPoint(new Ray3D(eye, new Vector3(0.01f, 0, 1).Normalized())));
			Assert.Equal(1, b.findPoint(new Ray3D(eye, new Vector3(0.09f, 0, 1).Normalized())));
			// 2.9 degrees or more off both points
			Assert.Equal(-1, b.findPoint(new Ray3D(eye, new Vector3(-0.05f, 0, 1).Normalized())));
			// Points behind the eye are never picked.
			Assert.Equal(-1, b.findPoint(new Ray3D(eye, -Vector3.UnitZ)));

			b.editPoint(1, new Vector4(0, 3, 10, 1));
			Assert.True(b.dirty);
			Assert.Equal(new Vector4(0, 3, 10, 1), b.pointList[1]);
			b.clear();
			Assert.Empty(b.pointList);
			Assert.Equal(-1, b.findPoint(new Ray3D(eye, Vector3.UnitZ)));
		}

		[Fact]
		public void trianglesNeedThreeDistinctPointsAndAreAddedOnce()
		{
			var b = new BuildDocument();
			// The points are (0,0), (1,0), (0,1) and (1,1), all at z = 10.
			for (int i = 0; i < 4; i++) b.addPoint(new Vector4(i % 2, i / 2, 10, 1));
			var ground = new Plane3D(new Vector4(0, -5, 0, 1), Vector3.UnitY);
			// A triangle with a repeated index is refused, and 2 0 1 repeats 0 1 2 in another
			// order, so only one triangle is kept.
			b.addTriangle(0, 1, 1);
			b.addTriangle(0, 1, 2);
			b.addTriangle(2, 0, 1);
			b.updatePointGfx(ground);
			// One triangle gives 3 indices; lines take 2 indices each, so (4 + 3) * 2 = 14.
			Assert.Equal(3, b.gfxTriangles.ibs[0].Count);
			// 4 drop lines and 3 edges
			Assert.Equal(14, b.gfxLines.ibs[0].Count);

			// the quad between edges 0-1 and 2-3 adds only 1 2 3, as 0 1 2 exists
			b.addQuad(0, 1, 2, 3);
			b.updatePointGfx(ground);
			Assert.Equal(6, b.gfxTriangles.ibs[0].Count);
			b.clear();
			// Graphics are rebuilt only on update, so clear alone leaves the old triangles drawn.
			b.updatePointGfx(ground);
			Assert.Equal(0, b.gfxTriangles.ibs[0].Count);
		}
	}
}
