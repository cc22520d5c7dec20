/*
 * Sets up a sprite test scene: a single cross sprite drawn with a custom shader, a free-flying
 * camera and two projected text labels. mainloop steers the camera from six-axis input each frame,
 * and holding Space pins it to its current distance from the origin along the view direction.
 * render pushes the sampler and eye uniforms before drawing, then rebuilds the labels every frame.
 * The small generic collection at the top creates items through the parameterless constructor that
 * its new() constraint requires.
 */
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.move;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Input;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;

namespace OTK3._apps
{
    /// <summary>
    /// Plain item holder whose seed is set through the constructor; gx and gy start at 0.
    /// </summary>
    class ITM
    {
        public uint seed = 0;
        public int gx = 0;
        public int gy = 0;

        public ITM(uint seed)
        {
            this.seed = seed;
        }
    }

    class myITM : ITM
    {
        public myITM() : base(0) { }

        public myITM(uint seed) : base(seed) { }
    }

    /// <summary>
    /// The new() constraint is what lets fill construct a T; fill adds one item with seed 124 per
    /// call, so repeated calls add repeated items.
    /// </summary>
    class COLL<T> where T : ITM,new()
    {
        public COLL()
        {
            
        }

        public void fill()
        {
            T itm = new T();
            itm.seed = 124;
            list.Add(itm);
        }

        public List<T> list = new List<T>();

    }


    class App00_test : App
    {
        HWLayer gfxSprite = new HWLayer(FillMode.Faces, BlendFunc.Normal);
       

        GuiRenderer gfxLabels = new GuiRenderer();

        HWTexture tex2 = new HWTexture(paths.ress + "elite/celestials.png", 4, false);
        HWTexture tex = new HWTexture(paths.ress + "devtex.png", 4, false);

        View3D view = new View3D(90, 0.01f, 10000);
        View3D labelView = new View3D(0, 0.01f, 10000);
        System3D cam = new System3D(0, 0, -2);
        System3D mdl = new System3D(0, 0, 0);

        Steer steer = new Steer(InputType.SIXDOF);

        Layout layout = new Layout(24);

        public App00_test()
        {
            title = "sprite evaluation";

           


            // Additive blending with depth testing off means overlapping sprite quads brighten
            // each other regardless of draw order.
            gfxSprite.blend = BlendFunc.Add;
            gfxSprite.shader = getSpriteShader();
            gfxSprite.depthTest = false;
            gfxSprite.color(1, 1, 1, 1);
            gfxSprite.drawCrossSprite(new System3D(0, 0, 0), 1, 1, 1, 0, 0, 1);
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            Rect rpos = new Rect(100, 100, 800, 600);
            // The 3D view always uses a fixed 800x600 area at (100,100), whatever the window size
            // passed in.
            view.resize(rpos, cam);
            labelView.resize(rpos);
            steer.update(input);
            cam.steer(steer.rotations * 0.3f);
            cam.move(steer.moves * 0.001f);

            // Damps steering by the factor 0.9 on two axes and 1 on the third, so rotation and
            // motion decay while that one input is kept.
            steer.dim(0.9f, 0.9f, 1);

            Vector4 oOri = new Vector4(0, 0, 0, 1);
             Vector3 dist = (cam.Pos.Xyz-oOri.Xyz) ;

            if (input.keys[Key.Space])
            {
                // Keeps the camera's distance to the origin but moves it back along its own
                // direction. From (0,0,-2) looking along +Z it stays at (0,0,-2); after turning,
                // it swings round to face the origin again.
                cam.Pos = new Vector4(oOri.Xyz - (cam.Dir * dist.Length), 1);
            }

        }


        public override void render(HWRenderer renderer)
        {
            renderer.clearScreen(0);


            renderer.setViewport(view);
            // The sampler and eye uniforms are set right before drawing because the fragment
            // shader reads both.
            gfxSprite.shader.setSampler("diffuse", tex);
            gfxSprite.shader.setVector("eye", cam.Pos);
            renderer.drawLayer(gfxSprite);

            gfxLabels.clear();
            gfxLabels.writeText3D(view, new Vector4(0,0,0,1), "origin",view.viewport,"h1");
            gfxLabels.writeText3D(view, new Vector4(.5f, .5f, 0, 1), "0.5/0.5/0", view.viewport,"");
            // Labels are projected through the 3D view but rendered with a separate view resized
            // to the full window.
            labelView.resize(viewport);
            gfxLabels.render(labelView, renderer);
        }

        /// <summary>
        /// The requireLayout calls register attributes in the same order as layout locations 0-3 in
        /// the vertex shader.
        /// </summary>
        public HWShader getSpriteShader()
        {
            HWShader noShader = new HWShader();
            HWShader sh = new HWShader();
            sh.requireLayout("position", 3);
            sh.requireLayout("vcolor", 4);
            sh.requireLayout("vtexcoord", 2);
            // The normal is registered with 3 components, matching the vertex shader's vec3 vnormal.
            sh.requireLayout("vnormal", 3);

            sh.VS("# version 330 core  ");
            sh.VS("layout (location = 0) in vec3 position;    ");
            sh.VS("layout (location = 1) in vec4 vcolor;    ");
            sh.VS("layout (location = 2) in vec2 vtexcoord;    ");
            sh.VS("layout (location = 3) in vec3 vnormal;    ");
            sh.VS("uniform mat4 mvp;    ");
            sh.VS("out vec4 color;    ");
            sh.VS("out vec2 texcoord;    ");
            sh.VS("out vec3 normal;    ");
            sh.VS("out vec3 diff;    ");
            sh.VS("void main(){    ");
            sh.VS("    vec4 p = mvp * vec4(position, 1.0); ");
            sh.VS("    gl_Position = p; ");
            // The object-space position is passed on so the fragment shader can compute the
            // direction from the eye.
            sh.VS("    diff = position.xyz; ");
            sh.VS("    color = vcolor; ");
            sh.VS("    texcoord = vtexcoord; ");
            sh.VS("    normal = vnormal; ");
            sh.VS("}   ");

            sh.FS("#version 330 core   ");
            sh.FS("in vec4 color; ");
            sh.FS("in vec2 texcoord; ");
            sh.FS("in vec3 normal; ");
            sh.FS("in vec3 diff; ");
            sh.FS("uniform sampler2D diffuse;");
            sh.FS("uniform vec4 eye;");
            sh.FS("out vec4 FragColor; ");
            sh.FS("void main(){    ");
            sh.FS("    vec4 col = texture(diffuse, texcoord)*color;");
            sh.FS("    vec3 df = normalize(diff-eye.xyz);");
            // Brightness is the cube of the absolute cosine between view ray and normal. A cosine
            // of 0.5 gives 0.125, so faces seen edge-on fade out, and the abs makes front and back
            // look the same.
            sh.FS("    float d=pow(abs(dot(df, normal)),3);");
            sh.FS("    FragColor = col * vec4(d,d,d,1);");
            sh.FS("}   ");
            return sh;
        }
    }
}
