using System;
using System.Collections.Generic;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using OTK3.layout;
using OTK3.sdf;
using OTK3._main;
using OTK3.basic;

namespace OTK3._apps
{
    /// <summary>
    /// Stamps a textured brush at random positions into an offscreen 1024x1024 texture, then shows
    /// that texture on a quad in a perspective view.
    /// </summary>
    class App10_Procedural : App
    {

        HWLayer screenQuad = new HWLayer(FillMode.Faces);
        View3D view = new View3D(90, 0.01f, 10000f);
        HWShader brushShader;
        HWTexture heightfield;
        HWFrameBuffer buffer;
        View3D hfView = new View3D(-1f, 0.01f, 10000f);
        HWLayer brush = new HWLayer(FillMode.Faces);
        System3D cam = new System3D(0, 0, -256);
        System3D tcam = new System3D(0, 0, -256);

        HWTexture tex = new HWTexture(paths.ress + "brushes/cloud4.png");
        Vector4 gry  = new Vector4(0.5f,0.5f,0.5f,1);
        Vector4 wht = new Vector4(1, 1, 1, 1);
        Vector4 blk = new Vector4(0, 0, 0, 1);
        
        List<System3D> stamps = new List<System3D>();
        Random rnd = new Random();
        public App10_Procedural()
        {
            initBrushShader();
            heightfield = new HWTexture(1024, 1024);
            buffer = new HWFrameBuffer(heightfield);
            
            brush.shader = brushShader;
            brush.shader.setSampler("diffuse", tex);
            brush.color(1.1f, 0.1f, 0.1f, 0.1f);
            // The quad covers the whole 1024 heightfield, so every stamp can reach any part of the
            // canvas once rotated and moved.
            brush.drawTexQuad(new System3D(0, 0, 0), 1024, 1024, new Vector4(1f, 1f, 1f, 1f*0.1f));
            brush.blend = BlendFunc.Normal;
            brush.depthTest = false;

            screenQuad.color(1, 1, 1, 1);
            screenQuad.shader.setSampler("diffuse", heightfield);
            screenQuad.drawTexQuad(256, 256);


            generate();
        }

        /// <summary>
        /// 50 stamps, each moved by up to half of sd (±512) on x and y and turned by a random angle
        /// around z; replaces the previous set.
        /// </summary>
        private void generate()
        {
            stamps.Clear();
            float sd = 1024;
            for (int i = 0; i < 50; i++)
            {
                System3D sys = new System3D(0, 0, 0);
                sys.move((float)(rnd.NextDouble() - 0.5) * sd, (float)(rnd.NextDouble() - 0.5) * sd, 0);
                sys.steer(0, 0, (float)rnd.NextDouble() * 360);
                stamps.Add(sys);
                
            }
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            if (input.mClick)
            {
                generate();
            }
        }

        public override void render(HWRenderer renderer)
        {
            // ---------------------------------------------- UPDATE THE SCREEN TEXTURE

            brush.shader.setSampler("diffuse", tex);
            // The brush samples the heightfield it is rendering into, so each stamp blends against
            // the canvas as it is bound for the draw.
            brush.shader.setSampler("canvas", heightfield);


            // base view
            float viewportBottom = viewport.Height + viewport.Y;
            // Places the offscreen viewport against the bottom of the window's extent, sized to
            // the texture so one pixel maps to one texel.
            Rect newvp = new Rect(0, viewportBottom - heightfield.th, heightfield.tw, heightfield.th);
  
            hfView.resize(newvp);
            

            renderer.setViewport(hfView, buffer);

            // set GL-buffer to background black
            renderer.clearScreen(blk);

            // draw scene to texture
            Random rnd = new Random();
            for (int i = 0; i < stamps.Count; i++)
            {
                System3D sys = stamps[i];
                // Stamps are drawn in list order; because each fragment depends on the canvas,
                // changing the order changes the result. The barrier lets each stamp read what the
                // previous ones wrote to the canvas it draws into.
                GL.TextureBarrier();
                renderer.drawLayer(brush, 0, sys);
            }


            // ---------------------------------------------- DRAW TO SCREEN

            // create perspective view
            view.resize(viewport, cam);

            // Passing null goes back to the screen target after the offscreen pass.
            renderer.setViewport(view, null);

            // draw something
            renderer.clearScreen(wht);

            screenQuad.shader.setSampler("diffuse", heightfield);
            renderer.drawLayer(screenQuad);

        }
        public void initBrushShader()
        {

            HWShader newshad = new HWShader();

            newshad = new HWShader();
            newshad.requireLayout("position", 3);
            newshad.requireLayout("vcolor", 4);
            newshad.requireLayout("vtexcoord", 2);

            newshad.VS("# version 330 core  ");
            newshad.VS("layout (location = 0) in vec3 position;    ");
            newshad.VS("layout (location = 1) in vec4 vcolor;    ");
            newshad.VS("layout (location = 2) in vec2 vtexcoord;    ");
            newshad.VS("uniform mat4 mvp;    ");
            newshad.VS("out vec4 color;    ");
            newshad.VS("out vec2 texcoord;    ");
            newshad.VS("out vec2 ctexcoord;    ");

            newshad.VS("void main(){    ");
            newshad.VS("    gl_Position = mvp * vec4(position, 1.0); ");
            newshad.VS("    color = vcolor; ");
            newshad.VS("    texcoord = vtexcoord; ");
            // Maps clip-space xy from -1..1 to 0..1 so the canvas is looked up at the fragment's
            // own position; this holds only with an orthographic projection where w is 1.
            newshad.VS("    ctexcoord = vec2(gl_Position.xy*0.5+0.5); ");
            newshad.VS("}   ");

            newshad.FS("#version 330 core   ");
            newshad.FS("in vec4 color; ");
            newshad.FS("in vec2 texcoord; ");
            newshad.FS("in vec2 ctexcoord; ");
            newshad.FS("uniform sampler2D canvas;");
            newshad.FS("uniform sampler2D diffuse;");
            newshad.FS("uniform vec4 tint;");
            newshad.FS("out vec4 FragColor; ");

            newshad.FS("void main(){    ");
            newshad.FS("    vec4 cnv = texture(canvas, ctexcoord);");
            newshad.FS("    vec4 tex = texture(diffuse, texcoord);");
            // Absolute difference of the dimmed brush and canvas, so overlapping stamps fold
            // values back rather than saturating.
            newshad.FS("    FragColor = vec4(abs(tex.xyz*0.9-cnv.xyz),1);");

            newshad.FS("}   ");

            this.brushShader = newshad;
        }
    }
    class objQuad
    {
        public List<int> verts = new List<int>();
        public List<int> uvs = new List<int>();
        public List<int> normals = new List<int>();
    }
   
}
