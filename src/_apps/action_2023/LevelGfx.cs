/*
 * Builds and draws a level's graphics around one shared atmosphere shader. The constructor fills a
 * starfield, a HUD crosshair and a dictionary of textured material layers. drawSdfAsset,
 * drawTexturedAsset and drawQdsAsset then add static level geometry to whichever layer matches
 * each primitive's material name. Each frame renderTo blends day and night fog colours into shader
 * uniforms, then draws every material layer, the debug lines, the physics-placed dynamic
 * instances, bullets and stars. clear empties the meshes and the geometry of each layer but keeps
 * the materials registered, so a level can be rebuilt on top of them.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Input;
using OpenTK.Platform;
using OTK3.basic;
using OTK3.logics;
using OTK3.math;
using OTK3.mesh;
using OTK3.move;
using OTK3.sdf;
using OTK3.shader;
using OTK3._main;

namespace OTK3._apps.action_2023 {
    // static map + static dynamics
    // asset instances with shaders for DYNAMIC BOXES
    class LevelGfx {
        public OpenTK.Vector3 bgCol;
        public OpenTK.Vector3 fogCol;
        // ====================================  RENDERING
        public bool ghosted;
        /// <summary>
        /// Night and day background colours; bg0 is set to bg1 * 0.3 in the constructor.
        /// </summary>
        Vector3 bg0, bg1;
        /// <summary>
        /// Each pair below holds a night value (0) and a day value (1); renderTo rebuilds them
        /// every frame and blends them by day into the shader's fog and darkness uniforms.
        /// </summary>
        Vector4 gnd0, gnd1;
        Vector4 dst0, dst1;
        Vector4 drk0, drk1;
        /// <summary>
        /// Eased toward tgLight by 10% per renderTo call: with day 0 and tgLight 1 it reads 0.1
        /// after one frame and 0.19 after two.
        /// </summary>
        public float day;
        public float tgLight;
        /// <summary>
        /// Chooses which cubeLight preset toggleLight applies.
        /// </summary>
        public bool NdotL;

        // GRAPHICS
        HWTexture texWht;
        /// <summary>
        /// Its values are written into envShader each frame, through gfxFaces.shader, after
        /// renderTo sets its exposure.
        /// </summary>
        CubeLight cubeLight = new CubeLight();
        HWLayer gfxFaces = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Add);
        HWLayer gfxBullets = new HWLayer(FillMode.Points, BlendFunc.Normal);
        HWLayer gfxRed = new HWLayer(FillMode.Faces, BlendFunc.Alpha);


        HWLayer gfxStars = new HWLayer(FillMode.Points, BlendFunc.Add);
        GridPlane grid = new GridPlane();
        HWLayer gfxHudBlack = new HWLayer(FillMode.Lines, BlendFunc.Alpha);
        HWLayer gfxHud = new HWLayer(FillMode.Lines, BlendFunc.Add);
        System3D ground = new System3D(0, 0, 0, -90f, 0, 0);

        /// <summary>
        /// Solid and trigger geometry that debugDrawAllPhysItems adds from the shooter's SDF lists.
        /// </summary>
        TriMesh meshSolid = new TriMesh();
        TriMesh meshTrigger = new TriMesh();
        HWLayer gfxTest = new HWLayer(FillMode.Lines, BlendFunc.Add);
        HWShader envShader;
        /// <summary>
        /// Keyed by name; renderInstances finds a dynamic object's mesh by DynObject.name.
        /// </summary>
        public Dictionary<string, MeshInstance> meshes = new Dictionary<string, MeshInstance>();
        /// <summary>
        /// One layer per material name, holding all geometry drawn in that material; renderTo
        /// renders every entry each frame.
        /// </summary>
        public Dictionary<string, HWLayer> materials = new Dictionary<string, HWLayer>();

        // ====================================  MATH
        Noise noise = new Noise(123);
        public bool fog = true;
        /// <summary>
        /// X carries the fog flag and Y the cue flag, both sent to envShader as "testvals".
        /// </summary>
        public Vector4 testvals = new Vector4(1, 1, 1.5f, 0.0f);

        // ====================================  OPERATORS

        public QDSMesh vase1 = new QDSMesh(paths.ress + "bones/egypt/vase1.qds");
        /// <summary>
        /// Drawn by drawQdsAsset only when the requested material name equals the mesh's field
        /// name.
        /// </summary>
        public QDSMesh vase2 = new QDSMesh(paths.ress + "bones/egypt/vase2.qds");
        public QDSMesh statuette = new QDSMesh(paths.ress + "bones/egypt/statuette.qds");

        /// <summary>
        /// envShader must be assigned before any addMaterial call, because each material layer
        /// takes it as its shader.
        /// </summary>
        public LevelGfx() {
            envShader = BasicShader.getAtmoShader();
            bg1 = new Vector3(0.5f, 0.7f, 1.0f);
            bg0 = bg1 * 0.3f;
            gfxStars.clear();
            gfxStars.pointSize = 2;
            // 1500 stars placed on a sphere of radius 1500.
            for (int i = 0; i < 1500; i++) {
                // points
                Vector3 pos = noise.nextVector3(true).Normalized() * 1500;
                // The 20th power keeps most stars near 0.3 brightness: a draw of 0.5 gives about
                // 0.3, while 0.97 gives about 0.84.
                float f = (float)Math.Pow(noise.NextFloat(), 20) * 1f + 0.3f;
                // Shifts red down and blue up by 0.1 for a slight blue tint.
                Vector3 col = new Vector3(f - 0.1f, f, f + 0.1f);
                // Mirrors the lower half upward, so every star sits at Y >= 0.
                if (pos.Y < 0) {
                    pos.Y *= -1;
                }

                // Colour is offset by the night background bg0 before the point is added to the
                // additive star layer.
                gfxStars.color(col - bg0);
                gfxStars.drawPoint(pos);
            }


            gfxFaces.shader = envShader;
            gfxLines.lineWidth = 1f;

            // The white texture backs the "default" material and the on-the-fly materials made by
            // drawQdsAsset.
            texWht = new HWTexture(128, 128, new Vector4(1, 1, 1, 1));
            addMaterial("default", texWht, false);
            addMaterial("sand", loadTeture("sand.png"), false);
            addMaterial("wall", loadTeture("w3.png"), false);
            addMaterial("floor", loadTeture("f1.png"), false);
            addMaterial("ceiling", loadTeture("w4.png"), false);
            addMaterial("roundpillar", loadTeture("w1.png"), false);
            addMaterial("qpillar1", loadTeture("p1.png"), false);
            addMaterial("qpillar2", loadTeture("p2.png"), false);
            addMaterial("painting1", loadTeture("w5.png"), false);
            addMaterial("painting2", loadTeture("w6.png"), false);
            addMaterial("relief1", loadTeture("r1.png"), false);
            addMaterial("stairs", loadTeture("s1.png"), false);
            addMaterial("block", loadTeture("b1.png"), false);
            addMaterial("obelisk", loadTeture("obelisk.png"), false);
            addMaterial("matCrate", loadTeture("wood2.png"), false);
            addMaterial("matEnemy", loadTeture("mummy.png"), false);
            // The merc1 layer is built as a line layer, and cullFace -1 replaces the 0 that
            // addMaterial sets.
            addMaterial("merc1", loadTeture("merc1.png"), true).cullFace = -1;
            addMaterial("merc2", loadTeture("merc2.png"), false).cullFace = -1;
            addMaterial("vase1", loadTeture("vase1.png"), false);
            addMaterial("vase2", loadTeture("vase2.png"), false);
            addMaterial("statuette", loadTeture("statuette.png"), false);


            // The crosshair is a wide, faint dark circle under a thin additive circle of the same
            // radius 10.
            gfxHudBlack.lineWidth = 5f;
            gfxHudBlack.color(0, 0.1f);
            gfxHudBlack.drawCircle(0, 0, 10,1);
            gfxHud.color(0.3f, 1);
            gfxHud.drawCircle(0, 0, 10,1);

            cubeLight.presetSunnyDay();
            // renderTo resets exposure to 0.2 or 0.8 every frame, so this value only lasts until
            // the first render.
            cubeLight.exposure = 2f;
        }

        // -------------------------------------- RESOURCES

        public void toggleLight() {
            // Swaps the light preset only; exposure keeps whatever renderTo last set.
            NdotL = !NdotL;
            if (NdotL) {
                cubeLight.presetNDot();
            }
            else {
                cubeLight.presetSunnyDay();
            }
        }

        public void toggleCue() {
            // Flips Y between 0 and 1; any other value becomes 0 only if it was 1, otherwise 1.
            testvals.Y = (testvals.Y == 1) ? 0 : 1;
            envShader.setVector("testvals", testvals);
        }

        public void toggleFog() {
            fog = !fog;
            // Mirrors the fog flag into testvals.X and pushes the whole vector to the shader.
            testvals.X = (fog) ? 1 : 0;
            envShader.setVector("testvals", testvals);
        }

        public HWTexture loadTeture(string filename) {
            // The filename is appended to paths.ress, so names are relative to the resource
            // directory.
            return new HWTexture(paths.ress + filename, 4);
        }

        public HWLayer addMaterial(string name, HWTexture diffuse, bool wireframe) {
            // When the texture has no bitmap, nothing is registered and null is returned.
            if (diffuse.bitmap == null) {
                return null;
            }
            HWLayer m = (wireframe) ? new HWLayer(FillMode.Lines, BlendFunc.Normal) : new HWLayer(FillMode.Faces, BlendFunc.Normal);
            // Repeat is turned on for every material texture.
            diffuse.repeat = true;
            m.cullFace = 0;
            m.shader = envShader;
            m.setSampler("diffuse", diffuse);
            // The reference colour comes from the shared noise generator, so it depends on how
            // many draws came before this material.
            m.refCol = new Vector4(noise.nextVector3(false) * 0.5f + new Vector3(0.8f, 0.8f, 0.8f), 1);
            // Dictionary.Add throws on a duplicate name, so each material can be added once.
            materials.Add(name, m);
            return m;
        }

        /// <summary>
        /// Materials stay registered; only their accumulated geometry is cleared.
        /// </summary>
        public void clear() {
            meshes.Clear();
            foreach (KeyValuePair<string, HWLayer> entry in materials) {
                entry.Value.clear();
            }
        }

        public MeshInstance addMesh(string name, string material, string backMat = "") {
            MeshInstance m = new MeshInstance(material);
            m.backMat = backMat;
            // A duplicate mesh name throws here, as Dictionary.Add does.
            meshes.Add(name, m);
            System.Console.WriteLine("mesh added: " + name);
            return m;
        }

        public MeshInstance getMesh(string name) {
            MeshInstance m;
            if (meshes.TryGetValue(name, out m)) {
                return m;
            }
            return null;
        }

        // ASSETs
        public void drawSdfAsset(SDF sdf) {
            // Unions are walked recursively; any other node is cast to sdfPrimitive and drawn with
            // a fresh noise hue and its key as material name.
            if (sdf.geometry == "union") {
                foreach (SDF a in ((sdfUnion)sdf).members) {
                    drawSdfAsset(a);
                }
            }
            else {
                sdfPrimitive asset = (sdfPrimitive)sdf;
                float h = noise.NextFloat();
          

                if (asset != null) {
                    drawTexturedAsset(asset, h, asset.key );

                }
            }
        }

        /// <summary>
        /// The same traversal as drawSdfAsset, but it starts from a union's members.
        /// </summary>
        public void xdrawSdfAssets(sdfUnion assets) {
            foreach (SDF a in assets.members) {
                if (a.geometry == "union") {
                    xdrawSdfAssets((sdfUnion)a);
                }
                else {
                    sdfPrimitive asset = (sdfPrimitive)a;
                    float h = noise.NextFloat();

                    if (asset != null) {
                        drawTexturedAsset(asset, h, asset.key );
                    }
                }
            }
        }

        /// <summary>
        /// A missing material is registered on the spot with the white texture. Its colour then
        /// comes from noise reseeded with the name's hash, which also changes the sequence of later
        /// hue draws.
        /// </summary>
        public void drawQdsAsset(sdfPrimitive asset, float hue, string material) {
            Vector4 col = new Vector4(colorized(hue), 1);
            HWLayer m;
            if (!materials.TryGetValue(material, out m)) {
                Console.WriteLine("MAT not available: " + material);
                m = addMaterial(material, this.texWht, false);
                noise.seed = (uint)material.GetHashCode();
                col = new Vector4(noise.nextVector3(false) * 0.2f + new Vector3(0.8f, 0.8f, 0.8f), 1);
            }

            m.color(col);
            // Only these three names add geometry; any other material just receives the colour.
            if (material == "vase1") {
                vase1.drawTo(m, asset.sys, asset.radii);       
            }
            if (material == "vase2") {
                vase2.drawTo(m, asset.sys, asset.radii);
            }
            if (material == "statuette") {
                statuette.drawTo(m, asset.sys, asset.radii);
            }
           


        }


        /// <summary>
        /// radii are half-extents, so dim is the full size passed to drawBox.
        /// </summary>
        public void drawTexturedAsset(sdfPrimitive asset, float hue, string material) {
            Vector3 dim = asset.radii * 2f;
            Vector4 col = new Vector4(colorized(hue), 1);
            // Averages the hue tint with colorized(1). For hue 0 this gives (0.8,0.75,0.7)
            // averaged with (1.0,0.95,0.8), which is (0.9,0.85,0.75).
            col.Xyz = col.Xyz * 0.5f + 0.5f * colorized(1);
            if (material == "roundpillar") {
                col.Xyz *= 0.95f;
            }           
            
            HWLayer m;
            // Unlike drawQdsAsset, an unknown material falls back to "default" without being
            // registered.
            if (!materials.TryGetValue(material, out m)) {
                Console.WriteLine("MAT not available: " + material);
                m = materials["default"];
                noise.seed = (uint)material.GetHashCode();
                col = new Vector4(noise.nextVector3(false) * 0.2f + new Vector3(0.8f, 0.8f, 0.8f), 1);
            }
            m.color(col);
            switch (asset.type) { // draw asset 
                case sdfType.BOX:
                    m.drawBox(asset.sys, dim.X, dim.Y, dim.Z, col, 0, 0, 0);
                    break;

                // Cylinders and ellipsoids are meshed through TriMesh and drawn with the last
                // drawMesh flag set to true; the default branch passes false.
                case sdfType.CYLINDER:
                    TriMesh cmsh = new TriMesh();
                    cmsh.addSdfPrimitive(asset, asset.sys);
                    m.drawMesh(cmsh, null, true);
                    break;
                case sdfType.PLANE:
                    // The system is cloned, so steering the quad does not alter the asset's own
                    // system.
                    System3D sys = asset.sys.clone();
                    sys.steer(90f,0f,0f);
                
                    // Planes ignore the hue: colorized(1) * 0.4 + 0.5 is (0.9,0.88,0.82).
                    col = new Vector4(colorized(1)*0.4f+new Vector3(0.5f, 0.5f, 0.5f), 1);
                
                    m.drawTexQuad(sys, asset.radii.X, asset.radii.Z, col, new Vector4(0, 0, 100, 100));
                    break;
                case sdfType.ELLIPSOID:
                    TriMesh emsh = new TriMesh();
                    emsh.addSdfPrimitive(asset, asset.sys);
                    m.drawMesh(emsh, null, true);
                    break;
                default: // all other cases
                    TriMesh gmsh = new TriMesh();
                    gmsh.addSdfPrimitive(asset, asset.sys);
                    m.drawMesh(gmsh, null, false);
                    break;
            }
        }


        // gfx stuff


        public void drawBullets(ComponentList<Bullet> bullets) {
            // Rebuilt from scratch on every call, with one extra point always drawn at the origin.
            gfxBullets.clear();
            gfxBullets.pointSize = 4;
            gfxBullets.color(0f, 1);
            for (int i = 0; i < bullets.components.Count; i++) {
                Bullet c = bullets.components[i];
                uint en = bullets.entities[i];
                gfxBullets.drawPoint(c.pos);
            }
            gfxBullets.drawPoint(Vector3.Zero);
        }

        /// <summary>
        /// Solid and trigger meshes are appended to, while the face and line layers are cleared and
        /// redrawn. Solids get white faces with dark wireframe, triggers get blue wireframe, and a
        /// 10-unit brown vertical line is drawn at the origin.
        /// </summary>
        public void debugDrawAllPhysItems(BasicShooter shooter) {
            foreach (sdfPrimitive cp in shooter.sdfSolids.members) {
                if (cp != null) {
                    meshSolid.addSdfPrimitive(cp, cp.sys);
                }
                else { Console.WriteLine(cp); }
            }
            foreach (sdfPrimitive cp in shooter.triggers.members) {
                if (cp != null) {
                    meshTrigger.addSdfPrimitive(cp, cp.sys);
                }
            }




            gfxFaces.clear();
            gfxLines.clear();

            gfxFaces.color(1, 1f);
            gfxFaces.drawMesh(meshSolid, null, false);

            gfxLines.color(0.05f, 1);
            gfxLines.drawMesh(meshSolid, null, true);
            gfxLines.color(0f, 0f, 0.15f, 1);
            gfxLines.drawMesh(meshTrigger, null, true);

            gfxLines.color(0.2f, 0.1f, 0f, 1);
            gfxLines.drawLine(new Vector3(0, 0, 0), new Vector3(0, 10, 0));
        }

        /// <summary>
        /// Returns (t' + 0.1, t' + 0.05, t' - 0.1t), where t' = 0.2t + 0.7. t = 0 gives
        /// (0.8,0.75,0.7) and t = 1 gives (1.0,0.95,0.8).
        /// </summary>
        public Vector3 colorized(float t) {
            Vector3 dryness = new Vector3(0.2f, 0.1f, -0.2f * t);
            t = t * 0.2f + 0.7f;
            return new Vector3(t, t, t) + dryness * 0.5f;
        }

        void drawTests() {
        }

        /// <summary>
        /// Falls back to the "default" layer; returns null if the layer has no "diffuse" sampler.
        /// </summary>
        HWTexture getTexture(string material) {
            HWTexture tex = null;
            HWLayer m;
            if (!materials.TryGetValue(material, out m)) { // get render layer
                Console.WriteLine("TEX not available: " + material);
                m = materials["default"];
            }
            m.uSamplers.TryGetValue("diffuse", out tex);
            return tex;
        }

        /// <summary>
        /// Only entities that have a physics hull are drawn, placed with the hull's system. With no
        /// backMat the mesh renders once with cullFace 0. Otherwise it renders twice: once with
        /// cullFace 1 and the front texture, then with cullFace -1 and the backMat texture.
        /// </summary>
        void renderInstances(ComponentList<DynObject> list, HWRenderer renderer, BasicShooter shooter) {

            for (int i = 0; i < list.components.Count; i++) {
                DynObject obj = list.components[i];
                uint en = list.entities[i];
                PhysComponent p;
                if (shooter.physLoop.hulls.tryGetFor(en, out p)) {
                    MeshInstance mesh = getMesh(obj.name);
                    if (mesh != null) {
                        HWTexture texture = getTexture(mesh.material);
                        mesh.gfx.shader = envShader;
                        mesh.gfx.setSampler("diffuse", texture);
                        mesh.gfx.setVector("baseColor", new Vector4(obj.color, 1));
                        mesh.gfx.cullFace = (mesh.backMat == "") ? 0 : 1;
                        mesh.gfx.renderTo(renderer, p.sys);

                        if (mesh.backMat != "") {
                            texture = getTexture(mesh.backMat);
                            mesh.gfx.setSampler("diffuse", texture);
                            mesh.gfx.cullFace = -1;
                            mesh.gfx.renderTo(renderer, p.sys);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The dark circle goes first so the additive circle lands on top of it.
        /// </summary>
        public void renderHud(HWRenderer renderer) {
            gfxHudBlack.renderTo(renderer);
            gfxHud.renderTo(renderer);
        }

        /// <summary>
        /// The rectangle is shifted by half its size so it is centred on the origin. A white
        /// overlay of alpha wht and a red one of alpha red follow, with depth test and write off so
        /// they cover the scene.
        /// </summary>
        public void renderVignettes(HWRenderer renderer, float wht, float red, Rect viewport) {
            Rect rect = viewport.clone();
            rect.X -= rect.Width * 0.5f;
            rect.Y -= rect.Height * 0.5f;
            gfxRed.depthTest = gfxRed.depthWrite = false;
            gfxRed.clear();
            gfxRed.color(1, 1, 1, wht);
            gfxRed.drawRect(rect,1);
            gfxRed.color(1, 0, 0, red);
            gfxRed.drawRect(rect,1);
            gfxRed.drawPoint(new Vector3(0, 0, 0));
            gfxRed.renderTo(renderer);

        }

        public void renderTo(HWRenderer renderer, BasicShooter shooter) {

            // Ghosted mode draws the debug faces additively without depth and dims the light.
            if (ghosted) {
                gfxFaces.blend = BlendFunc.Add;
                gfxFaces.depthTest = gfxFaces.depthWrite = false;
                cubeLight.exposure = 0.2f;
            }
            else {
                gfxFaces.blend = BlendFunc.Normal;
                gfxFaces.depthTest = gfxFaces.depthWrite = true;
                cubeLight.exposure = 0.8f;
            }

            this.day = day * 0.9f + 0.1f * tgLight;
            float night = 1 - this.day;
            gnd0 = new Vector4(new Vector3(0.5f, 0.7f, 0.8f) * 0.1f, 0.2f);
            dst0 = new Vector4(new Vector3(0.07f, 0.10f, 0.13f) * 1.8f, 0.1f);

            drk0 = new Vector4(0, 0, 0, 0.4f);

            gnd1 = new Vector4(new Vector3(0.7f, 0.65f, 0.5f), 0.05f);
            dst1 = new Vector4(bg1 * 0.95f, 0.008f);
            drk1 = new Vector4(bg1 * 1f, 0.002f);

            // setUniforms piggybacks on first layer rendered
            bgCol = bg1 * this.day + bg0 * night;

            // These uniforms go to envShader, which every material layer shares.
            envShader.setVector("colGndFog", gnd1 * this.day + gnd0 * night);
            envShader.setVector("colDistFog", dst1 * this.day + dst0 * night);
            envShader.setVector("colDarkness", drk1 * this.day + drk0 * night);
            envShader.setVector("baseColor", new Vector4(1, 1, 1, 1));

            cubeLight.writeToShader(gfxFaces.shader);

            // Material layers render in the dictionary's enumeration order.
            foreach (KeyValuePair<string, HWLayer> entry in materials) {
                entry.Value.renderTo(renderer);
            }

            gfxLines.renderTo(renderer);


            // dynamic stuff
            renderInstances(shooter.dynamics, renderer, shooter);

            gfxTest.renderTo(renderer);
            gfxBullets.renderTo(renderer);

            // Stars render last, after all scene geometry.
            gfxStars.renderTo(renderer);
        }

    }
}
