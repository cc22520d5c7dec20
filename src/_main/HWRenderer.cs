using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL;

using OTK3.basic;

namespace OTK3._main {
	/// <summary>
	/// Draws HWLayers with the current View3D into the window or an HWFrameBuffer. Created after the
	/// GL context exists; the window calls startFrame(clientRect) before each app.render.
	/// </summary>
	class HWRenderer {
		/// the full window (client) rectangle, top-left origin, y down
		public Rect vpWindow;

		View3D view, frameView = new View3D(-1);
		Rect vp;
		HWShader fallback = HWLayer.defaultShader();
		int vao;

		public HWRenderer() {
			vao = GL.GenVertexArray();
			// fronts are clockwise on screen (TriMesh boxes seen from outside in a perspective view)
			GL.FrontFace(FrontFaceDirection.Cw);
			int[] v = new int[4];
			GL.GetInteger(GetPName.Viewport, v);
			startFrame(new Rect(0, 0, v[2], v[3]));
		}

		/// <summary>
		/// Sets vpWindow, binds and clears the window framebuffer and makes the frame's first view
		/// current: the whole window, one unit a pixel around the origin at its centre, y down.
		/// </summary>
		public void startFrame(Rect clientRect) {
			vpWindow = clientRect;
			frameView.resize(clientRect);
			setViewport(frameView);
			clearScreen(0);
		}

