using System;
using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics.OpenGL;
using Xunit;
using OTK3._main;
using OTK3.basic;
using static OTK3.Tests.TestWindow;

namespace OTK3.Tests
{
	/// window loop, layers, renderer, shaders, textures, framebuffers
	public class EngineTests
	{
		/// <summary>
		/// Appends what every step hands over, so order across several frames can be checked.
		/// </summary>
		class Recorder : App
		{
			public string keys = "", deletes = "";
			public bool clicked;
			public Vector4 mpos;
			public override void mainloop(Rect viewport, InputData input)
			{
				keys += input.keyFire + input.key;
				// One digit per step, 1 while Delete counts as held.
				deletes += input.keys[Key.Delete] ? 1 : 0;
				clicked |= input.mClick;
				mpos = input.mpos;
			}
		}

		/// <summary>
		/// The viewport covers the whole client area, so the layer coordinates below match the
		/// pixels read back.
		/// </summary>
		static HWRenderer pixelFrame()
		{
			HWWindow w = TestWindow.get();
			Rect vp = new Rect(0, 0, w.ClientSize.Width, w.ClientSize.Height);
			w.renderer.startFrame(vp);
			View3D pixels = new View3D(0);
			pixels.resize(vp);
			w.renderer.setViewport(pixels);
			return w.renderer;
		}

		[Fact]
		public void loopHandsInputToTheApp()
		{
			HWWindow w = TestWindow.get();
			Recorder app = new Recorder();
			w.input.keyEvent(Key.A, true);
			w.input.keyChar('a');
			w.input.mouseMove(30, 40);
			w.input.mouseButton(MouseButton.Left, true);
			w.step(app);
			w.input.keyEvent(Key.A, false);
			w.input.keyEvent(Key.BackSpace, true);
			w.input.mouseButton(MouseButton.Left, false);
			w.step(app);
			w.input.keyEvent(Key.BackSpace, false);
			w.step(app);
			Assert.Same(w, app.window);
			Assert.Equal(w.ClientSize.Width, app.viewport.Width);
			// Each step adds keyFire then key: "A" and 'a', then "BackSpace" and char 10, then
			// nothing and char 0 once every key is up.
			Assert.Equal("Aa" + "BackSpace" + (char)10 + "\0", app.keys);
			Assert.True(app.clicked);
			Assert.Equal(new Vector4(30, 40, 0, 0), app.mpos);
			// The button was released before the second step, so neither click nor down lingers.
			Assert.False(w.input.mClick || w.input.mDown);
		}

		[Fact]
		public void charsAndTapsOfOneFrameAllComeOut()
		{
			HWWindow w = TestWindow.get();
			Recorder app = new Recorder();
			foreach (char c in "tube") w.input.keyChar(c);
			w.input.keyEvent(Key.BackSpace, true);
			w.input.keyEvent(Key.BackSpace, false);
			w.input.keyEvent(Key.Delete, true);
			w.input.keyEvent(Key.Delete, false);
			for (int i = 0; i < 6; i++) w.step(app);
			Assert.Equal("Deletetube" + (char)10 + "\0", app.keys);
			// Delete was pressed and released before the first step, yet it counts as held for
			// exactly that step.
			Assert.Equal("100000", app.deletes);
		}

		[Fact]
		public void layerShapesLandOnTheirPixels()
		{
			HWRenderer r = pixelFrame();
			HWLayer faces = new HWLayer(FillMode.Faces, BlendFunc.Normal);
			faces.color(1, 0, 0, 1);
			faces.drawRect(10, 10, 20, 20);
			HWLayer lines = new HWLayer(FillMode.Lines);
			lines.color(0, 1, 0, 1);
			lines.drawLine(new Vector2(50, 15.5f), new Vector2(90, 15.5f));
			r.drawLayer(faces);
			// Both ways of drawing a layer are exercised.
			lines.renderTo(r);
			// The rect covers 10..30, so 20 lies inside and 35 outside. A line at y 15.5 runs
			// through the pixel centres of row 15.
			Assert.Equal(new[] { 255, 0, 0 }, pixel(20, 20));
			Assert.Equal(new[] { 0, 0, 0 }, pixel(35, 20));
			Assert.Equal(new[] { 0, 255, 0 }, pixel(70, 15));
			// A rect is two triangles of 3 indices each.
			Assert.Equal(6, faces.ibs[0].Count);
			Assert.Equal(2, lines.ibs[0].Count);
		}

