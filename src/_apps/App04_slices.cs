/*
 * Shows a layout-driven GUI with tabs and, inside a sixdof frame, a 3D preview of a stack of
 * parallel quads drawn with the volume shader and outlined by two line quads. The geometry is
 * written once in the constructor. mainloop rebuilds the layout from scratch each frame, applies
 * tab and tool clicks, and feeds input to the camera only while the sixdof spot is pressed. render
 * draws the GUI first and the 3D layers over it when show3d is set.
 */
using System;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL4;

using OTK3.shader;
using OTK3.layout;
using OTK3.mesh;
using OTK3.basic;
using OTK3.move;
using OTK3._main;

using FHT = OTK3.basic.HWTexture;

namespace OTK3._apps
{
	class App04_slices : App
	{
		bool show3d = false;

		View3D view3d = new View3D(60.0f,0.01f, 10000);
		View3D view2d = new View3D(0.0f);
		System3D cam = new System3D(0, 0, -10);
		Steer steer = new Steer(InputType.SIXDOF);

		HWLayer gfxSlices = new HWLayer(FillMode.Faces, BlendFunc.Normal);
		HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
		HWLayer gfxGui = new HWLayer(FillMode.Faces, BlendFunc.Normal);

		Vector4 blk = new Vector4(0, 0, 0, 1);
		Vector4 wht = new Vector4(1, 1, 1, 1);

		layout.Layout layout = new layout.Layout(24);
		String tool = "paint";
		String tab = "edit";

		public App04_slices()
		{
			title = "slices";

			gfxSlices.shader = ExampleShaders.getVolShader();

			Vector4 tl = new Vector4(-1.0f, 1.0f, -1, 1);
			Vector4 tr = new Vector4(1.0f, 1.0f, -1, 1);
			Vector4 br = new Vector4(1.0f, -1.0f, -1, 1);
			Vector4 bl = new Vector4(-1.0f, -1.0f, -1, 1);

			gfxLines.writeData("vcolor", new Vector4[] { blk, blk, blk, blk });
			gfxLines.writeQuad(tl, tr, br, bl);

			// i runs from -10 to 10, giving 21 quads at z = -1.0, -0.9, ... 1.0. The loop leaves z
			// at 1.0, so the outline after it sits at the far end, opposite the first outline at z
			// = -1.
			for (int i = -10; i <= 10; i++)
			{
				tl.Z = tr.Z = br.Z = bl.Z = i / 10.0f;

				gfxSlices.writeData("vcolor", new Vector4[] { wht, wht, wht, wht });
				gfxSlices.writeQuad(tl, tr, br, bl);
			}

			gfxLines.writeData("vcolor", new Vector4[] { blk, blk, blk, blk });
			gfxLines.writeQuad(tl, tr, br, bl);
		}

		public override void  mainloop(Rect viewport, InputData input)
		{
			float spd = (float)input.elapsed;

			view2d.resize(viewport);

			layout.clear(viewport);

			layout.divideV("", "head-|top.|foot----", 0, 0, 0);
			layout.divideH("head", "file:tab.|edit:tab.|test:tab.|.......", 0, 0, 0);

			if (tab == "edit")
			{
				layout.divideH("top", "sixdof:frame.|rt:frame.|tools:frame-----", 0, 0, 0);
				layout.divideV("tools", "paint:tool-|flip:tool-|erase:tool-|.", 4, 0, 0);
			}
			if (tab == "test")
			{
				layout.divideH("top", "sixdof:frame.", 0, 0, 0);
			}

			layout.processSurface(input, null, true);

			// Cleared each frame so the 3D view is drawn only when this frame's layout contains a
			// sixdof spot.
			show3d = false;

			for (int i = 0; i < layout.spots.Count; i++)
			{
				Hotspot sp = layout.spots[i];

				if (sp.name == "sixdof")
				{
					if (sp.down)
					{
						steer.update(input, 1.0f, 1.0f);
					}
					// Applied on every frame, pressed or not, with moves scaled by a fixed 0.03
					// instead of by elapsed time.
					cam.steer(steer.rotations);
					cam.move(steer.moves * 0.03f);

					steer.dim(0.5f, 0.5f, 1.0f);

					view3d.resize(sp.rect.inflated(-4, -4), cam);
					show3d = true;
				}

				if (sp.type == "tool")
				{
					// The type is switched to button before option and before drawSpots draws the
					// spot, and option's result replaces the stored selection.
					sp.type = "button";
					tool = sp.option(tool, "button");
				}

				if (sp.type == "tab")
				{
					sp.type = "button";
					tab = sp.option(tab, "button");
				}
			}

			guiRenderer.clear();
			guiRenderer.drawSpots(layout.spots);
			guiRenderer.drawCaptions(layout.spots);
		}

		public override void render(HWRenderer renderer)
		{
			renderer.clearScreen(blk, true);
			guiRenderer.render(view2d, renderer);

			if (show3d)
			{
				renderer.setViewport(view3d);
				renderer.drawLayer(gfxSlices);
				renderer.drawLayer(gfxLines);
			}
		}
	}
}