		/// <summary>
		/// Selects the view for the following draws and the target (null = window). GL viewport and
		/// scissor follow view.viewport (window pixels, y down).
		/// </summary>
		public void setViewport(View3D view, HWFrameBuffer target = null) {
			this.view = view;
			int fbo = 0;
			if (target != null) {
				if (target.FBOHandle == -1) {
					target.FBOHandle = GL.GenFramebuffer();
					GL.BindFramebuffer(FramebufferTarget.Framebuffer, target.FBOHandle);
					GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, target.tex.upload(), 0);
					if (target.depth != null)
						GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment, TextureTarget.Texture2D, target.depth.upload(), 0);
					var st = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
					if (st != FramebufferErrorCode.FramebufferComplete) Console.WriteLine("HWRenderer: framebuffer " + st);
				}
				fbo = target.FBOHandle;
			}
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbo);
			vp = view.viewport;
			int x = (int)Math.Round(vp.X), y = (int)Math.Round(vpWindow.Y + vpWindow.Height - (vp.Y + vp.Height));
			int w = Math.Max(0, (int)Math.Round(vp.Width)), h = Math.Max(0, (int)Math.Round(vp.Height));
			GL.Viewport(x, y, w, h);
			GL.Scissor(x, y, w, h);
			GL.Enable(EnableCap.ScissorTest);
		}

		/// clears colour (and depth) of the current viewport only
		public void clearScreen(Vector4 col, bool depth = true) {
			GL.ClearColor(col.X, col.Y, col.Z, col.W);
			GL.DepthMask(true);
			GL.Clear(ClearBufferMask.ColorBufferBit | (depth ? ClearBufferMask.DepthBufferBit : 0));
		}
		public void clearScreen(float gray = 0, bool depth = true) { clearScreen(new Vector4(gray, gray, gray, 1), depth); }
		public void clearScreen(float r, float g, float b, bool depth = true) { clearScreen(new Vector4(r, g, b, 1), depth); }
		public void clearScreen(Vector3 col, bool depth = true) { clearScreen(new Vector4(col, 1), depth); }
		public void clearDepth() {
			GL.DepthMask(true);
			GL.Clear(ClearBufferMask.DepthBufferBit);
		}

		/// draws all material buckets of the layer; model null = identity
		public void drawLayer(HWLayer layer, System3D model = null) { draw(layer, null, model); }
		/// draws only the indices written with that matId
		public void drawLayer(HWLayer layer, int matId, System3D model = null) { draw(layer, matId, model); }

		void draw(HWLayer l, int? matId, System3D model) {
			if (l.vertices.Count == 0) return;
			// a program that failed to build draws with the default shader
			HWShader src = l.shader ?? fallback, sh = src;
			int prog = sh.handle;
			if (prog < 1) { sh = fallback; prog = sh.handle; }
			GL.UseProgram(prog);
			GL.BindVertexArray(vao);

			upload(BufferTarget.ArrayBuffer, l.vertices);
			for (int i = 0; i < 8; i++) GL.DisableVertexAttribArray(i);
			foreach (var a in sh.layout) {
				int ofs = a.Key == "position" ? 0 : a.Key == "vcolor" ? 3 : a.Key == "vtexcoord" ? 7 : a.Key == "vnormal" ? 9 : -1;
				if (ofs < 0) continue;
				GL.EnableVertexAttribArray(a.Value.pos);
				GL.VertexAttribPointer(a.Value.pos, ofs == 3 ? 4 : ofs == 7 ? 2 : 3, VertexAttribPointerType.Float, false, HWLayer.stride * 4, ofs * 4);
			}

			// uniforms: mvp, mdl, then the shader's stored values, then the layer's
			Matrix4 mdl = model == null ? Matrix4.Identity : model.mat;
			int unit = 1;
			HWTexture.bind(null, 0);
			List<int> smp;
			if (HWShader.samplers.TryGetValue(prog, out smp)) foreach (int loc in smp) GL.Uniform1(loc, 0);
			HWShader.upload(prog, "mvp", mdl * view.view * view.projectionFor(vp), ref unit);
			HWShader.upload(prog, "mdl", mdl, ref unit);
			foreach (var u in src.uniforms) HWShader.upload(prog, u.Key, u.Value, ref unit);
			foreach (var u in l.uVectors) HWShader.upload(prog, u.Key, u.Value, ref unit);
			foreach (var u in l.uSamplers) HWShader.upload(prog, u.Key, u.Value, ref unit);

			if (l.depthTest) { GL.Enable(EnableCap.DepthTest); GL.DepthFunc(DepthFunction.Lequal); }
			else GL.Disable(EnableCap.DepthTest);
			GL.DepthMask(l.depthWrite);
			if (l.cullFace == 0) GL.Disable(EnableCap.CullFace);
			else { GL.Enable(EnableCap.CullFace); GL.CullFace(l.cullFace > 0 ? CullFaceMode.Front : CullFaceMode.Back); }
			GL.LineWidth(l.lineWidth);
			GL.PointSize(l.pointSize);
			setBlend(l.blend);

			var prim = l.fillMode == FillMode.Lines ? PrimitiveType.Lines : l.fillMode == FillMode.Points ? PrimitiveType.Points : PrimitiveType.Triangles;
			foreach (var ib in l.ibs) {
				if (ib.Value.Count == 0 || (matId != null && ib.Key != matId)) continue;
				upload(BufferTarget.ElementArrayBuffer, ib.Value);
				GL.DrawElements(prim, ib.Value.Count, DrawElementsType.UnsignedInt, IntPtr.Zero);
			}
		}

		static void upload<T>(BufferTarget target, Buffer<T> b) where T : struct {
			if (b.handle == -1) b.handle = GL.GenBuffer();
			GL.BindBuffer(target, b.handle);
			if (!b.dirty) return;
			GL.BufferData(target, (IntPtr)(b.Count * System.Runtime.InteropServices.Marshal.SizeOf(typeof(T))), b.rawData, BufferUsageHint.DynamicDraw);
			b.dirty = false;
		}

		static void setBlend(BlendFunc b) {
			if (b == BlendFunc.Normal) { GL.Disable(EnableCap.Blend); return; }
			GL.Enable(EnableCap.Blend);
			switch (b) {
				case BlendFunc.Add: GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.One); break;
				case BlendFunc.AddAlpha: GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One); break;
				case BlendFunc.PreAlpha: GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcAlpha); break;
				case BlendFunc.Screen: GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcColor); break;
				case BlendFunc.Multiply: GL.BlendFunc(BlendingFactorSrc.DstColor, BlendingFactorDest.Zero); break;
				// alpha over, with the target alpha accumulating coverage
				case BlendFunc.NewAlpha: GL.BlendFuncSeparate(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha, BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcAlpha); break;
				default: GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha); break;
			}
		}
	}
}