		[Fact]
		public void clearScreenClearsOnlyTheViewport()
		{
			HWRenderer r = pixelFrame();
			View3D part = new View3D(0);
			part.resize(new Rect(100, 100, 50, 50));
			r.setViewport(part);
			r.clearScreen(1, 1, 1);
			Assert.Equal(new[] { 255, 255, 255 }, pixel(120, 120));
			// The viewport spans 100..150, so 120 is inside and 90 outside.
			Assert.Equal(new[] { 0, 0, 0 }, pixel(90, 120));
		}

		[Fact]
		public void texturedQuadShowsItsImageAndPixelsReadBack()
		{
			HWTexture tex = new HWTexture(2, 2, new Vector4(0, 0, 1, 1));
			tex.setPixel(1, 0, new Vector4(1, 1, 0, 1));
			// On a 2x2 texture, uv (0.75, 0.25) falls in texel (1, 0); 2 * 2 * 4 = 16 bytes.
			Assert.Equal(new Vector4(1, 1, 0, 1), tex.getPixel(new Vector2(0.75f, 0.25f)));
			Assert.Equal(16, tex.getByteArray().Length);
			HWRenderer r = pixelFrame();
			HWLayer quad = new HWLayer();
			quad.setSampler("diffuse", tex);
			quad.drawTexQuad(new System3D(100, 100, 0), 100, -100, Vector4.One);
			r.drawLayer(quad);
			// 70 and 130 lie on either side of x 100 in the same row, so they sample the two
			// different texels.
			Assert.Equal(new[] { 0, 0, 255 }, pixel(70, 70));
			Assert.Equal(new[] { 255, 255, 0 }, pixel(130, 70));
		}

		[Fact]
		public void shaderVectorUniformChangesTheDrawAndABrokenShaderDoesNotThrow()
		{
			HWShader sh = new HWShader();
			// A uniform set before the sources exist still reaches the draw, and a later layer
			// setVector overrides it.
			sh.setVector("tint", new Vector4(0, 0, 1, 1));
			sh.requireLayout("position", 3);
			sh.VS("#version 330 core");
			sh.VS("layout(location=0) in vec3 position;");
			sh.VS("uniform mat4 mvp;");
			sh.VS("void main() { gl_Position = mvp * vec4(position, 1); }");
			sh.FS("#version 330 core");
			sh.FS("uniform vec4 tint;");
			sh.FS("out vec4 FragColor;");
			sh.FS("void main() { FragColor = tint; }");
			HWRenderer r = pixelFrame();
			HWLayer l = new HWLayer();
			l.shader = sh;
			l.drawRect(10, 10, 20, 20);
			r.drawLayer(l);
			Assert.Equal(new[] { 0, 0, 255 }, pixel(20, 20));
			l.setVector("tint", new Vector4(1, 0, 1, 1));
			r.drawLayer(l);
			Assert.Equal(new[] { 255, 0, 255 }, pixel(20, 20));

			HWShader broken = new HWShader();
			broken.VS("#version 330 core");
			broken.VS("void main() { gl_Position = undeclared; }");
			broken.FS("#version 330 core");
			broken.FS("void main() { }");
			// A failed build leaves handle below 1; the green check shows the layer still draws
			// with its colour.
			Assert.True(broken.handle < 1);
			l.shader = broken;
			l.color(0, 1, 0, 1);
			l.clear();
			l.drawRect(10, 10, 20, 20);
			r.drawLayer(l);
			Assert.Equal(new[] { 0, 255, 0 }, pixel(20, 20));
		}

		[Fact]
		public void frameBufferTargetRendersAndReadsBack()
		{
			HWRenderer r = pixelFrame();
			HWFrameBuffer fb = new HWFrameBuffer(new HWTexture(16, 16));
			// target rects are placed as on the window, bottom-aligned (as HWFrameBuffer.setGrabber does)
			float h = r.vpWindow.Height;
			View3D v = new View3D(0);
			v.resize(new Rect(0, h - 16, 16, 16));
			r.setViewport(v, fb);
			r.clearScreen(1, 0, 0);
			HWLayer l = new HWLayer();
			l.color(0, 0, 1, 1);
			l.drawRect(0, h - 16, 8, 16);
			r.drawLayer(l);
			System.Drawing.Bitmap b = fb.readBackToTexture();
			r.setViewport(new View3D(0), null);
			// The quad fills columns 0..7, so column 2 is blue and column 12 keeps the red clear.
			Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0, 255), b.GetPixel(2, 5));
			// read back while the window is the target, it still holds the buffer's pixels
			Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0, 255), fb.readBackToTexture().GetPixel(2, 5));
			Assert.Equal(System.Drawing.Color.FromArgb(255, 255, 0, 0), b.GetPixel(12, 5));
		}
	}
}
