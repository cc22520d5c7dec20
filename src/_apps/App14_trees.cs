using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.mesh;
using OTK3.move;
using OpenTK;
using OpenTK.Input;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace OTK3._apps {
    class App14_trees : App {
        #region init

        private GridPlane grid = new GridPlane();
        private System3D cam = new System3D(0, 0, -10);
        private System3D mdl = new System3D(0, 0, 0);
        private Steer steer = new Steer(InputType.SIXDOF);

        private bool dolly;
        private CultureInfo ci = new CultureInfo("en-US");
        private int foliageId = 5;
        private float size = 3;
        private float uvscale = 0.7f;

        private Layout layout = new Layout(24);
        
        private View3D sceneView = new View3D(110, 0.01f, 10000);

        private HWLayer gfx = new HWLayer(FillMode.Faces, BlendFunc.Normal);

        List<Vector4> vertices = new List<Vector4>();
        List<Vector4> normals = new List<Vector4>();
        List<objQuad> quads = new List<objQuad>();
        List<HWTexture> foliages = new List<HWTexture>();
        void loadTex(string filename) {
            HWTexture htex = new HWTexture(paths.ress + "trees/"+filename, 4, false);
            foliages.Add(htex);
        }
        void importObj() {
            string[] aa = File.ReadAllLines(paths.ress + "trees/treemesh3.obj");
            foreach (string line in aa) {
                string[] vals = line.Split(' ');
                switch (vals[0]) {
                    case "o":
                        Console.WriteLine("new Object "+vals[1]);
                        continue;
                    case "v":
                        vertices.Add(readVector(vals));
                        continue;
                    case "vn":
                        normals.Add(readVector(vals));
                        continue;
                    case "f":
                        quads.Add(readQuad(vals));
                        continue;
                    default:
                        continue;
                }
            }
            Console.WriteLine(vertices.Count);
            Console.WriteLine(normals.Count);
            Console.WriteLine("done.");
            return;

        }
        Vector4 readVector(string[] vals) {
            Vector4 vec = new Vector4(0, 0, 0, 1);
            if (vals.Length > 1) vec.X = float.Parse(vals[1], ci);
            if (vals.Length > 2) vec.Y = float.Parse(vals[2], ci);
            if (vals.Length > 3) vec.Z = float.Parse(vals[3], ci);
            return vec;
        }
        objQuad readQuad(string[] vals) {
            objQuad quad = new objQuad();
            for (int i = 1; i < vals.Length; i++) {
                string[] valuestrs = vals[i].Split('/');
                int vec = 0;
                int uvec = 0;
                int nvec = 0;
                if (valuestrs.Length > 0) Int32.TryParse(valuestrs[0], out vec);
                if (valuestrs.Length > 1) Int32.TryParse(valuestrs[1], out uvec);
                if (valuestrs.Length > 2) Int32.TryParse(valuestrs[2], out nvec);
                quad.verts.Add(vec-1);
                quad.uvs.Add(uvec-1);
                quad.normals.Add(nvec-1);
            }
            return quad;

        }
        public App14_trees() {
            title = "foliage shader";
            gfx.shader = getFoliageShader();
            gfx.blend = BlendFunc.Normal;

            loadTex("foliage00.png");
            loadTex("foliage01.png");
            loadTex("foliage02.png");
            loadTex("foliage03.png");
            loadTex("foliage04.png");
            loadTex("foliage05.png");
            loadTex("foliage06.png");
            loadTex("foliage07.png");

            gfx.shader.setSampler("diffuse",foliages[0]);


            
            importObj();

            for (int i = 0; i < quads.Count; i++) {
                objQuad q = quads[i];
                if (q.verts.Count == 4) {
                    int va = q.verts[0];
                    int vb = q.verts[1];
                    int vc = q.verts[2];
                    int vd = q.verts[3];
                    gfx.writeData("vtexcoord", new float[] { 0, 0, 1, 0, 1, 1, 0, 1 });
                    gfx.writeData("vnormal", new Vector4[] { normals[q.normals[0]], normals[q.normals[1]], normals[q.normals[2]], normals[q.normals[3]] });
                    gfx.writeQuad(vertices[va], vertices[vb], vertices[vc], vertices[vd]);
                }
            }

        }
        #endregion
        public override void mainloop(Rect viewport, InputData input) {
            layout.clear(viewport);
            layout.divideH("", "tools:frame------|main:canvas.", 40, 0, 0);
            layout.divideV("tools", "dolly:button-|size:hSlider-|uvscale:hSlider-|-|foliage*"+foliages.Count+":foliage-|.", 2, 0, 0);

            layout.processSurface(input, null, true);
            for (int i = 0; i < layout.spots.Count; i++) {
                Hotspot spot = layout.spots[i];
                if (spot.name == "size") size = spot.hSlider(size, 0, 5, spot.name);
                if (spot.name == "uvscale") uvscale = spot.hSlider(uvscale, 0.1f, 1, spot.name);
                if (spot.name == "dolly") dolly = spot.checkbox(dolly, "button");
                if (spot.type == "foliage") foliageId = spot.option(foliageId, "button");

                if(spot.name== "main") {
                    if (spot.focus) steer.update(spot.input, InputType.XZSTEER, 1, 1);
                    if (dolly) {
                        steer.dim(0.5f, 0.5f, 1);
                    } else {
                        cam.steer(steer.rotations);
                        cam.move(steer.moves * 0.05f);
                        steer.dim(0.5f, 0.5f, 1);
                        sceneView.resize(spot.rect, cam);
                    }
                    cam.steer(0,0,-cam.mat.Row0.Y*100);
                    cam.mat.Row3.Y = 2;
                }
            }
            guiView.resize(viewport);
            guiRenderer.clear();
            guiRenderer.draw(layout.spots, false);
        }
        public override void render(HWRenderer renderer) {
            renderer.clearScreen(new Vector4(0.2f, 0.3f, 0.4f, 1), true);

            renderer.setViewport(guiView);                                      //render gui via guiRenderer
            guiRenderer.render(guiView, renderer);

           
            renderer.setViewport(sceneView);                                    //render app content
            renderer.clearScreen(new Vector4(0.5f, 0.5f, 0.5f, 1), true);
            grid.color = new Vector4(1,1,1,1);
            grid.renderTo(cam, renderer, new System3D(0,0,0,90,0,0));
            
            Matrix4 camRot = cam.mat;
            camRot.Row3 = new Vector4(0, 0, 0, 1);
            camRot.Invert();
            gfx.shader.setMatrix("cam", cam.mat);
            gfx.shader.setMatrix("view", sceneView.view);
            gfx.shader.setMatrix("model", mdl.mat);
            gfx.shader.setSampler("diffuse", foliages[foliageId]);
            gfx.shader.setVector("vals", new Vector4(size, 1/uvscale, 0, 0));

            renderer.drawLayer(gfx,0,mdl);
        }
        HWShader getFoliageShader() {
            new HWShader();
            HWShader rbo = new HWShader();
            rbo.requireLayout("position", 3);
            rbo.requireLayout("vnormal", 3);

            rbo.requireLayout("vcolor", 4);
            rbo.requireLayout("vtexcoord", 2);

            rbo.VS(@"# version 330 core  ");
            rbo.VS(@"layout (location = 0) in vec3 position;    ");
            rbo.VS(@"layout (location = 1) in vec3 vnormal;    ");
            rbo.VS(@"layout (location = 2) in vec4 vcolor;    ");
            rbo.VS(@"layout (location = 3) in vec2 vtexcoord;    ");
            rbo.VS(@"uniform mat4 mvp;    ");
            rbo.VS(@"uniform mat4 view;    ");
            rbo.VS(@"uniform mat4 model;    ");
            rbo.VS(@"uniform mat4 cam;    ");
            rbo.VS(@"uniform vec4 vals;    ");
            rbo.VS(@"out vec4 color;    ");
            rbo.VS(@"out vec3 normal;    ");
            rbo.VS(@"out vec2 texcoord;    ");
            rbo.VS(@"void main(){    ");
            rbo.VS(@"    vec4 pos = vec4(position, 1.0); ");
            rbo.VS(@"    vec4 offset=vec4((vtexcoord.xy-0.5) * vals.x,0,0); ");
            rbo.VS(@"    offset = cam * offset; ");
            rbo.VS(@"    pos=pos+offset; ");
            rbo.VS(@"    pos = mvp * pos; ");
            rbo.VS(@"    gl_Position = pos; ");
            rbo.VS(@"    color = vcolor; ");
            rbo.VS(@"    texcoord = vtexcoord; ");
            rbo.VS(@"    normal = vnormal; ");
            rbo.VS(@"}   ");

            rbo.FS(@"#version 330 core   ");
            rbo.FS(@"in vec4 color; ");
            rbo.FS(@"in vec3 normal; ");
            rbo.FS(@"in vec2 texcoord; ");
            rbo.FS(@"uniform sampler2D diffuse;");
            rbo.FS(@"uniform vec4 neutral;");
            rbo.FS(@"uniform vec4 vals;");
            rbo.FS(@"out vec4 FragColor; ");
            rbo.FS(@"void main(){    ");

            rbo.FS(@"    vec2 uv = (texcoord-0.5)*vals.y+0.5;");
            rbo.FS(@"    if(uv.x<0 || uv.y<0 ||uv.x>1 || uv.y>1)discard;");
            rbo.FS(@"    vec4 tex = texture(diffuse, uv);");
            rbo.FS(@"    if(tex.w<0.5)discard;");
            rbo.FS(@"    vec3 nrm = normalize(normal);");
            rbo.FS(@"    vec3 lit = tex.xyz*(nrm.y+1);");
            rbo.FS(@"    FragColor = vec4(lit*0.5*vec3(0.7,0.8,0.3),1);");
            rbo.FS(@"}   ");
            return rbo;

        }

        public HWShader getTestShader() {
            new HWShader();
            HWShader rbo = new HWShader();
            rbo.requireLayout("position", 3);
            rbo.requireLayout("vnormal", 3);

            rbo.requireLayout("vcolor", 4);
            rbo.requireLayout("vtexcoord", 2);

            rbo.VS(@"# version 330 core  ");
            rbo.VS(@"layout (location = 0) in vec3 position;    ");
            rbo.VS(@"layout (location = 1) in vec3 vnormal;    ");
            rbo.VS(@"layout (location = 2) in vec4 vcolor;    ");
            rbo.VS(@"layout (location = 3) in vec2 vtexcoord;    ");
            rbo.VS(@"uniform mat4 mvp;    ");
            rbo.VS(@"uniform vec4 lightDir;    ");
            rbo.VS(@"uniform vec4 lightCol;    ");
            rbo.VS(@"uniform vec4 x0;    ");
            rbo.VS(@"uniform vec3 x1;    ");
            rbo.VS(@"uniform vec3 y0;    ");
            rbo.VS(@"uniform vec3 y1;    ");
            rbo.VS(@"uniform vec3 z0;    ");
            rbo.VS(@"uniform vec3 z1;    ");
            rbo.VS(@"out vec4 color;    ");
            rbo.VS(@"out vec2 texcoord;    ");
            rbo.VS(@"out vec3 pos;    ");
            rbo.VS(@"void main(){    ");
            rbo.VS(@"    vec4 p = mvp * vec4(position, 1.0); ");
            rbo.VS(@"    gl_Position = p; ");
            rbo.VS(@"    pos = p.xyz; ");
            rbo.VS(@"    float illu = max(0,dot(vnormal,lightDir.xyz))*0.5+0.5; ");
            rbo.VS(@"    color = vcolor*illu;////vec4(applyFog(vcolor.xyz,pos.z),vcolor.w); ");
            rbo.VS(@"    texcoord = vtexcoord; ");
            rbo.VS(@"}   ");

            rbo.FS(@"#version 330 core   ");
            rbo.FS(@"in vec4 color; ");
            rbo.FS(@"in vec2 texcoord; ");
            rbo.FS(@"in vec3 pos; ");
            rbo.FS(@"uniform sampler2D diffuse;");
            rbo.FS(@"uniform sampler2D normal;");
            rbo.FS(@"out vec4 FragColor; ");
            rbo.FS(@"vec3 applyFog(in vec3 rgb, in float distance){   ");
            rbo.FS(@"    float b=0.3;");
            rbo.FS(@"    float fogAmount = 1.0-exp(-distance * b);");
            rbo.FS(@"    vec3 fogColor=vec3(0.05,0.1,0.15);");
            rbo.FS(@"    return mix(rgb, fogColor, fogAmount);");
            rbo.FS(@"}   ");
            rbo.FS(@"void main(){    ");
            rbo.FS(@"    vec4 col = texture(diffuse, texcoord)*color;");
            rbo.FS(@"    vec4 col2 = texture(normal, texcoord)*color;");
            rbo.FS(@"    FragColor = vec4(applyFog(col2.xyz,pos.z),col.w);");
            rbo.FS(@"}   ");

            return rbo;
        }


    }


}
