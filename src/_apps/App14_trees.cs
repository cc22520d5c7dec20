/*
 * Loads a tree mesh from an OBJ text file, turns each four-corner face into a quad in a GPU layer,
 * and draws it with a foliage shader that pushes each corner outward in camera-oriented space by a
 * size taken from a slider. The constructor's order matters: the shader must exist before its
 * sampler is set, the eight textures must be loaded before one is bound, and importObj must fill
 * the vertex and normal lists before the quad loop indexes them. Each frame, mainloop rebuilds the
 * tool layout, reads the sliders and options into fields, and steers the camera. render then
 * passes those fields to the shader as uniforms.
 */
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
        /// <summary>
        /// Camera starts ten units back on Z; mdl stays at the origin and supplies the model
        /// matrix.
        /// </summary>
        private System3D cam = new System3D(0, 0, -10);
        private System3D mdl = new System3D(0, 0, 0);
        private Steer steer = new Steer(InputType.SIXDOF);

        private bool dolly;
        /// <summary>
        /// Fixed culture, so float.Parse always reads '.' as the decimal separator whatever the
        /// system locale is.
        /// </summary>
        private CultureInfo ci = new CultureInfo("en-US");
        /// <summary>
        /// Index into foliages, changed by the option buttons; the start value 5 is valid because
        /// the constructor loads eight textures.
        /// </summary>
        private int foliageId = 5;
        /// <summary>
        /// Sent to the shader as vals.x, the length that scales each corner's offset; the slider
        /// keeps it in 0..5.
        /// </summary>
        private float size = 3;
        /// <summary>
        /// Sent as 1/uvscale in vals.y; the slider's lower bound of 0.1 keeps that divisor above
        /// zero.
        /// </summary>
        private float uvscale = 0.7f;

        private Layout layout = new Layout(24);
        
        private View3D sceneView = new View3D(110, 0.01f, 10000);

        private HWLayer gfx = new HWLayer(FillMode.Faces, BlendFunc.Normal);

        /// <summary>
        /// Parsed OBJ data; the indices in quads are zero-based positions in these lists.
        /// </summary>
        List<Vector4> vertices = new List<Vector4>();
        List<Vector4> normals = new List<Vector4>();
        List<objQuad> quads = new List<objQuad>();
        List<HWTexture> foliages = new List<HWTexture>();
        /// <summary>
        /// Appends to foliages, so each texture's index matches its load order in the constructor.
        /// </summary>
        void loadTex(string filename) {
            HWTexture htex = new HWTexture(paths.ress + "trees/"+filename, 4, false);
            foliages.Add(htex);
        }
        /// <summary>
        /// Splits each line on single spaces and switches on the first token. "o" only logs a name,
        /// "v" and "vn" append vectors, "f" appends a face, and every other line, including blank
        /// ones and texture-coordinate lines, is skipped.
        /// </summary>
        void importObj() {
            string[] lines = File.ReadAllLines(paths.ress + "trees/treemesh3.obj");
            foreach (string line in lines) {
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
        /// <summary>
        /// W is 1 and any missing component stays 0; a malformed number makes float.Parse throw.
        /// </summary>
        Vector4 readVector(string[] vals) {
            Vector4 vec = new Vector4(0, 0, 0, 1);
            if (vals.Length > 1) vec.X = float.Parse(vals[1], ci);
            if (vals.Length > 2) vec.Y = float.Parse(vals[2], ci);
            if (vals.Length > 3) vec.Z = float.Parse(vals[3], ci);
            return vec;
        }
        /// <summary>
        /// Each token after "f" is split on '/' into position, uv and normal indices. TryParse
        /// leaves 0 for an empty or bad field, so after the -1 that converts OBJ's 1-based indices,
        /// a missing index becomes -1. Example: "f 1/2/3" yields verts 0, uvs 1, normals 2, and
        /// "4//6" yields 3, -1, 5.
        /// </summary>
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

            // Only faces with exactly four corners become quads; triangles and larger polygons are
            // dropped.
            for (int i = 0; i < quads.Count; i++) {
                objQuad q = quads[i];
                if (q.verts.Count == 4) {
                    int va = q.verts[0];
                    int vb = q.verts[1];
                    int vc = q.verts[2];
                    int vd = q.verts[3];
                    // Texcoords come from this fixed 0..1 corner pattern, not from the file's UVs;
                    // the shader also uses them as corner directions, so (0,0) pushes that corner
                    // by (-0.5,-0.5)*size.
                    gfx.writeData("vtexcoord", new float[] { 0, 0, 1, 0, 1, 1, 0, 1 });
                    gfx.writeData("vnormal", new Vector4[] { normals[q.normals[0]], normals[q.normals[1]], normals[q.normals[2]], normals[q.normals[3]] });
                    gfx.writeQuad(vertices[va], vertices[vb], vertices[vc], vertices[vd]);
                }
            }

        }
        #endregion
        /// <summary>
        /// The layout is rebuilt from scratch every frame, and spots are then found by the names
        /// given in the layout strings.
        /// </summary>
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
                    // Input only steers while the canvas has focus, but the steer values below are
                    // applied every frame, so existing motion keeps decaying through dim.
                    if (spot.focus) steer.update(spot.input, InputType.XZSTEER, 1, 1);
                    // In dolly mode the camera is neither steered nor moved, and the scene view
                    // keeps its last size.
                    if (dolly) {
                        steer.dim(0.5f, 0.5f, 1);
                    } else {
                        cam.steer(steer.rotations);
                        cam.move(steer.moves * 0.05f);
                        steer.dim(0.5f, 0.5f, 1);
                        sceneView.resize(spot.rect, cam);
                    }
                    // Feeds Row0.Y, scaled by -100, back as the third steer rotation; this runs
                    // every frame, dolly or not.
                    cam.steer(0,0,-cam.mat.Row0.Y*100);
                    // Row3 holds the translation in this matrix, so the camera's height is pinned
                    // to 2 after every move.
                    cam.mat.Row3.Y = 2;
                }
            }
            guiView.resize(viewport);
            guiRenderer.clear();
            guiRenderer.draw(layout.spots, false);
        }
        /// <summary>
        /// The GUI is drawn first; the scene viewport is then cleared again so only its own area
        /// gets the grey background.
        /// </summary>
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
            // The shader multiplies a corner offset with w = 0 by this matrix, so only its
            // rotation and scale columns affect the offset, not its translation.
            gfx.shader.setMatrix("cam", cam.mat);
            gfx.shader.setMatrix("view", sceneView.view);
            gfx.shader.setMatrix("model", mdl.mat);
            gfx.shader.setSampler("diffuse", foliages[foliageId]);
            // X scales the corner offsets; y magnifies texcoords about the quad centre in the
            // fragment shader.
            gfx.shader.setVector("vals", new Vector4(size, 1/uvscale, 0, 0));

            renderer.drawLayer(gfx,0,mdl);
        }
        /// <summary>
        /// The requireLayout calls list the same names and component counts as the vertex shader's
        /// locations 0 to 3, in that order. The fragment shader remaps uv as
        /// (texcoord-0.5)*vals.y+0.5. With vals.y = 2, texcoords 0.25..0.75 cover the whole texture
        /// and everything outside that range is discarded. Texels below alpha 0.5 are also
        /// discarded. The factor (nrm.y+1)*0.5 runs from 0 for a normal facing down to 1 for one
        /// facing up, and it is then tinted by (0.7,0.8,0.3).
        /// </summary>
        HWShader getFoliageShader() {
            new HWShader();
            HWShader shader = new HWShader();
            shader.requireLayout("position", 3);
            shader.requireLayout("vnormal", 3);

            shader.requireLayout("vcolor", 4);
            shader.requireLayout("vtexcoord", 2);

            shader.VS(@"# version 330 core  ");
            shader.VS(@"layout (location = 0) in vec3 position;    ");
            shader.VS(@"layout (location = 1) in vec3 vnormal;    ");
            shader.VS(@"layout (location = 2) in vec4 vcolor;    ");
            shader.VS(@"layout (location = 3) in vec2 vtexcoord;    ");
            shader.VS(@"uniform mat4 mvp;    ");
            shader.VS(@"uniform mat4 view;    ");
            shader.VS(@"uniform mat4 model;    ");
            shader.VS(@"uniform mat4 cam;    ");
            shader.VS(@"uniform vec4 vals;    ");
            shader.VS(@"out vec4 color;    ");
            shader.VS(@"out vec3 normal;    ");
            shader.VS(@"out vec2 texcoord;    ");
            shader.VS(@"void main(){    ");
            shader.VS(@"    vec4 pos = vec4(position, 1.0); ");
            shader.VS(@"    vec4 offset=vec4((vtexcoord.xy-0.5) * vals.x,0,0); ");
            shader.VS(@"    offset = cam * offset; ");
            shader.VS(@"    pos=pos+offset; ");
            shader.VS(@"    pos = mvp * pos; ");
            shader.VS(@"    gl_Position = pos; ");
            shader.VS(@"    color = vcolor; ");
            shader.VS(@"    texcoord = vtexcoord; ");
            shader.VS(@"    normal = vnormal; ");
            shader.VS(@"}   ");

            shader.FS(@"#version 330 core   ");
            shader.FS(@"in vec4 color; ");
            shader.FS(@"in vec3 normal; ");
            shader.FS(@"in vec2 texcoord; ");
            shader.FS(@"uniform sampler2D diffuse;");
            shader.FS(@"uniform vec4 neutral;");
            shader.FS(@"uniform vec4 vals;");
            shader.FS(@"out vec4 FragColor; ");
            shader.FS(@"void main(){    ");

            shader.FS(@"    vec2 uv = (texcoord-0.5)*vals.y+0.5;");
            shader.FS(@"    if(uv.x<0 || uv.y<0 ||uv.x>1 || uv.y>1)discard;");
            shader.FS(@"    vec4 tex = texture(diffuse, uv);");
            shader.FS(@"    if(tex.w<0.5)discard;");
            shader.FS(@"    vec3 nrm = normalize(normal);");
            shader.FS(@"    vec3 lit = tex.xyz*(nrm.y+1);");
            shader.FS(@"    FragColor = vec4(lit*0.5*vec3(0.7,0.8,0.3),1);");
            shader.FS(@"}   ");
            return shader;

        }

        /// <summary>
        /// Vertex lighting is max(0, dot(normal, lightDir))*0.5+0.5, so it ranges from 0.5 to 1.
        /// Fog is 1-exp(-0.3*z): at z = 0 it is 0, and near z = 2.3 it is about 0.5. The RGB comes
        /// from the "normal" sampler and the alpha from "diffuse".
        /// </summary>
        public HWShader getTestShader() {
            new HWShader();
            HWShader shader = new HWShader();
            shader.requireLayout("position", 3);
            shader.requireLayout("vnormal", 3);

            shader.requireLayout("vcolor", 4);
            shader.requireLayout("vtexcoord", 2);

            shader.VS(@"# version 330 core  ");
            shader.VS(@"layout (location = 0) in vec3 position;    ");
            shader.VS(@"layout (location = 1) in vec3 vnormal;    ");
            shader.VS(@"layout (location = 2) in vec4 vcolor;    ");
            shader.VS(@"layout (location = 3) in vec2 vtexcoord;    ");
            shader.VS(@"uniform mat4 mvp;    ");
            shader.VS(@"uniform vec4 lightDir;    ");
            shader.VS(@"uniform vec4 lightCol;    ");
            shader.VS(@"uniform vec4 x0;    ");
            shader.VS(@"uniform vec3 x1;    ");
            shader.VS(@"uniform vec3 y0;    ");
            shader.VS(@"uniform vec3 y1;    ");
            shader.VS(@"uniform vec3 z0;    ");
            shader.VS(@"uniform vec3 z1;    ");
            shader.VS(@"out vec4 color;    ");
            shader.VS(@"out vec2 texcoord;    ");
            shader.VS(@"out vec3 pos;    ");
            shader.VS(@"void main(){    ");
            shader.VS(@"    vec4 p = mvp * vec4(position, 1.0); ");
            shader.VS(@"    gl_Position = p; ");
            shader.VS(@"    pos = p.xyz; ");
            shader.VS(@"    float illu = max(0,dot(vnormal,lightDir.xyz))*0.5+0.5; ");
            shader.VS(@"    color = vcolor*illu;////vec4(applyFog(vcolor.xyz,pos.z),vcolor.w); ");
            shader.VS(@"    texcoord = vtexcoord; ");
            shader.VS(@"}   ");

            shader.FS(@"#version 330 core   ");
            shader.FS(@"in vec4 color; ");
            shader.FS(@"in vec2 texcoord; ");
            shader.FS(@"in vec3 pos; ");
            shader.FS(@"uniform sampler2D diffuse;");
            shader.FS(@"uniform sampler2D normal;");
            shader.FS(@"out vec4 FragColor; ");
            shader.FS(@"vec3 applyFog(in vec3 rgb, in float distance){   ");
            shader.FS(@"    float b=0.3;");
            shader.FS(@"    float fogAmount = 1.0-exp(-distance * b);");
            shader.FS(@"    vec3 fogColor=vec3(0.05,0.1,0.15);");
            shader.FS(@"    return mix(rgb, fogColor, fogAmount);");
            shader.FS(@"}   ");
            shader.FS(@"void main(){    ");
            shader.FS(@"    vec4 col = texture(diffuse, texcoord)*color;");
            shader.FS(@"    vec4 col2 = texture(normal, texcoord)*color;");
            shader.FS(@"    FragColor = vec4(applyFog(col2.xyz,pos.z),col.w);");
            shader.FS(@"}   ");

            return shader;
        }


    }


}
