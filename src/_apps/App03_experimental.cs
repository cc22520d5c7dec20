/*
 * Builds a level mesh once in the constructor from recorded command strings and renders it each
 * frame with a fog shader fed by two light positions. The constructor records the chapel and
 * church strings, parses a top-level string that names church, builds the mesh and writes it into
 * the gfx layer, whose index buffers render then walks. mainloop moves the camera from
 * six-degree-of-freedom input scaled by elapsed time and resizes the single view.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL4;
using OTK3._main;
using OTK3.shader;
using OTK3.layout;
using OTK3.mesh;
using OTK3.basic;
using OTK3.move;


namespace OTK3._apps
{
	class App03_experimental : App
	{
		HWLayer gfx = new HWLayer(FillMode.Faces, BlendFunc.Normal);

		Vector4 wht = new Vector4(1, 1, 1, 1);
		Vector4 gry = new Vector4(0.5f, 0.5f, 0.5f, 1);

		HWTexture devTex = new HWTexture(paths.ress + "devtex.png", 4, false);
		HWTexture t1 = new HWTexture(paths.ress + "tex1.png", 4, false);
		HWTexture t2 = new HWTexture(paths.ress + "wood1.png", 4, false);

		System3D cam = new System3D(0, 0, -3);

		Steer steer = new Steer(InputType.SIXDOF);

		View3D view = new View3D(90, 0.01f, 10000);

		/// <summary>
		/// Light positions flattened to three floats (x, y, z) per light; render derives the light
		/// count from the array's length.
		/// </summary>
		float[] lights;

		CellLevel3D mesh1 = new CellLevel3D();

		public App03_experimental()
		{
			Vector3 L1 = new Vector3(2, 0, -5);
			Vector3 L2 = new Vector3(4, 0, -5);

			gfx.shader = ExampleShaders.getFogExpShader();
			gfx.shader.setSampler("diffuse", devTex);

			lights = new float[] { L1.X, L1.Y, L1.Z, L2.X, L2.Y, L2.Z };

			mesh1.createWall(new System3D(0,0,0),0.5f,0.5f, 1);
			mesh1.record("chapel", "MT 1; FD 10; [MT 1; UP 10; [DN 2;] [LT 1; FD 1; FD 10; [DN 2;] FD 1;] [RT 1; FD 1; FD 10; [DN 2;] FD 1;] MT 2; FD 20; [MT 2; UP 2; LB emp;] [LT 1;][RT 1;]] MT 1; [LT 1; FD 1; FD 10; [IN 3 3 1 1 5; SP a;] RT 2;] [RT 1; FD 1; FD 10; [IN 3 3 1 1 5; SP a;] LT 2;] FD 2;");
			// Names chapel, defined by the previous record call, and is itself named by the parse
			// string below.
			mesh1.record("church", "MT 1; RT 2; MC chapel; [GO emp; LB churchemp;] MC chapel; MC chapel; MC chapel; MC chapel; MC chapel; FD 2; [UP 10; FD 20; UP 2;] FD 10; [FD 10; UP 10;] [UP 10; FD 20;]");

			mesh1.parse("FD 10; FD 10; RT 10; FD 10; FD 20; MC church;", 0.1f);

			mesh1.buildMesh(new System3D(0, 0, 0), 0, false);
			mesh1.drawToBuffers(gfx);
		}

		/// <summary>
		/// Creates and binds a framebuffer, generates and binds a texture, and attaches a 1024 by
		/// 768 renderbuffer with 24 depth and 8 stencil bits to the framebuffer as its
		/// depth-stencil attachment.
		/// </summary>
		void renderToTexture()
		{
			// https://learnopengl.com/Advanced-OpenGL/Framebuffers

			int FBO;
			GL.GenFramebuffers(1, out FBO);
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, FBO);

			int fbtex = 0;

			GL.GenTextures(1, out fbtex);
			GL.BindTexture(TextureTarget.Texture2D, fbtex);
			GL.GenRenderbuffers(1, out int rbo);
			GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, rbo);
			GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.Depth24Stencil8, 1024, 768);
			GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthStencilAttachment, RenderbufferTarget.Renderbuffer, rbo);
		}

		public override void mainloop(Rect viewport, InputData input)
		{
			steer.update(input, 1.0f, 60.0f);

			float spd = (float)input.elapsed;

			cam.steer(steer.rotations * spd);
			cam.move(steer.moves * spd);

			steer.dim(0.5f, 0.5f, 1.0f);

			view.resize(viewport, cam);
		}

		public override void render(HWRenderer renderer)
		{
			renderer.setViewport(view);
			renderer.clearScreen(gry, true);

			HWShader s = gfx.shader;

			// The program is made current first because the Uniform calls below write to the
			// program in use.
			GL.UseProgram(s.handle);
			int id = GL.GetUniformLocation(s.handle, "numLights");
			// Three floats per light.
			if (id != -1) { GL.Uniform1(id, lights.Length / 3); }

			// With the two lights above, the six floats give numLights 2 and a lightPos count of
			// 2.
			id = GL.GetUniformLocation(s.handle, "lightPos");
			// The count is given in vec3 units, at most 30.
			if (id != -1) { GL.Uniform3(id, Math.Min(lights.Length / 3, 30), lights); }

			// Each index buffer is drawn under its integer key: key 1 draws with t1, key 2 with
			// t2, and any other key keeps whichever diffuse sampler was set last.
			foreach (KeyValuePair<int, Buffer<UInt32>> ib in gfx.ibs)
			{
				if (ib.Key == 1)
				{
					s.setSampler("diffuse", t1);
				}
				if (ib.Key == 2)
				{
					s.setSampler("diffuse", t2);
				}
				renderer.drawLayer(gfx, ib.Key);
			}
		}
	}
}
