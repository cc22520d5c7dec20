/*
 * Builds a 3D level from command-string scripts, turns it into one triangle soup used for both
 * drawing and collision, and plays a looping song through a Sequencer. The constructor runs
 * initSound, then lvl3d, then builds the GUI styles. Each frame, mainloop lays out a pause dialog,
 * switches `state` from hotspot clicks, steers the camera while the mouse is locked, and keeps the
 * camera out of the geometry with sphereStack. render uploads the light positions gathered from
 * "lit" spawns, draws the level once per material index buffer with that material's texture, and
 * draws the GUI on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL4;
using OTK3.basic;
using OTK3.layout;
using OTK3.shader;
using OTK3.move;
using OTK3.sound;
using OTK3.sdf;
using OTK3.mesh;
using OTK3._main;



namespace OTK3._apps
{
    class App01:App
    {
        float fnt;
        Layout layout = new Layout(24);
        System3D cam = new System3D(0, 0, 0.5f);        
        View3D sceneView = new View3D(90, 0.01f, 10000);
        HWLayer lines1 = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer lines2 = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        Steer steer = new Steer();
        /// <summary>
        /// Holds the recorded level scripts; lvl3d parses them and writes triangles into fullMesh
        /// through its materials dictionary.
        /// </summary>
        CellLevel3D geometry = new CellLevel3D();
        
        HWLayer levelGfx = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWShader shader = ExampleShaders.getFogExpShader();
        /// <summary>
        /// Keyed by the same material ids that levelGfx.ibs uses in render; ids with no entry fall
        /// back to defTex.
        /// </summary>
        Dictionary<int, HWTexture> textures = new Dictionary<int, HWTexture>();
        
        HWTexture defTex = new HWTexture(paths.ress + "devtex.png", 4, false);
        /// <summary>
        /// Registered as material 0 in lvl3d, so it receives the level's triangles and also those
        /// of every desk built through sgeometry. sphereStack queries it for distances, gradients
        /// and ray hits.
        /// </summary>
        sdfTriangleSoup fullMesh = new sdfTriangleSoup();
        /// <summary>
        /// Compared against "paused", "game" and "exit" in mainloop.
        /// </summary>
        string state = "paused";
        Sequencer sequencer = new Sequencer();
        List<GuiStyle> styles = new List<GuiStyle>();
        /// <summary>
        /// Index into styles; the constructor adds five entries, so valid values are 0..4.
        /// </summary>
        int style = 1;

        public App01()
        {
            this.title = "gui";
            initSound();
            lvl3d();

           
             
            // Five styles follow; in each entry the middle component of every Vector3 equals the
            // style's own position in the list, 0 to 4.
            GuiStyle iStyle = new GuiStyle(0, 8, "", 12); 
            iStyle.font = 4; 
            iStyle.frameStyle = new Vector3(12, 0, 12);
            iStyle.titleStyle = new Vector3(3, 0, 12);
            iStyle.buttonStyle = new Vector3(0, 0, 12);
            iStyle.barStyle1 = new Vector3(4, 0, 12); 
            iStyle.barStyle2 = new Vector3(13, 0, 12);
            iStyle.knobStyle = new Vector3(6, 0, 12);
            iStyle.fillStyle = new Vector3(5, 0, 16);
            styles.Add(iStyle);
            
            iStyle = new GuiStyle(0, 8, "", 12);
            iStyle.font = 5;
            iStyle.frameStyle = new Vector3(12, 1, 12);
            iStyle.titleStyle = new Vector3(3, 1, 12);
            iStyle.buttonStyle = new Vector3(0, 1, 12);
            iStyle.barStyle1 = new Vector3(4, 1, 100);
            iStyle.barStyle2 = new Vector3(13, 1, 100);
            iStyle.knobStyle = new Vector3(6, 1, 10);
            iStyle.fillStyle = new Vector3(5, 1, 16);
            styles.Add(iStyle);
            
            iStyle = new GuiStyle(0, 8, "", 12);
            iStyle.font = 6;
            iStyle.frameStyle = new Vector3(12, 2, 12);
            iStyle.titleStyle = new Vector3(3, 2, 12);
            iStyle.buttonStyle = new Vector3(0, 2, 100);
            iStyle.barStyle1 = new Vector3(4, 2, 100);
            iStyle.barStyle2 = new Vector3(13, 2, 100);
            iStyle.knobStyle = new Vector3(6, 2, 100);
            iStyle.fillStyle = new Vector3(5, 2, 100);
            styles.Add(iStyle);
            
            iStyle = new GuiStyle(0, 8, "", 12);
            iStyle.font = 7;
            iStyle.frameStyle = new Vector3(12, 3, 12);
            iStyle.titleStyle = new Vector3(3, 3, 12);
            iStyle.buttonStyle = new Vector3(0, 3, 12);
            iStyle.barStyle1 = new Vector3(4, 3, 12);
            iStyle.barStyle2 = new Vector3(13, 3, 12);
            iStyle.knobStyle = new Vector3(6, 3, 12);
            iStyle.fillStyle = new Vector3(5, 3, 16);
            styles.Add(iStyle);

            iStyle = new GuiStyle(0, 8, "", 12);
            iStyle.font = 7;
            iStyle.frameStyle = new Vector3(12, 4, 12);
            iStyle.titleStyle = new Vector3(3, 4, 12);
            iStyle.buttonStyle = new Vector3(0, 4, 12);
            iStyle.barStyle1 = new Vector3(4, 4, 12);
            iStyle.barStyle2 = new Vector3(13, 4, 12);
            iStyle.knobStyle = new Vector3(6, 4, 12);
            iStyle.fillStyle = new Vector3(5, 4, 16);
            styles.Add(iStyle);
            
        }
        
        /// <summary>
        /// Configures five parts on five channels and hands the song to the sequencer; mainloop
        /// then advances it each frame with sequencer.update.
        /// </summary>
        void initSound()
        {
            Song drums = new Song();

            Part drumloop = new Part("loop1", 1);
            Part groove = new Part("loop2", 1);
            Part key = new Part("loop3", 1);
            Part bass = new Part("loop4", 1);
            Part perc = new Part("loop5", 1);


            drums.addChannel("viola", 42, -2, 70, drumloop);
            drums.addChannel("main", 0, 0, 100, groove);
            drums.addChannel("back", 50, 0, 90, key);
            drums.addChannel("bass", 40,0,70, bass);
            drums.addChannel("perc", 113, -2, 110, perc);
            drums.theme = "TTTT TTTT SSSS SSSS DDDD DDDD TTTT DDDD";
            drums.speed = 2;

            drumloop.beat = "x-x-";
            drumloop.hard = "8676";
            drumloop.addKey("4444 3333 2222 3333");
            groove.beat = "xxxx";
            groove.hard = "8676";
            groove.addKey("0-12 3-21 0-12 3-21 0-12 3-3- 3-2- 0---");
            groove.addKey("1... 1... 2... 2... 1... 1... 2... 1...");
            groove.addKey("2... .1.. 31.. .... 21.. .... 11.. 2...");
            key.beat = "x";
            key.hard = "8676";
            key.addKey("0--- 1--- 0--- 1--- 0--- 1--- 0--- 0---");
            bass.beat = "x-xx -xxx xxx- ----";
            bass.hard = "8676";
            bass.addKey("0000");
            
            
            
            
            // Loaded last, after every part has its beat, hard and key strings set.
            sequencer.loadSong(drums);
        }

        /// <summary>
        /// Records named scripts, parses "MC myLevel;" into geometry, builds and subdivides the
        /// mesh, and then processes spawns. Spawns place the camera, collect lights and build
        /// desks. Finally it loads textures and fills levelGfx with the shader settings.
        /// </summary>
        void lvl3d()
        {
            // Spielinhalt:
            geometry.record("room1", "MT 1; FD 10; [UP 10; [LT 10; DN 10;][RT 10; DN 10;] DN 10; DN 10;][LT 10; RT 10;][RT 10; LT 10;] FD 10;");
            geometry.record("door", "MT 2; FD 2;");
            geometry.record("chamber", "MT 2; FD 10; [LT 2;] [RT 2;]");
            geometry.record("alcove", "MT 2; FD 10; [LT 1; SP a; LB lt;] [RT 1; SP a; LB rt;] FD 2;");
            geometry.record("mine", "MT 1; FD 20; [LT 1; UP 1;] [RT 1; UP 1;] [UP 1;] FD 2;");
            geometry.record("chapel", "MT 1; FD 10; [MT 1; UP 10; SP lit; [DN 2;] [LT 1; FD 1; FD 10; [DN 2;] FD 1;] [RT 1; FD 1; FD 10; [DN 2;] FD 1;] MT 2; FD 20; [MT 2; UP 2; LB emp;] [LT 1;][RT 1;]] MT 1; [LT 1; FD 1; FD 10; [IN 3 3 1 1 5; SP a;] RT 2;] [RT 1; FD 1; FD 10; [IN 3 3 1 1 5; SP a;] LT 2;] FD 2;");
            geometry.record("church", "MT 1; RT 2; MC chapel; [GO emp; LB churchemp;] MC chapel; MC chapel; MC chapel; MC chapel; MC chapel; FD 2; [UP 10; FD 20; UP 2;] FD 10; [FD 10; UP 10;] [UP 10; FD 20;]");
            geometry.record("crossing", "MT 1; FD 5; FD 5; [LT 5;] [RT 5;] FD 10; [LT 5; FD 5; LB left;] [RT 5; FD 5; LB right;] FD 5; [LT 5;][RT 5;] FD 5; LB front;");
            geometry.record("test", "FD 10; FD 10; [LT 20; LB wing1;] [RT 20;] GO wing1; MC crossing; GO left; FD 20; FD 20; MC chapel; [GO emp; LB empore;] MC chapel; FD 10;");
            geometry.record("test", "GO empore; FD 10; [LT 20;] [RT 20;]");
            geometry.record("stairs", "MT 2; BT 5; TP 5; FD 10;");
            geometry.record("door2", "MT 2; IN 3 3 2 1 1; IN -3 -3 -2 -1 1; MT 1;");
            geometry.record("room2", "MT 2; IN 2 2 2 0 1; IN -10 -10 -4 0 20; SW desk; SP lit;");
            geometry.record("smallroom", "MC door2; MT 1; FD 5; [UP 2;] FD 10; [LT 5; SW desk; SP lit;][RT 5; SW desk;][UP 2;] FD 2; MC alcove;");
            geometry.record("test2", "FD 10; MC door2; FD 20; MC alcove; [GO lt; FD 10; MC alcove; MC alcove; FD 10; MC door2; FD 2; MC chapel; MC chapel;]");
            geometry.record("test2", "MC alcove; [GO rt; MC room2; RT 10; MC alcove; SW desk;] MC alcove; [GO lt; MC smallroom; SP player;] FD 20;");
            geometry.record("staircaseLT", "FD 10; FD 5; MC stairs; LT 5; MC stairs; LT 5; MC stairs; LT 5; MC stairs;");
            geometry.record("myLevel", "MT 1; FD 10; FD 20; [FD 10; SP player;] MC church; RT 5; FD 10; [FD 20; FD 10; LT 38;] LT 5;");
            geometry.record("myLevel", "MC door; MC chamber; MC door; MC room1; FD 10; [LT 10;]");
            geometry.record("myLevel", "[RT 10; FD 10; MC alcove; MC alcove; MC alcove; [GO rt; LB wing2;] MC alcove; FD 10; [RT 5; MC door;][LT 5; MC door;] FD 10; MC alcove; GO lt; FD 20;] FD 10; SP a; LB wing3;");
            geometry.record("myLevel", "MT 1; GO wing2; FD 20; FD 20; MC test2; FD 16; MC staircaseLT;");
            geometry.record("myLevel", "MT 2; GO churchemp; FD 10; [UP 2;] [LT 10; BT -10; FD 5;] [FD 5;] RT 10; BT -10; FD 15; MC alcove; MC alcove; MC crossing;");
            geometry.record("myLevel", "MT 1; GO wing3; FD 10; MC crossing; GO right; MT 2; FD 20; FD 10; LT 20; FD 10; MC stairs; RT 5; FD 10; LT 20; FD 60; MC church; FD 10;");
            
            geometry.record("spawntest", "FD 30; FD 10; RT 10; FD 10; MC alcove; FD 10; [RT 5; SP a;][LT 5; SP a;] FD 10;");
            geometry.record("materialtest", "MT 1; FD 10; MT 2; FD 10; [RT 5;] [MT 0; FD 5; MT 2;] LT 10; MT 1; FD 10; MC door2; MT 2; MC chapel; FD 2; MT 1; MC door2; FD 10; FD 10; RT 10;");
            geometry.record("materialtest2", "MT 1; FD 10; FD 20; [RT 10; SP player;] [LT 10; SP desk;] MT 2; FD 20; MC smallroom; MT 1; FD 5;");
            geometry.record("materialtest3", "MT 1; FD 10; MT 3; FD 10; MT 2; FD 10; SP player;");
            geometry.record("lifttest", "MT 2; FD 10; FD 5; BT 5; MT 1; FD 10;");

            // Called before parse, with its own System3D and sizes.
            geometry.createWall(new System3D(0, 0, 0), 0.5f, 0.5f, 1);
            // Only this parse call interprets the recorded scripts, using the 0.1f value given
            // here.
            geometry.parse("MC myLevel;", 0.1f);

            // Key 0 matches the 0 passed to buildMesh on the next line.
            geometry.materials.Add(0, fullMesh);
            geometry.buildMesh(new System3D(0, 0, 0), 0, false);
            Console.WriteLine("full mesh: "+fullMesh.tris.Count.ToString());

            CellLevel3D sgeometry = new CellLevel3D();
            // Assigns the same dictionary object, so the desk geometry ends up in the meshes that
            // geometry uses, including fullMesh.
            sgeometry.materials = geometry.materials;
            sgeometry.createWall(new System3D(0, -0.3f, 0), 0.4f, 0.2f, 2);
            sgeometry.parse("MT 3; FD 4;", 0.1f);
            // Runs on sgeometry after its parse and before any of its buildMesh calls in the spawn
            // loop.
            sgeometry.findInnerWalls();

            for (int i = 0; i < geometry.spawns.Count; i++) {
                SpawnPoint sp = geometry.spawns[i];
                // If several spawns are named "player", the last one in the list sets the camera.
                if (sp.name == "player")
                    cam.mat = sp.sys.mat;
                if (sp.name == "lit") { 
                    // Row3 holds the spawn's position; its x, y and z are appended as one triple
                    // to the flat lights buffer.
                    Vector4 pos = sp.sys.mat.Row3;
                    lights.write(new float[] { pos.X, pos.Y, pos.Z });
                }
                // Builds one copy of sgeometry at each desk spawn's System3D.
                if (sp.name == "desk")
                    sgeometry.buildMesh(sp.sys, 0, true);
            }

            // Subdivides after the desks are added, so both level and desk triangles are affected.
            fullMesh.optimizeSubdiv(2);
            Console.WriteLine("triangles: "+fullMesh.tris.Count.ToString());

            textures.Add(1, new HWTexture(paths.ress + "tex1.png", 4, false));
            textures.Add(2, new HWTexture(paths.ress + "wood1.png", 4, false));
            textures.Add(3, new HWTexture(paths.ress + "wood2.png", 4, false));
            // Fills levelGfx.ibs, which render iterates by material id.
            geometry.drawToBuffers(levelGfx);
            // The direction is normalized with w included in the length.
            shader.setVector("lightDir", new Vector4(0.5f, 1, 0.3f, 1).Normalized());
            shader.setVector("x0", new Vector4(1, 1, 0, 1));
            levelGfx.shader = shader;
            
            

            lines1.shader = ExampleShaders.getLineShader();
            lines2.shader = ExampleShaders.getLineShader();
        }

        /// <summary>
        /// Flat x,y,z triples, one per "lit" spawn. Field initializers run before the constructor
        /// body, so lvl3d can already write to it. render uses at most 30 of the triples.
        /// </summary>
        Buffer<float> lights = new Buffer<float>(8192);

        /// <summary>
        /// The order is: exit check, view resize, music, layout, hotspot handling, GUI draw, mouse
        /// lock, the 'f' key, steering, then collision. The `state` set by hotspot clicks decides
        /// mouseLock later in the same frame.
        /// </summary>
        public override void mainloop(Rect viewport, InputData input)
        {
            if (this.state == "exit")
                this.window.Exit();

            guiView.resize(viewport);
            sceneView.resize(viewport, cam);
            
            sequencer.update(input.elapsed);

            layout.clear(viewport);
            // The root always holds a full-size canvas hotspot; the dialog is only added on top
            // while paused.
            layout.divideV("","canvas:canvas.",0,0,0);
            if (this.state == "paused") {
                layout.divideH("canvas", ".|mid.|.", 0, 0, 0);
                layout.divideV("mid", ".|dialog:frame.|.", 0, 0, 0);
                layout.divideV("dialog", "gui settings:title.|dlg....", 0, 0, 0);
                layout.divideH("dlg", "lt..|rt...", 0,0,0);
                // The number of style entries is built from styles.Count, so it follows the size
                // of the list.
                layout.divideV("lt", "style*"+styles.Count.ToString()+":style.|-|game:button.|exit:button.", 10, 0, 0);
                layout.divideV("rt", "temp:hSlider.|col:hSlider.|val:hSlider.|.|fnt:hSlider.|-|v*2:hBar.", 10, 0, 0);
            }
            
            layout.processSurface(input);
                
            // -- tell gui what to do:
            foreach (Hotspot hs in layout.spots) {
                // Every hotspot's caption is its name in upper case, set before the specific cases
                // below.
                hs.caption = hs.name.ToUpper();
                if (hs.type == "title")
                    hs.textAlign = "centered";
                // Clicking the canvas pauses, and zeroing mSpeed2 drops the pending mouse movement
                // so the camera doesn't jump.
                if (hs.name == "canvas" && hs.click) {
                    this.state = "paused";
                    input.mSpeed2 *= 0;
                }
                if (hs.name == "game" && hs.click)
                    this.state = "game";
                if (hs.name == "exit" && hs.click)
                    this.state = "exit";


                if (hs.name == "temp")
                    guiRenderer.style.tint.X = hs.hSlider(guiRenderer.style.tint.X, 0, 1);
                if (hs.name == "col")
                    guiRenderer.style.tint.Y = hs.hSlider(guiRenderer.style.tint.Y, 0, 1);
                if (hs.name == "val")
                    guiRenderer.style.tint.Z = hs.hSlider(guiRenderer.style.tint.Z, 0, 1);
                if (hs.name == "fnt")
                    fnt = hs.hSlider(fnt, 0, 1, "", 12);

                if (hs.type == "hBar")
                    hs.valueX = hs.id * 0.4f + 0.3f;

                if (hs.type == "style") {
                    // option returns the index chosen through this hotspot; the renderer then
                    // switches to that style. The type is changed to "button" so the style entry
                    // is drawn as a button.
                    this.style = hs.option(this.style);
                    guiRenderer.style = styles[this.style];
                    hs.type = "button";
                }
            }
            // Runs after the loop on every frame, so it replaces the font that the selected style
            // set in the constructor.
            guiRenderer.style.font = (int)Math.Round(fnt*11);
            guiRenderer.clear();
            guiRenderer.drawSpots(layout.spots);
            guiRenderer.drawCaptions(layout.spots);

            if (this.state == "game")
                this.mouseLock = true;
            else
                this.mouseLock = false;


            float dt = (float)input.elapsed;
            // Frame-rate independent damping that halves every 0.01 s. For example, dt=0.01 gives
            // 0.5, and dt=1/60 gives 0.5^1.667, about 0.315.
            float dec = (float)Math.Pow(0.5f, dt * 100);

            guiView.resize(viewport);

            if (input.key == 'f')
            {
                // The toggle also pauses and clears mouse motion, so the resize doesn't turn into
                // a camera swing.
                window.fullscreen = !window.fullscreen;
                input.mSpeed2 *= 0;
                this.state = "paused";
            }

            if (mouseLock == true)
            {
                steer.update(input, InputType.SIXDOF2, 1f, 1f);
                // Rotations and moves are scaled by dt so speed doesn't depend on frame rate.
                cam.steer(steer.rotations * dt);
                cam.move(steer.moves * dt);

                // Feeds back a correction proportional to the Y component of the matrix's first
                // row. That correction is zero when that axis is horizontal, so each frame it
                // pulls the camera back toward level.
                cam.steer(0, 0, -cam.mat.Row0.Y*0.5f);
            }

            // Applied every frame, even while paused, so any remaining motion in steer fades out.
            steer.dim(dec, dec, 1);


            sphereStack(0.37f, 0.17f);
        }

        /// <summary>
        /// Keeps the camera out of the level and holds it near a fixed height above the ground.
        /// Five sample points from the camera down toward capLen below are tested against fullMesh.
        /// The deepest negative distance pushes the position along the gradient, and a downward ray
        /// then adjusts the height.
        /// </summary>
        void sphereStack(float capLen, float capRad)
        {
            Vector4 capVec = new Vector4(0, -capLen, 0, 1);
            Vector4 csysPos = cam.mat.Row3;
            Vector4 spos = csysPos;
            spos.Y -= capLen;
            float minHit = float.MaxValue;
            Vector4 minp = csysPos;
            int num = 5;

            // Since i < num, the samples stop at 4/5 of the way. With capLen 0.37 the Y offsets
            // are 0, -0.074, -0.148, -0.222 and -0.296.
            for (int i = 0; i < num; i++)
            {
                float x = (float)i / num;
                Vector4 pos = csysPos * (1-x) + spos * x;
                float d = fullMesh.distance(pos, capRad);
                if (d < minHit)
                {
                    minHit = d;
                    minp = pos;
                }
            }
            // Only a negative distance moves the camera, by the gradient times minHit at the
            // sample that produced it.
            if (minHit < 0) {
                Vector3 norm = fullMesh.getGradient(minp);
                cam.mat.Row3.Xyz += norm * minHit;
            }

            // Recomputed from the corrected position, so the ray starts below where the camera now
            // is.
            spos = cam.mat.Row3;
            spos.Y -= capLen;
            float t = fullMesh.castRay(spos, spos + capVec, capRad*0.75f, 0.0001f);
            // Drives t toward 0.2. t=0.2 leaves Y unchanged, t=1 lowers it by 0.08, and t=0 raises
            // it by 0.02.
            float drg = 1 * t - 0.2f;
            cam.mat.Row3.Y -= drg*0.1f;
        }

        public override void render(HWRenderer renderer)
        {
            renderer.clearScreen(new Vector4(0.5f, 0.5f, 0.5f, 1), true);
            renderer.setViewport(sceneView);
            
            HWShader shader = levelGfx.shader;
            // The program must be current before the GL.Uniform calls, because they write to the
            // active program.
            GL.UseProgram(shader.handle);
            // At most 30 lights are sent, whatever the number of "lit" spawns.
            int num = Math.Min(this.lights.Count / 3, 30);
            int lightNumber = GL.GetUniformLocation(shader.handle, "numLights");
            // GetUniformLocation returns -1 when the shader has no active uniform of that name;
            // the check skips the upload in that case.
            if (lightNumber != -1)
            {
                GL.Uniform1(lightNumber, num);
            }
            int lightLocation = GL.GetUniformLocation(shader.handle, "lightPos");
            if (lightLocation != -1)
            {
                GL.Uniform3(lightLocation, num*3, this.lights.rawData);
            }


            foreach (KeyValuePair<int, Buffer<uint>> p in levelGfx.ibs) {
                int id = p.Key;
                HWTexture tex;
                // Material ids without a loaded texture use devtex.png.
                if (!textures.TryGetValue(id, out tex))
                    tex = defTex;
                // The same texture is bound to both the "normal" and "diffuse" samplers.
                shader.setSampler("normal", tex);
                shader.setSampler("diffuse", tex);
                renderer.drawLayer(levelGfx, id, (System3D)null);        
            }          

            
            // Drawn after the level so the dialog stays on top.
            guiRenderer.render(this.guiView, renderer, null); 
        }
    }
}
