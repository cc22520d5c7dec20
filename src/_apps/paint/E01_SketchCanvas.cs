using System;
using OpenTK;
using OTK3.basic;
using OTK3.layout;
using OTK3._main;

namespace OTK3._apps.paint
{
	/// <summary>
	/// The "sketch" tab: the mouse paints brush stamps into the alpha map of the chosen layer, and
	/// the canvas shows the document through SketchDocument.renderCanvas. The side panel picks the
	/// layer, toggles layer visibility (eye) and sets the brush size and the layer's grey value.
	/// </summary>
	class E01_SketchCanvas : App
	{
		SketchDocument doc;
		Layout layout = new Layout(24);
		View3D screenView = new View3D(90, 0.01f, 10000f);
		View3D texView = new View3D(0);
		// turns texel coordinates (row 0 = v 0) into the pixel view's y-down units
		System3D texModel = new System3D();
		HWLayer stamps = new HWLayer(FillMode.Faces, BlendFunc.Alpha) { depthTest = false, depthWrite = false };
		Brush brush = new Brush();
		int active = 0;

		public E01_SketchCanvas(SketchDocument doc)
		{
			this.doc = doc;
			brush.prop = new BrushPreset("pen", 12, 1, 0.25f, "quad", true, 0);
			if (Brush.brushShader == null) Brush.initBrushShader();
			stamps.shader = Brush.brushShader;
			stamps.setSampler("diffuse", brush.brushTex);
		}

		public override void mainloop(Rect viewport, InputData input)
		{
			layout.clear(viewport);
			// only layers 0-7 reach the compositing shader
			layout.divideH("", "canvas:label.|eyes:frame-|side:frame------", 0, 0, 0);
			layout.divideV("eyes", "eye*8:button-|.", 0, 0, 0);
			layout.divideV("side", "lay*8:tool-|size:hSlider-|value:hSlider-|.", 0, 0, 0);
			layout.processSurface(input, null);

			Layer layer = doc.layers[active];
			foreach (Hotspot spot in layout.spots)
			{
				if (spot.type == "tool")
				{
					active = spot.option(active);
					spot.caption = doc.layers[spot.id].name;
				}
				if (spot.type == "button")
				{
					doc.layers[spot.id].visible = spot.checkbox(doc.layers[spot.id].visible);
					spot.caption = "o";
				}
				if (spot.name == "size") brush.prop.size = spot.hSlider(brush.prop.size, 1, 100, "size");
				if (spot.name == "value")
				{
					float v = spot.hSlider(layer.col.X, 0, 1, "value");
					layer.col = new Vector4(v, v, v, 1);
				}
				if (spot.name == "canvas")
				{
					spot.caption = "";
					screenView.resize(spot.rect, doc.texCam0);
					// the canvas maps view direction d to uv = d.xy / (2 d.z) + 0.5, as its shader does
					Vector3 d = screenView.screenRay(spot.input.mpos).dir;
					Vector2 uv = d.Xy / (2 * d.Z) + new Vector2(0.5f, 0.5f);
					brush.update(stamps, new Vector4(uv.X * doc.size, uv.Y * doc.size, 0, 1), spot.down ? 1 : 0);
				}
			}
			guiView.resize(viewport);
			guiRenderer.clear();
			guiRenderer.drawSpots(layout.spots);
			guiRenderer.drawCaptions(layout.spots);
		}

		/// <summary>
		/// Stamps the strokes of this frame into the active layer, then composes the canvas.
		/// </summary>
		public override void render(HWRenderer renderer)
		{
			float h = renderer.vpWindow.Height;
			// a target of size s is drawn through a viewport at the window's bottom left (y flip)
			texView.resize(new Rect(0, h - doc.size, doc.size, doc.size));
			texModel.mat = Matrix4.CreateScale(1, -1, 1) * Matrix4.CreateTranslation(0, h, 0);
			renderer.setViewport(texView, doc.layers[active].alphaMap);
			renderer.drawLayer(stamps, texModel);
			stamps.clear();

			doc.renderCanvas(texView, screenView, renderer);
			guiRenderer.render(guiView, renderer);
		}
	}
}
