/*
 * SketchDocument keeps a stack of painted layers and a set of lights, and composites them onto one
 * canvas quad drawn in front of a texture camera. The constructor creates two square frame
 * buffers, three lights and sixteen layers, then fetches four shaders into static fields.
 * renderCanvas clears the shared quad geometry, redraws it and hands it to one of three
 * compositing paths: a single pass that blends eight layer slots in the shader, one draw per layer
 * using fixed blend functions, or a ping-pong between the two frame buffers followed by a final
 * pass to the screen. Every shader getter returns its static field when that field is already set,
 * so the first call builds the shader and later calls reuse it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using OTK3;
using OTK3.basic;
using OTK3._main;
using OTK3._apps.paint;

namespace OTK3._apps.paint
{
	class SketchDocument
	{

		/// <summary>
		/// Static, so every SketchDocument instance shares the same HWShader objects once the
		/// constructor has fetched them.
		/// </summary>
		static HWShader colorShader;
		static HWShader layerShader1;
		static HWShader fixedLayerShader1;
		static HWShader modelShader;

		/// <summary>
		/// Tint passed to drawTexQuad for the canvas quad.
		/// </summary>
		Vector4 wht = new Vector4(1f, 1f, 1f, 1f);

        /// <summary>
        /// Distance from texCam0 to the canvas quad; the quad's side is twice this, so the default
        /// 30 gives a 60-unit quad.
        /// </summary>
        public float canvasDist = 30;
		/// <summary>
		/// Width and height in pixels of both frame buffer textures, also passed to each Layer; it
		/// is cast to int where textures are made.
		/// </summary>
		public float size = 2048;

		/// <summary>
		/// renderFixedShaderModel reads indices 0 to 7 and applies index 0 first. The two
		/// loop-based paths visit from the last index down to 0, so there index 0 is drawn last.
		/// </summary>
		public List<Layer> layers = new List<Layer>();
		/// <summary>
		/// lights[0].color is the background and clear colour in every render path; with the
		/// constructor's order that is the "sky" light.
		/// </summary>
		public List<Light> lights = new List<Light>();

		/// <summary>
		/// planeGfx0 holds the canvas quad that every render path draws; renderCanvas clears and
		/// refills it each call.
		/// </summary>
		HWLayer planeGfx0 = new HWLayer(FillMode.Faces, BlendFunc.Normal);
		HWLayer planeGfx1 = new HWLayer(FillMode.Faces, BlendFunc.Normal);
		/// <summary>
		/// In renderTexFrameBufferedModel these swap after each drawn layer, so which field names
		/// which texture changes with every visible layer.
		/// </summary>
		HWFrameBuffer FB0;
		HWFrameBuffer FB1;
		/// <summary>
		/// Sent to the fixed layer shader as (gamma, gamma, gamma, 1); its grey() raises colours to
		/// gamma.r and takes the sum back by 1/gamma.r.
		/// </summary>
		public float gamma = 1.8f;

        public System3D texCam0;
        public System3D texCam1;
        /// <summary>
        /// Compared against "FixedBlendFunc", "TexFrameBuffered" and "FixedShader" by exact string;
        /// any other value draws nothing after the quad.
        /// </summary>
        string renderExperiment = "FixedShader";

        /// <summary>
        /// Needs a current OpenGL context, because it creates frame buffers and queries GL limits.
        /// </summary>
        public SketchDocument()
		{
			FB0 = new HWFrameBuffer(new HWTexture((int)size, (int)size, 4), null);
			FB1 = new HWFrameBuffer(new HWTexture((int)size, (int)size, 4), null);

            // The fixed layer shader binds eight samplers (val0 to val7), so the printed limit
            // must be at least eight for that path.
            string val = "max units " + OpenTK.Graphics.OpenGL4.GL.GetInteger(OpenTK.Graphics.OpenGL4.GetPName.MaxTextureImageUnits).ToString();
            Console.WriteLine(val);

			lights.Add(new Light("sky", 0.8f, 0.9f, 1f));
			lights.Add(new Light("sun", 0.6f, 0.5f, 0.4f));
			lights.Add(new Light("rim", 0.0f, 0.3f, 0.5f));

			// Mode strings are read by both loop-based paths and turned into shader ids by
			// getModeId for the fixed shader path.
			layers.Add(new Layer("part0", "normal", size));
			layers.Add(new Layer("part1", "normal", size));
			layers.Add(new Layer("part2", "normal", size));
			layers.Add(new Layer("part3", "normal", size));
			layers.Add(new Layer("part5", "add", size));
			layers.Add(new Layer("part6", "normal", size));


			// Brings the total to sixteen layers; the fixed shader path reads only the first
			// eight.
			for (int i = 0; i < 10; i++) {
				layers.Add(new Layer("xx" + i, "normal", size));
			}

			texCam0 = new System3D(0.0f, 0.0f, 0.0f);
            texCam1 = new System3D(0.0f, 0.0f, 0.0f);
            texCam1.steer(0.0f,90.0f,0.0f);





			// The getters run before the assignments below, because planeGfx0 and planeGfx1 need
			// colorShader set.
			colorShader = getColormapShader();
			modelShader = getModelShader();
            layerShader1 = getNewLayerShader();
			fixedLayerShader1 = getFixedLayerShader();


            // Alpha blending with depth test and depth write off, so the quad is drawn over
            // whatever the depth buffer holds.
            planeGfx0.shader = colorShader;
			planeGfx0.blend = BlendFunc.Alpha;
			planeGfx0.depthWrite = planeGfx0.depthTest = false;

            planeGfx1.shader = colorShader;
			planeGfx1.blend = BlendFunc.Alpha;
			planeGfx1.depthWrite = planeGfx1.depthTest = false;

		}

		/// <summary>
		/// Builds a frame from cam.mat, moves it dist along its local z, and draws a textured
		/// square of side 2*dist with the full 0..1 texture range. The height is passed negated, so
		/// one axis of the quad is flipped; with dist 30 the call is drawTexQuad(sys, 60, -60,
		/// ...).
		/// </summary>
		void drawCanvasQuad(float dist, HWLayer target, System3D cam)
		{
			float size = dist*2;
			System3D sys = new System3D(0.0f, 0.0f, 0.0f);
			sys.mat = cam.mat;
		    sys.move(0.0f, 0.0f, dist);
			target.drawTexQuad(sys, size, -size, wht, 0.0f, 0.0f, 1.0f, 1.0f);
					
		}
		/// <summary>
		/// Sets the screen viewport, rebuilds the quad in planeGfx0 from texCam0, then dispatches
		/// on renderExperiment.
		/// </summary>
		public void renderCanvas(View3D texView, View3D screenView, HWRenderer renderer)
		{
			renderer.setViewport(screenView,null);

			planeGfx0.clear();
			drawCanvasQuad(canvasDist, planeGfx0, texCam0);

			// The field is assigned here before the comparisons, so a value set elsewhere does not
			// choose the path.
			renderExperiment = "FixedShader";
            if (renderExperiment == "FixedBlendFunc") renderFixedBlendFuncModel(planeGfx0, texView, screenView, renderer);
            if (renderExperiment == "TexFrameBuffered") renderTexFrameBufferedModel(planeGfx0, texView, screenView, renderer);
            if (renderExperiment == "FixedShader") renderFixedShaderModel(planeGfx0, texView, screenView, renderer);
		}

		/// <summary>
		/// Draws the quad once with the fixed layer shader, which folds eight layer slots into the
		/// background colour per fragment. layers must hold at least eight entries, or the loop
		/// throws on the index.
		/// </summary>
		public void renderFixedShaderModel(HWLayer geometry, View3D texView, View3D screenView, HWRenderer renderer){

			Vector4 bg = lights[0].color;
			renderer.setViewport(screenView, null);
			renderer.clearScreen(bg, true);		
					
			geometry.shader = fixedLayerShader1;
			geometry.blend = BlendFunc.NewAlpha;
			geometry.shader.setVector("bg", bg);
			geometry.shader.setVector("gamma", new Vector4(gamma,gamma,gamma,1));

			// Fixed at eight because the shader declares exactly eight mode, val and tint
			// uniforms.
			for(int i=0;i<8;i++)
				{
				geometry.shader.setInt("mode"+i,layers[i].getModeId());
				geometry.shader.setSampler("val" + i, layers[i].alphaMap.tex);
				// A hidden layer gets a zero tint, so colChn returns alpha 0 and every mode in
				// renderLayer leaves Dst unchanged for that slot.
				geometry.shader.setVector("tint" + i, layers[i].col * (layers[i].visible ? 1 : 0));
				}

			renderer.drawLayer(geometry, 0, null);
		}  

		/// <summary>
		/// One draw per layer that is visible with opacity above zero, from the last index down to
		/// 0; with sixteen layers the first pass (i = 0) draws layers[15]. The layer's mode picks
		/// the GL blend function and the "neutral" colour, whose alpha decides which output formula
		/// the colour-map shader uses.
		/// </summary>
		public void renderFixedBlendFuncModel(HWLayer geometry, View3D texView, View3D screenView, HWRenderer renderer)
		{
			Vector4 wht = new Vector4(1f,1f,1f,1f);
			Vector4 blk = new Vector4(0f,0f,0f,1f);
			Vector4 zro = new Vector4(0f,0f,0f,0f);
			Vector4 bg = lights[0].color;
			renderer.setViewport(screenView, null);
			renderer.clearScreen(bg, true);

			geometry.shader = colorShader;
			for (int i = 0; i < layers.Count; i++) {
				int srcId = (layers.Count - i - 1);
				Layer src = layers[srcId];
				if (src.visible && src.opacity > 0.0f) {
					geometry.shader.setVector("lightcol", src.col);
						// m_alpha is set only in the "mask" case, so for other modes it samples
						// whatever texture was last bound to it.
						geometry.shader.setSampler("m_lightmap", src.alphaMap.tex);

					// A mode not listed here keeps the blend function and neutral colour left by
					// the previous drawn layer.
					switch (src.mode) {
						case "mask": 
							geometry.blend = BlendFunc.Alpha;
							geometry.shader.setSampler("m_alpha", src.alphaMap.tex);
							// Zero alpha in neutral makes the shader output (lightcol, light),
							// letting alpha blending do the mixing.
							geometry.shader.setVector("neutral", zro);
							break;
						case "normal": 
							geometry.blend = BlendFunc.Alpha;
							geometry.shader.setVector("neutral", zro);
							break;
						case "add": 
							geometry.blend = BlendFunc.Add;
							// Opaque black makes uncovered texels output black, which adds or
							// screens nothing.
							geometry.shader.setVector("neutral", blk);
							break;
						case "screen": 
							geometry.blend = BlendFunc.Screen;
							geometry.shader.setVector("neutral", blk);
							break;
						case "multiply": 
							geometry.blend = BlendFunc.Multiply;
							// Opaque white makes uncovered texels output white, which leaves the
							// destination unchanged under multiply.
							geometry.shader.setVector("neutral", wht);
							break;
					}
					renderer.drawLayer(geometry, 0, null);
				}
			}
		}
		/// <summary>
		/// Clears both frame buffers to the background, then draws each visible layer, last index
		/// first, into FB0 while sampling FB1 as the previous result. The final pass clears the
		/// screen and draws the quad with modelShader sampling FB0's texture.
		/// </summary>
		public void renderTexFrameBufferedModel(HWLayer geometry, View3D texView, View3D screenView, HWRenderer renderer){

			Vector4 bg = lights[0].color;
			renderer.setViewport(texView, FB0);
			renderer.clearScreen(bg, true);
			renderer.setViewport(texView, FB1);
			renderer.clearScreen(bg, true);

			Vector4 wnd = lights[0].color;
			// Normal blend is enough because the layer shader writes alpha 1 and computes the mix
			// itself.
			geometry.blend = BlendFunc.Normal;
			geometry.shader = layerShader1;
			for (int i = 0; i<layers.Count;i++){
				int srcId = (layers.Count - i - 1);
				Layer src = layers[srcId];
				if (src.visible && src.opacity > 0.0f) {
					Vector4 col = src.col;
					geometry.shader.setSampler("m_value", src.alphaMap.tex);
					geometry.shader.setSampler("m_buffer", FB1.tex);
					geometry.shader.setVector("col", col);

					renderer.setViewport(texView, FB0);
					renderer.drawLayer(geometry, 0, null);
					// Swapping after each draw keeps the texture being written distinct from the
					// one being sampled, since GL leaves reading and writing one texture in a
					// single pass undefined.
					HWFrameBuffer swap = FB1;
					FB1 = FB0;
					FB0 = swap;

				}
			}

			geometry.blend = BlendFunc.Normal;
		geometry.shader = modelShader;
		geometry.shader.setSampler("m_color",FB0.tex);

			renderer.setViewport(screenView, null);
			renderer.clearScreen(wnd, true);
			renderer.drawLayer(geometry, 0, null);

		}

		/// <summary>
		/// Uses whatever shader geometry currently holds and draws one premultiplied pass per
		/// visible light map of each visible layer, last layer first.
		/// </summary>
		public void oldRenderModel(HWLayer geometry, View3D texView, View3D screenView, HWRenderer renderer){

			Vector4 bg = lights[0].color;
			renderer.setViewport(screenView, null);
			renderer.clearScreen(bg, true);

			Vector4 amb = new Vector4(0.5f,0.5f,0.5f,1.0f);
			for (int i = 0; i<layers.Count;i++){
				Layer src = layers[layers.Count - i - 1];
				if (src.visible && src.opacity > 0.0f) {
					float val = src.brightness;
					// Falls by 0.25 per loop step: i = 0 gives 1.0, i = 2 gives 0.5, i = 5 gives
					// -0.25.
					bg.W = 1.0f - 0.25f * i;
					geometry.shader.setSampler("m_alpha", src.alphaMap.tex);
					geometry.shader.setVector("lightcol", new Vector4(0,0,0,1));
					geometry.shader.setVector("atmo", new Vector4(bg.Xyz*val, 1));

					geometry.blend = BlendFunc.PreAlpha;

					// Brightness 0.3 gives an ambient weight of 0.7.
					amb.W = 1.0f - val;
					geometry.shader.setVector("atmo", amb);

					// Starts at 1, so lightmaps[0] is never drawn here.
					for (int k = 1; k < src.lightmaps.Count; k++) {
						LightMap lm = src.lightmaps[k];
						if (lm.light.visible) {
							geometry.shader.setSampler("m_lightmap", lm.frameBuffer.tex);
							geometry.shader.setVector("lightcol", lm.light.color * (lm.light.visible ? 1 : 0));
							renderer.drawLayer(geometry, 0, null);
						}
					}
				}
			}
		}
	

		/// <summary>
		/// The fragment stage mixes the layer colour over the buffer by the value texture's red
		/// channel and writes alpha 1. With val 0.25, col (1,0,0) and buf (0,0,1), the output is
		/// (0.25, 0, 0.75, 1).
		/// </summary>
		public static HWShader getNewLayerShader(){
			if (layerShader1 != null) return layerShader1;

			var g = new HWShader();
			g.requireLayout("position", 3);
			g.requireLayout("vcolor", 4);
			g.requireLayout("vtexcoord", 2);
			g.VS("# version 330 core  ");
			g.VS("layout (location = 0) in vec3 position;    ");
			g.VS("layout (location = 1) in vec4 vcolor;    ");
			g.VS("layout (location = 2) in vec2 vtexcoord;    ");
			g.VS("uniform mat4 mvp;    ");
			g.VS("out vec4 color;    ");
			g.VS("out vec2 texcoord;    ");
			g.VS("out vec4 pos;    ");
			g.VS("void main(){    ");
			g.VS("    gl_Position = mvp * vec4(position, 1.0); ");
			g.VS("    color = vcolor; ");
			g.VS("    texcoord = vtexcoord; ");
			g.VS("    pos = vec4(position, 1.0); ");
			g.VS("}   ");
			g.FS("#version 330 core   ");
			g.FS("in vec4 color; ");
			g.FS("in vec2 texcoord; ");
			g.FS("in vec4 pos;    ");
			g.FS("uniform sampler2D m_buffer;");
			g.FS("uniform sampler2D m_value;");
			g.FS("uniform sampler2D m_alpha;");
			g.FS("uniform vec4 lightcol;");
			g.FS("uniform vec4 col;");
			g.FS("uniform vec4 atmo;");
			g.FS("uniform int mode;");
			g.FS("out vec4 FragColor; ");
			g.FS("void main(){    ");
			// Dividing by twice z maps a quad vertex at x = 30, z = 30 to 0.5. Here only y is then
			// shifted by 0.5, while the fixed layer shader shifts both x and y.
			g.FS("    float f=pos.z*2.0;");
			g.FS("    vec4 p=pos/f;");
			g.FS("");
			g.FS("    p.y+=0.5;");
			g.FS("    vec4 buf = texture(m_buffer, p.xy);");
			g.FS("    float val = texture(m_value, p.xy).r;");
			g.FS("    vec3 pre = col.rgb*val;");
			g.FS("    vec3 blend = col.rgb*val+buf.rgb*(1-val);");
			g.FS("    FragColor = vec4(blend,1);");
			g.FS("}   ");
			layerShader1 = g;
			return g;
		}

	    /// <summary>
	    /// Copies the composited texture to the screen; fragments with alpha below 0.01 are
	    /// dropped, leaving the clear colour visible.
	    /// </summary>
	    public static HWShader getModelShader()
	    {

	        if (modelShader != null) return modelShader;

	        var g = new HWShader();
	        g.requireLayout("position", 3);
	        g.requireLayout("vcolor", 4);
	        g.requireLayout("vtexcoord", 2);
	        g.VS("# version 330 core  ");
	        g.VS("layout (location = 0) in vec3 position;    ");
	        g.VS("layout (location = 1) in vec4 vcolor;    ");
	        g.VS("layout (location = 2) in vec2 vtexcoord;    ");
	        g.VS("uniform mat4 mvp;    ");
	        g.VS("out vec4 color;    ");
	        g.VS("out vec2 texcoord;    ");
	        g.VS("out vec4 pos;    ");
	        g.VS("void main(){    ");
	        g.VS("    gl_Position = mvp * vec4(position, 1.0); ");
	        g.VS("    color = vcolor; ");
	        g.VS("    texcoord = vtexcoord; ");
	        g.VS("    pos = vec4(position, 1.0); ");
	        g.VS("}   ");
	        g.FS("#version 330 core   ");
	        g.FS("in vec4 color; ");
	        g.FS("in vec2 texcoord; ");
	        g.FS("in vec4 pos;    ");
	        g.FS("uniform sampler2D m_color;");
	        g.FS("uniform vec4 lightcol;");
	        g.FS("uniform vec4 col;");
	        g.FS("uniform vec4 atmo;");
	        g.FS("out vec4 FragColor; ");
	        g.FS("void main(){    ");
	        g.FS("    float f=pos.z*2.0;");
	        g.FS("    vec4 p=pos/f;");
	        g.FS("");
	        g.FS("    p.y+=0.5;");
	        g.FS("    vec4 col = texture(m_color, p.xy);");
					g.FS("    if(col.a<0.01)discard;");
					g.FS("    FragColor = col;");
	        g.FS("}   ");
	        modelShader = g;
	        return g;
	    }

		/// <summary>
		/// Starts Dst at the opaque background and calls renderLayer for slots 0 to 7 in order,
		/// each folding one premultiplied layer colour into Dst by its mode; the result is written
		/// without a gamma step.
		/// </summary>
		public static HWShader getFixedLayerShader(){
			if (fixedLayerShader1 != null) return fixedLayerShader1;

			var g = new HWShader ();
			g.requireLayout ("position", 3);
			g.requireLayout ("vcolor", 4);
			g.requireLayout ("vtexcoord", 2);
			g.VS ("# version 330 core  ");
			g.VS ("layout (location = 0) in vec3 position;    ");
			g.VS ("layout (location = 1) in vec4 vcolor;    ");
			g.VS ("layout (location = 2) in vec2 vtexcoord;    ");
			g.VS ("uniform mat4 mvp;    ");
			g.VS ("out vec4 color;    ");
			g.VS ("out vec2 texcoord;    ");
			g.VS ("out vec4 pos;    ");
			g.VS ("void main(){    ");
			g.VS ("    gl_Position = mvp * vec4(position, 1.0); ");
			g.VS ("    color = vcolor; ");
			g.VS ("    texcoord = vtexcoord; ");
			g.VS ("    pos = vec4(position, 1.0); ");
			g.VS ("}   ");
			g.FS ("#version 330 core   ");
			g.FS ("in vec4 color; ");
			g.FS ("in vec2 texcoord; ");
			g.FS ("in vec4 pos;    ");

			g.FS ("uniform vec4 bg;");
			g.FS ("uniform vec4 gamma;");

			g.FS ("uniform sampler2D val0, val1, val2, val3, val4, val5, val6, val7;");
			g.FS ("uniform vec4 tint0, tint1, tint2, tint3, tint4, tint5, tint6, tint7;");

			g.FS ("uniform int mode0, mode1, mode2, mode3, mode4, mode5, mode6, mode7;");

			g.FS ("out vec4 FragColor; ");

					// Src is premultiplied: blend is the standard over operator. With Src
					// (0.5,0,0,0.5) over Dst (0,0,1,1), the result is (0.5,0,0.5,1). add keeps
					// Dst's alpha, and mul with Src.a 0 leaves Dst unchanged.
					g.FS("    #define colLayer(tint,map,pos) vec4(tint.rgb,texture(map, pos.xy).r)");
					g.FS("    #define rgbLayer(map,pos) texture(map, pos.xy)");
					g.FS("    #define blend(Src,Dst) (Src+Dst*(1-Src.a))");
					g.FS("    #define screen(Src,Dst) (Src+Dst*(1-Src))");
					g.FS("    #define mul(Src,Dst) (Dst*(1-Src.a+Src))");
					g.FS("    #define add(Src,Dst) (Dst+vec4(Src.rgb,0))");
			g.FS ("    #define inv(Src,Dst) (blend(vec4((1-Dst.rgb)*Src.a,Src.a),Dst))");
			g.FS ("    #define lum(Src,Dst) (blend(vec4(grey(Dst.rgb)*Src.a,Src.a),Dst))");
			g.FS ("    #define map(Src,Dst,shift) (blend(vec4(colMap(Dst.rgb, shift.rgb)*Src.a,Src.a),Dst))");

			// Global state that renderLayer overwrites, which is how the eight slots build on one
			// another.
			g.FS ("    vec4 Dst=vec4(bg.rgb,1);");
			g.FS ("    float alpha;");
			g.FS ("    vec4 Src;");
			g.FS ("");

			g.FS ("");
			// Raises the colour to gamma, takes a weighted channel sum and returns it to 1/gamma.r
			// as grey. With gamma 1, white gives 0.29 + 0.65 + 0.1 = 1.04.
			g.FS ("vec3 grey(vec3 col){   ");
			g.FS ("     col=pow(col,vec3(gamma.rgb));");
			g.FS ("     float h=col.r*0.29+col.g*0.65+col.b*0.1;");
			g.FS ("     h=pow(h,1/gamma.r);");
			g.FS ("     //vec3 a = 12.92 * col;");
			g.FS ("");
			g.FS ("     //vec3 c = step(vec3(0.0031308), col)");
			g.FS ("     return vec3(h,h,h);");
			g.FS ("}   ");
			// shift.r * 2 - 1 maps 0..1 onto -1..1, which is added to red and subtracted from blue
			// of the grey. Shift 0.75 and grey 0.4 give (0.9, 0.4, -0.1), clamped to (0.9, 0.4,
			// 0).
			g.FS ("vec3 colMap(vec3 col, vec3 shift){   ");
			g.FS ("     vec3 hue = grey(col);");
			g.FS ("     vec3 res=vec3(hue.r+(shift.r*2-1),hue.g,hue.b-(shift.r*2-1));");
			g.FS ("     return clamp(res,0,1);");
			g.FS ("}   ");
			// Premultiplied layer colour: tint (1,0,0,1) with a texel red of 0.5 gives (0.5, 0, 0,
			// 0.5).
			g.FS ("vec4 colChn(vec4 tint, sampler2D map, vec4 pos){   ");
			g.FS ("     float a = texture(map, pos.xy).r*tint.a; ");
			g.FS ("     return vec4(tint.rgb*a,a);");
			g.FS ("}   ");

					// Ids 0 to 4 select blend, screen, multiply, add and colour map; any other id
					// matches no case and leaves Dst as it was. Mode 4 passes the tint as the
					// shift, so its red channel sets the hue offset.
					g.FS("void renderLayer(int mode, vec4 tint, sampler2D val, vec4 p){   ");
					g.FS("     switch(mode){");
					g.FS("         case 0: Dst=blend(colChn(tint,val,p), Dst); break;");
					g.FS("         case 1: Dst=screen(colChn(tint,val,p), Dst); break;");
					g.FS("         case 2: Dst=mul(colChn(tint,val,p), Dst); break;");
					g.FS("         case 3: Dst=add(colChn(tint,val,p), Dst); break;");
					g.FS("         case 4: Dst=map(colChn(tint,val,p), Dst, tint); break;");
					g.FS("         }");
					g.FS("}   ");
			g.FS ("void main(){    ");

			g.FS ("    float f=pos.z*2.0;");
			g.FS ("    vec4 p=pos/f;");
			g.FS ("");
			g.FS ("    p.xy+=0.5;");

					g.FS("    renderLayer(mode0, tint0, val0, p);");
					g.FS("    renderLayer(mode1, tint1, val1, p);");
					g.FS("    renderLayer(mode2, tint2, val2, p);");
					g.FS("    renderLayer(mode3, tint3, val3, p);");
					g.FS("    renderLayer(mode4, tint4, val4, p);");
					g.FS("    renderLayer(mode5, tint5, val5, p);");
					g.FS("    renderLayer(mode6, tint6, val6, p);");
					g.FS("    renderLayer(mode7, tint7, val7, p);");
					// Dst's alpha stays 1 under every mode, because it starts at 1 and each macro
					// keeps it there.
					g.FS ("    FragColor = Dst;//pow(Dst,1/gamma);");

			g.FS ("}   ");
			fixedLayerShader1 = g;

			return g;
		}

		/// <summary>
		/// Used for planeGfx and the fixed-blend path. It samples the mask and light map at the
		/// quad's canvas position and limits light coverage by the mask. All four colour-map
		/// getters read and write colorShader, so whichever runs first decides what the others
		/// return.
		/// </summary>
		public static HWShader getColormapShader(){
			if (colorShader != null) return colorShader;

			var g = new HWShader();
			g.requireLayout("position", 3);
			g.requireLayout("vcolor", 4);
			g.requireLayout("vtexcoord", 2);
			g.VS("# version 330 core  ");
			g.VS("layout (location = 0) in vec3 position;    ");
			g.VS("layout (location = 1) in vec4 vcolor;    ");
			g.VS("layout (location = 2) in vec2 vtexcoord;    ");
			g.VS("uniform mat4 mvp;    ");
			g.VS("out vec4 color;    ");
			g.VS("out vec2 texcoord;    ");
			g.VS("out vec4 pos;    ");
			g.VS("void main(){    ");
			g.VS("    gl_Position = mvp * vec4(position, 1.0); ");
			g.VS("    color = vcolor; ");
			g.VS("    texcoord = vtexcoord; ");
			g.VS("    pos = vec4(position, 1.0); ");
			g.VS("}   ");
			g.FS("#version 330 core   ");
			g.FS("in vec4 color; ");
			g.FS("in vec2 texcoord; ");
			g.FS("in vec4 pos;    ");
			g.FS("uniform sampler2D m_alpha;");
			g.FS("uniform sampler2D m_lightmap;");
			g.FS("uniform vec4 lightcol;");
			g.FS("uniform vec4 atmo;");
			g.FS("uniform vec4 neutral;");
			g.FS("out vec4 FragColor; ");
			g.FS("void main(){    ");
			g.FS("    float f=pos.z*2.0;");
			g.FS("    vec4 p=pos/f;");
			g.FS("");
			g.FS("    p.y+=0.5;");
			g.FS("    float alpha = texture(m_alpha, p.xy).r;");
			g.FS("    float light = texture(m_lightmap, p.xy).r;");
			g.FS("    vec3 col=light*lightcol.xyz;");
			g.FS("    col=(col+atmo.xyz)*(atmo.w);");
			g.FS("    col=lightcol.xyz*light;");
			// Light 0.8 under a mask of 0.3 gives coverage 0.3.
			g.FS("    light=min(light,alpha);");
			// With neutral white, lightcol (0.5,0.5,0.5) and light 1, the output is grey 0.5; with
			// light 0 it is white, which multiply leaves unchanged.
			g.FS("    if(neutral.a>0.5)FragColor = vec4(lightcol.rgb*light + neutral.rgb*(1-light),1);");
			g.FS("    else FragColor = vec4(lightcol.rgb,light);");
			g.FS("}   ");
			colorShader = g;
			return g;
		}

		/// <summary>
		/// Sums three light colours, each weighted by the red channel of its own texture, and takes
		/// alpha from the mask's red channel times tint.a.
		/// </summary>
		public static HWShader xxxgetColormapShader(){
			if (colorShader != null) return colorShader;

			var g = new HWShader();
			g.requireLayout("position", 3);
			g.requireLayout("vcolor", 4);
			g.requireLayout("vtexcoord", 2);
			g.VS("# version 330 core  ");
			g.VS("layout (location = 0) in vec3 position;    ");
			g.VS("layout (location = 1) in vec4 vcolor;    ");
			g.VS("layout (location = 2) in vec2 vtexcoord;    ");
			g.VS("uniform mat4 mvp;    ");
			g.VS("out vec4 color;    ");
			g.VS("out vec2 texcoord;    ");
			g.VS("out vec4 pos;    ");
			g.VS("void main(){    ");
			g.VS("    gl_Position = mvp * vec4(position, 1.0); ");
			g.VS("    color = vcolor; ");
			g.VS("    texcoord = vtexcoord; ");
			g.VS("    pos = vec4(position, 1.0); ");
			g.VS("}   ");
			g.FS("#version 330 core   ");
			g.FS("in vec4 color; ");
			g.FS("in vec2 texcoord; ");
			g.FS("in vec4 pos;    ");
			g.FS("uniform sampler2D m_alpha;");
			g.FS("uniform sampler2D m_red;");
			g.FS("uniform sampler2D m_grn;");
			g.FS("uniform sampler2D m_blu;");
			g.FS("uniform vec4 tint;");
			g.FS("uniform vec4 tint2;");
			g.FS("uniform vec4 l0;");
			g.FS("uniform vec4 l1;");
			g.FS("uniform vec4 l2;");
			g.FS("out vec4 FragColor; ");
			g.FS("void main(){    ");
			g.FS("    float f=pos.z*2.0;");
			g.FS("    vec4 p=pos/f;");
			g.FS("");
			g.FS("    p.y+=0.5;");
			g.FS("    float ch_a = texture(m_alpha, p.xy).r;");
			g.FS("    float ch_l0 = texture(m_red, p.xy).r;");
			g.FS("    float ch_l1 = texture(m_grn, p.xy).r;");
			g.FS("    float ch_l2 = texture(m_blu, p.xy).r;");
			g.FS("    vec3 col=ch_l0*l0.xyz + ch_l1*l1.xyz + ch_l2*l2.xyz;");
			g.FS("    FragColor = vec4(col,ch_a*tint.a);");
			g.FS("}   ");
			colorShader = g;
			return g;
		}
		/// <summary>
		/// Every fragment is written as opaque white (1,1,1,1).
		/// </summary>
		public static HWShader xxgetColormapShader01(){
			if (colorShader != null) return colorShader;

			var g = new HWShader();
			g.requireLayout("position", 3);
			g.requireLayout("vcolor", 4);
			g.requireLayout("vtexcoord", 2);
			g.VS("# version 330 core  ");
			g.VS("layout (location = 0) in vec3 position;    ");
			g.VS("layout (location = 1) in vec4 vcolor;    ");
			g.VS("layout (location = 2) in vec2 vtexcoord;    ");
			g.VS("uniform mat4 mvp;    ");
			g.VS("out vec4 color;    ");
			g.VS("out vec2 texcoord;    ");
			g.VS("void main(){    ");
			g.VS("    gl_Position = mvp * vec4(position, 1.0); ");
			g.VS("    color = vcolor; ");
			g.VS("    texcoord = vtexcoord; ");
			g.VS("}   ");
			g.FS("#version 330 core   ");
			g.FS("in vec4 color; ");
			g.FS("in vec2 texcoord; ");
			g.FS("uniform sampler2D m_alpha;");
			g.FS("uniform vec4 tint;");
			g.FS("uniform vec4 tint2;");
			g.FS("out vec4 FragColor; ");
			g.FS("void main(){    ");
			g.FS("    vec4 tex = vec4(1,1,1,1);");
			g.FS("    float temp=tint.r;");
			g.FS("    float shift=tint2.r;");
			g.FS("    float atemp=abs(temp);");
			g.FS("    float ashift=abs(shift);");
			g.FS("    float value=tex.r;");
			g.FS("    float alpha=tex.g;");
			g.FS("    float line=tex.b*tint.x;");
			g.FS("    float v0=1-tint.y;");
			g.FS("    float v1=tint.y;");
			g.FS("    value=value*tint.z*v0+v1;");
			g.FS("    float hue=value*(1+atemp*2+ashift*2)-atemp-ashift;");
			g.FS("    float sk0=1-line;");
			g.FS("    vec3 sketchTint=vec3(0,0,1);");
			g.FS("    vec3 result=vec3(hue+temp-shift,hue+shift,hue-temp-shift)*sk0+sketchTint*line;");
			g.FS("    //vec4 col=vec4(value*sk0,value*sk0,value*sk0+line,max(alpha,line));");
			g.FS("    FragColor = vec4(1,1,1,1);//result.xyz, max(alpha,line)*tint.w);");
			g.FS("}   ");
			colorShader = g;
			return g;
		}

		/// <summary>
		/// ptex holds the mask value only in its g channel, so the r, b and a weights are zero and
		/// col is black. The output is black with alpha equal to mask red times tint.a.
		/// </summary>
		public static HWShader xxgetColormapShader(){
			if (colorShader != null) return colorShader;

			var g = new HWShader();
			g.requireLayout("position", 3);
			g.requireLayout("vcolor", 4);
			g.requireLayout("vtexcoord", 2);
			g.VS("# version 330 core  ");
			g.VS("layout (location = 0) in vec3 position;    ");
			g.VS("layout (location = 1) in vec4 vcolor;    ");
			g.VS("layout (location = 2) in vec2 vtexcoord;    ");
			g.VS("uniform mat4 mvp;    ");
			g.VS("out vec4 color;    ");
			g.VS("out vec2 texcoord;    ");
			g.VS("out vec4 pos;    ");
			g.VS("void main(){    ");
			g.VS("    gl_Position = mvp * vec4(position, 1.0); ");
			g.VS("    color = vcolor; ");
			g.VS("    texcoord = vtexcoord; ");
			g.VS("    pos = vec4(position, 1.0); ");
			g.VS("}   ");
			g.FS("#version 330 core   ");
			g.FS("in vec4 color; ");
			g.FS("in vec2 texcoord; ");
			g.FS("in vec4 pos;    ");
			g.FS("uniform sampler2D m_alpha;");
			g.FS("uniform vec4 tint;");
			g.FS("uniform vec4 tint2;");
			g.FS("uniform vec4 l0;");
			g.FS("uniform vec4 l1;");
			g.FS("uniform vec4 l2;");
			g.FS("out vec4 FragColor; ");
			g.FS("void main(){    ");
			g.FS("    vec4 tex = vec4(1,1,1,1);//texture(m_alpha, texcoord).r");
			g.FS("    float temp=tint.r;");
			g.FS("    float shift=tint2.r;");
			g.FS("    float atemp=abs(temp);");
			g.FS("    float ashift=abs(shift);");
			g.FS("    float value=tex.r;");
			g.FS("    float alpha=tex.g;");
			g.FS("    float line=tex.b*tint.x;");
			g.FS("    float v0=1-tint.y;");
			g.FS("    float v1=tint.y;");
			g.FS("    value=value*tint.z*v0+v1;");
			g.FS("    float hue=value*(1+atemp*2+ashift*2)-atemp-ashift;");
			g.FS("    float sk0=1-line;");
			g.FS("    vec3 sketchTint=vec3(0,0,1);");
			g.FS("    vec3 result=vec3(hue+temp-shift,hue+shift,hue-temp-shift)*sk0+sketchTint*line;");
			g.FS("    //vec4 col=vec4(value*sk0,value*sk0,value*sk0+line,max(alpha,line));");
			g.FS("    //FragColor = vec4(result.xyz, max(alpha,line)*tint.w);");
			g.FS("    float f=pos.z*2.0;");
			g.FS("    vec4 p=pos/f;");
			g.FS("");
			g.FS("    p.y+=0.5;");
			g.FS("    vec4 ptex = vec4(0,texture(m_alpha, p.xy).r,0,0);//texture(m_alpha, p.xy);");
			g.FS("    vec3 col=ptex.rrr*l0.xyz+ptex.bbb*l1.xyz+ptex.aaa*l2.xyz;");
			g.FS("    FragColor = vec4(col,ptex.g*tint.a);");
			g.FS("}   ");
			colorShader = g;
			return g;
		}
	}

}
