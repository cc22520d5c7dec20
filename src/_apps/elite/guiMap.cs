/*
 * Drives the star-map screen: it keeps four procedural grids of star systems around the
 * commander's position, turns them into sky sprites and nebula lights, and lets the user orbit the
 * map, pick a target and start travel. In dolly mode the camera orbits the origin and the scene is
 * drawn relative to commander.spacePos; after "dive" a probe is flown freely, and its position is
 * written back into commander.spacePos each frame. redrawMap rebuilds sprites only when a grid
 * changes or a slider forces it, and records that position in scanPos. render then shifts the
 * stored sprites by spacePos - scanPos, so the sky follows the camera between rebuilds.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.math;
using OTK3.move;
using OTK3.sdf;
using OTK3.shader;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Vector3 = OpenTK.Vector3;
using Vector4 = OpenTK.Vector4;

namespace OTK3._apps.elite
{
    class guiMap : GuiSubSystem
    {
        datCommander commander;
        public NearSkyGfx gfxSky = new NearSkyGfx();
        /// <summary>
        /// Four star grids differ only in their constructor arguments; each is queried and drawn
        /// around commander.spacePos, and only the nebula grid is drawn as clouds (type 1).
        /// </summary>
        RessourceGrid2<datSystem> smallStars = new RessourceGrid2<datSystem>(123, 1, 5, 0, 1, "");
        RessourceGrid2<datSystem> largeStars = new RessourceGrid2<datSystem>(456, 2, 3, 0, 1, "");
        RessourceGrid2<datSystem> nebulae = new RessourceGrid2<datSystem>(823, 4, 4, 0, 0.05f, "");
        RessourceGrid2<datSystem> farStars = new RessourceGrid2<datSystem>(429, 8, 3, 0, 1, "");
        /// <summary>
        /// Buoy positions are absolute, like spacePos; redrawMap turns them into directions from
        /// the commander every call.
        /// </summary>
        List<Vector4> buoys = new List<Vector4>();

        //View
        View3D view = new View3D(90, 0.01f , 10000f);
        /// <summary>
        /// Separate view for 3D text labels, resized to the whole viewport in mainloop, while view
        /// is fitted to the canvas hotspot.
        /// </summary>
        View3D labelView = new View3D(0, 0.01f, 10000f);
        /// <summary>
        /// Orbit camera in dolly mode; in free flight it copies the probe's rotation but stays at
        /// the origin.
        /// </summary>
        public System3D cam = new System3D(0, 0, -7, 30, 0, 0);
        /// <summary>
        /// Free-flight body whose position becomes commander.spacePos; it is re-seated on spacePos
        /// whenever the map is in dolly mode or a dive starts.
        /// </summary>
        System3D probe = new System3D(0, 0, -7, 30, 0, 0);
        Steer steer = new Steer(InputType.DOLLY);

        //Grafik
        HWLayer gfxFaces = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        HWLayer gfxPoints0 = new HWLayer(FillMode.Points, BlendFunc.Normal);
        HWLayer gfxPoints1 = new HWLayer(FillMode.Points, BlendFunc.Normal);
        HWLayer gfxPoints2 = new HWLayer(FillMode.Points, BlendFunc.Normal);
        HWLayer gfxBuoys = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        HWLayer gfxBuoyTexts = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        GuiRenderer gfxLabels = new GuiRenderer();
        mesh.GridPlane grid = new mesh.GridPlane();
        HWTexture tex = new HWTexture(paths.ress + "elite/map.png");

        float physRad = 5;
        float starSize = 0.25f;
        float fogDensity = 0.3f;
        float zoom = 0;
        /// <summary>
        /// Distance to the nearest star found by redrawMap, reset to the 0.3 search limit each
        /// call.
        /// </summary>
        public float ndist = -1f;

        Editor2<datSystem> mapEditor = new Editor2<datSystem>();
        PickSet<datSystem> pickObjects = new PickSet<datSystem>();
        public datSystem nearest;
        /// <summary>
        /// Commander position at the last sprite rebuild; render passes spacePos - scanPos so
        /// sprites built relative to it stay in place.
        /// </summary>
        public Vector4 scanPos;
        List<datSystem> stars = new List<datSystem>();

        /// <summary>
        /// True for the orbiting map with side panels, false for free flight with a full-screen
        /// canvas.
        /// </summary>
        public bool dolly = true;

        public guiMap(datCommander commander)
        {
            this.commander = commander;
            // Starts the orbit camera at (10, 4, -4); the first canvas update pulls it back onto a
            // sphere around the origin.
            cam.mat.Row3 = new Vector4(10, 4, -4, 1);

            gfxPoints0.pointSize = 2f;
            gfxPoints1.pointSize = 4f;
            gfxPoints2.pointSize = 8f;
            // Builds the sprites once at construction so the first frame already has a sky.
            redrawMap(physRad);
            gfxLines.blend = BlendFunc.AddAlpha;
            gfxLines.lineWidth = 2;
            gfxFaces.blend = BlendFunc.Add;
            gfxFaces.depthWrite = false;
            // Two flat textured quads of size 10 and 20 at brightness 0.1 and 0.2, drawn
            // additively without depth writes, so they overlay each other and the grid instead of
            // hiding them.
            gfxFaces.drawTexQuad(new System3D(0, 0, 0, 90, 0,0), 10, 10, v4(1, 1, 1, 1) * 0.1f, 0, 0, 1, 1);
            gfxFaces.drawTexQuad(new System3D(0, 0, 0, 90, 0, 0), 20, 20, v4(1, 1, 1, 1) * 0.2f, 0, 0, 1, 1);

            buoys.Add(new Vector4(54, -5, -38, 1));
            buoys.Add(new Vector4(80, 8, -32, 1));
            buoys.Add(new Vector4(44, -14, 25, 1));
            buoys.Add(new Vector4(1, 0, 0, 1));
        }

       
        private void redrawMap(float xphysRad, bool needsRecalc = false)
        {
            // The non-short-circuit | makes every grid's collect run on every call, even when an
            // earlier one already returned true or needsRecalc is set.
            if (needsRecalc | smallStars.collect(commander.spacePos) | largeStars.collect(commander.spacePos) | nebulae.collect(commander.spacePos) | farStars.collect(commander.spacePos))
            {
                // Sprites and nebula lights are rebuilt from scratch only when some grid changed
                // or a slider was dragged, so they stay relative to scanPos until the next rebuild.
                gfxSky.objects.Clear();
                gfxSky.lights.Clear();

                redrawGrid(commander.spacePos, smallStars, 0);
                redrawGrid(commander.spacePos, largeStars, 0);
                redrawGrid(commander.spacePos, nebulae, 1);
                redrawGrid(commander.spacePos, farStars, 0);
                // Marks the position the rebuilt sprites are relative to; render uses it to offset
                // them until the next rebuild.
                scanPos = commander.spacePos;
            }

            gfxSky.starcol = Vector4.Zero;
            nearest = null;
            // Search limit: only stars closer than 0.3 can become the main light.
            ndist = 0.3f;
            // Each call gets the best distance and system found so far and returns updated ones,
            // so after the three star grids nearest is the closest match within the limit; nebulae
            // are left out.
            ndist = smallStars.findNearest(commander.spacePos, ndist, nearest, out nearest);
            ndist = largeStars.findNearest(commander.spacePos, ndist, nearest, out nearest);
            ndist = farStars.findNearest(commander.spacePos, ndist, nearest, out nearest);
            if (nearest != null)
            {
                // The nearest star becomes the sky's main light direction and colour at half
                // strength; with none found, starcol stays zero.
                gfxSky.starDir = (nearest.sys.Pos - commander.spacePos).Xyz;
                gfxSky.starcol = nearest.col * 0.5f;
            }

            gfxBuoys.clear();
            Vector4 col = new Vector4(1, 0.5f, 0, 1);
            for (int i = 0; i < buoys.Count; i++)
            {
                Vector3 dir = buoys[i].Xyz - commander.spacePos.Xyz;
                float dist0 = dir.Length;
                float box0 = 0.1f;
                if (dist0 > 1f)
                {
                    // Buoys farther than 1 unit are pulled onto the unit sphere around the viewer,
                    // and their box shrinks by the same factor. A buoy 10 units away is drawn 1
                    // unit out as a 0.01 box, which looks the same from the viewer. The buoy at
                    // (1,0,0), seen from the origin, is exactly 1 away and keeps its true place
                    // and 0.1 size.
                    dir /= dist0 * 1f;
                    box0 /= dist0 * 1f;
                }
                gfxBuoys.drawBox(new System3D(new Vector4(dir, 1.0f)), box0, box0, box0, col);
            }
        }

        private void redrawGrid(Vector4 eye, RessourceGrid2<datSystem> grid, int type)
        {
            // Cull radius is half a cell short of the grid's view radius times its cell size; for
            // example, a view radius of 5 and cell size 1 give 4.5.
            float maxDist = (grid.viewRad - 0.5f) * grid.cellSize;
            Vector3 fowd = cam.Dir * maxDist * 0;
            Vector4 eyeP = v4(eye.Xyz + fowd, 1);
            Vector4 vcol = v4(1, 1, 1, 1);

            foreach (KeyValuePair<string, datSystem> sys in grid.items2)
            {
                datSystem item = sys.Value;
                Vector3 dir = item.sys.Pos.Xyz - eye.Xyz;
                float len = dir.Length;

                if (len < maxDist)
                {
                    datSystem detailss = item;
                    detailss.createDetails(type, maxDist);

                    System3D objSys = detailss.sys.clone();
                    // The sprite is stored relative to the eye, not in absolute space, which is
                    // why render later subtracts only the movement since the rebuild.
                    objSys.mat.Row3 = v4(dir, 1);

                    if (type == 0)
                    {
                        //Stars
                        gfxSky.addNewObject(detailss, new skySprite(detailss.type, objSys, detailss.size * starSize * 1 + 0.01f, maxDist, detailss.col, 0, 0));
                    }

                    if (type == 1)
                    {
                        //Nebula
                        uint sseed = detailss.seed;
                        // The loop below runs while x < cloudCountMax, so a fractional value such
                        // as 3.4 yields four clouds (x = 0..3).
                        float cloudCountMax = Noise.fNoise2D(sseed, 313) * 5 + 2;
                        Vector3 spread = new Vector3(
                            Noise.fNoise2D(sseed, 310),
                            Noise.fNoise2D(sseed, 311),
                            Noise.fNoise2D(sseed, 312)) * cloudCountMax * 0.12f;

                        //color
                        float colStep = ((Noise.fNoise2D(sseed, 315) + 0.2f) / cloudCountMax);
                        float colG = Noise.fNoise2D(sseed, 317) * 1.5f + 0.5f;
                        float colB = Noise.fNoise2D(sseed, 318) * 1.5f + 0.5f;
                        Vector4 col = new Vector4(1 - colStep, colG, colB + colStep, 1);

                        for (int x = 0; x < cloudCountMax; x++)
                        {
                            System3D sysCld = objSys.clone();
                            // Per-cloud seed 10, 20, 30… so each cloud gets its own noise values
                            // while the whole nebula stays reproducible from the system seed.
                            uint seedP = (uint)(x * 10 + 10);

                            //spread
                            float tscl = ((Noise.fNoise3D(sseed, 300, seedP) * 0.7f + 0.3f) * grid.cellSize);
                            sysCld.mat.Row3.X += (Noise.fNoise3D(sseed, 301, seedP) - 0.5f) * tscl * spread.X;
                            sysCld.mat.Row3.Y += (Noise.fNoise3D(sseed, 302, seedP) - 0.5f) * tscl * spread.Y;
                            sysCld.mat.Row3.Z += (Noise.fNoise3D(sseed, 303, seedP) - 0.5f) * tscl * spread.Z;

                            //fragmentation
                            float sprtX = (float)Math.Floor(Noise.fNoise3D(sseed, 304, seedP) * 4);
                            float sprtY = (float)Math.Floor(Noise.fNoise3D(sseed, 305, seedP) * 4);
                            if (sprtX == 0 && sprtY == 0) sprtX = 1; //force non-empty

                            gfxSky.addNewObject(detailss, new skySprite(detailss.type, sysCld, (tscl), maxDist, col * fogDensity, sprtX, sprtY));
                            // Lights are stored as position/colour pairs in one list;
                            // NearSkyGfx.renderTo reads them two at a time, so these two Adds must
                            // stay together and in this order.
                            gfxSky.lights.Add(sysCld.Pos);
                            gfxSky.lights.Add(col);
                            col.X += colStep;
                            sprtX += 1;
                            col.Z -= colStep;
                        }
                    }
                }
            }
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            // The layout is rebuilt every frame, because dolly can change between frames and the
            // two modes use different panel sets.
            layout.clear(viewport);
            labelView.resize(viewport);

            if (dolly)
            {
                layout.divideH("", "a.|canvas:empty....|c.", 40, 0, 0);
                layout.divideV("a", "top:frame..|data0:title-|data1:title-|data2:title-|mid:empty.|bt:frame...", 0, 0, 0);
                layout.divideV("top", "starsys:label.", 10, 0, 0);
                layout.divideV("c", "travel:button--|fullmap:empty#|zoom:hSlider-|starsize:hSlider-|fogdensity:hSlider-|d:frame.|dive:button--", 0, 0, 0);
            }
            else
            {
                // Free flight shows only a full-screen canvas, so the panel hotspots (travel,
                // sliders, data fields) get no callbacks in this mode.
                layout.divideH("", "canvas:canvas.", 0, 0, 0);
            }


            // Runs handle for every hotspot; camera, picking and redrawMap all happen inside it,
            // before the target line is built below.
            layout.processSurface(input, handle);


            gfxLines.clear();
            Vector3 pos = commander.endPos.Xyz;
            Vector4 spos = new Vector4(0, 0, 0, 1);
            // Target vector relative to the commander, with W forced to 1 so it can be drawn as a
            // point.
            Vector4 diff = commander.endPos - commander.spacePos;
            diff.W = 1;
            Vector4 ndiff = diff;
            // ndiff is the target flattened onto the Y = 0 plane; the second line drops from the
            // target to the plane to show its height.
            ndiff.Y = 0;
            if (dolly)
            {
                // The target line turns orange while a travel sequence is running and is green
                // otherwise.
                if (commander.travelSequence > 0)
                {
                    gfxLines.color(0.9f, 0.5f, 0f);
                }
                else
                {
                    gfxLines.color(0.0f, 0.7f, 0f);
                }

                gfxLines.drawLine(spos, diff);
                gfxLines.color(0.0f, 0.2f, 0f);
                gfxLines.drawLine(diff, ndiff);
            }
        }

        void handle(Hotspot spot)
        {
            if (spot.name == "dive" && spot.click)
            {
                dolly = false;
                Console.WriteLine(cam.Dir);
                // Dive moves the commander 10 units along -Z. Adding a vector with W = 1 also
                // raises W, so the next line sets it back to 1.
                commander.spacePos += new Vector4(0, 0, -10, 1);
                commander.spacePos.W = 1;
                probe.mat.Row3 = commander.spacePos;
            }

            if (spot.name == "fogdensity" || spot.name == "starsize")
            {
                if (spot.name == "fogdensity")
                    fogDensity = spot.hSlider(fogDensity, 0.1f, 1f);
                if (spot.name == "starsize")
                    starSize = spot.hSlider(starSize, 0.05f, 0.5f);

                // While a slider is held, the map is rebuilt with needsRecalc so new sprite sizes
                // and fog colours show up at once; the grids alone would not report a change.
                if (spot.down)
                {
                    redrawMap(physRad, true);
                }
            }

            if (spot.name == "zoom")
            {
                zoom = spot.hSlider(zoom, -0.5f, 0.5f);
                // When released, zoom shrinks to 30% each frame, so the orbit glides to a stop:
                // 0.5 → 0.15 → 0.045.
                if (!spot.down) zoom *= 0.3f;
            }

            if (spot.name == "canvas")
            {
                if (dolly)
                {
                    if (spot.down)
                    {
                        steer.update(spot.input, InputType.DOLLY);
                    }
                    // Zoom moves the camera along its view axis; the orbit radius is then taken
                    // from the new distance to the origin.
                    cam.move(0, 0, zoom);
                    cam.steer(steer.rotations);

                    Vector3 dir = cam.mat.Row2.Xyz;
                    float radd = cam.Pos.Xyz.Length;
                    if (radd < 0.1f) radd = 0.1f;
                    if (radd > 20) radd = 20;
                    // Puts the camera back on a sphere around the origin, looking at it, at the
                    // clamped radius of 0.1 to 20, whatever the steering did to its position.
                    cam.mat.Row3 = new Vector4(dir * -radd, 1);
                    // Damps steering each frame, so rotation eases out after the mouse is
                    // released.
                    steer.dim(0.5f, 0.5f);

                    //select
                    redrawMap(physRad);
                    // Keeps the probe on the commander so a later dive or free flight starts from
                    // there.
                    probe.mat.Row3 = commander.spacePos;
                }
                else
                {
                    if (spot.focus)
                    {
                        steer.update(spot.input, InputType.SIXDOF);
                    }

                    // The probe turns at half the steering rate and moves very slowly (0.002 per
                    // unit of input); the stronger damping of 0.9 makes the motion coast longer.
                    probe.steer(steer.rotations * 0.5f);
                    probe.move(steer.moves * 0.002f);
                    steer.dim(0.9f, 0.9f);

                    // In free flight the probe is the commander: its position becomes spacePos,
                    // and the camera keeps only its rotation at the origin, because the scene is
                    // drawn relative to spacePos.
                    commander.spacePos = probe.Pos;
                    cam.mat = probe.mat;
                    cam.mat.Row3 = new Vector4(0, 0, 0, 1);

                    redrawMap(physRad);
                    // The space key returns to the orbiting map from the next frame on.
                    if (spot.input.keyDown(" "))
                    {
                        dolly = true;
                    }
                }

                view.resize(spot.rect, cam);
                if (dolly)
                {
                    // No picking during travel; the map is only refreshed as spacePos changes.
                    if (commander.travelSequence > 0)
                    {
                        //wait
                        redrawMap(physRad);
                    }
                    else
                    {
                        //list
                        pickObjects.Clear();
                        foreach (KeyValuePair<string, datSystem> sys in smallStars.items2)
                        {
                            // Pick spheres use positions relative to the commander, matching the
                            // view's origin.
                            pickObjects.Add(new sdfSphere(sys.Value.sys.Pos - commander.spacePos, 0.01f), sys.Value);
                        }
                        foreach (KeyValuePair<string, datSystem> sys in largeStars.items2)
                        {
                            pickObjects.Add(new sdfSphere(sys.Value.sys.Pos - commander.spacePos, 0.01f), sys.Value);
                        }
                        foreach (KeyValuePair<string, datSystem> sys in farStars.items2)
                        {
                            pickObjects.Add(new sdfSphere(sys.Value.sys.Pos - commander.spacePos, 0.01f), sys.Value);
                        }

                        //interaction
                        mapEditor.update(view, spot.input);
                        mapEditor.check(pickObjects, true, starSize);
                        if (pickObjects.selID != -1)
                        {
                            if (spot.click)
                            {
                                // A click on a hovered star makes it the target and moves endPos
                                // to it, which the target line, the label and the travel button
                                // all use.
                                commander.selTarget = pickObjects.items[pickObjects.selID];
                                commander.endPos = commander.selTarget.sys.Pos;
                                Console.WriteLine(commander.endPos);
                            }
                        }
                    }
                }
            }

            if (spot.name == "starsys" && commander.selTarget != null)
            {
                Vector3 tppos = commander.selTarget.sys.Pos.Xyz - commander.spacePos.Xyz;
                spot.caption = "\n[h1b]target:\n[]" +
                    "\n[h3]id: " + commander.selTarget.seed.ToString() +
                    "\ndist: " + tppos.Length.ToString();
            }

            if (commander.selTarget != null)
            {
                Vector3 vdir = (commander.selTarget.sys.Pos.Xyz - commander.spacePos.Xyz);
                if (spot.name == "data0")
                {
                    spot.caption = " seed: " + commander.selTarget.seed.ToString();
                }

                if (spot.name == "data1")
                {
                    // Distance is cut down to two decimals, so 3.14159 is shown as 3.14.
                    spot.caption = " dist: " + (Math.Floor(vdir.Length * 100) / 100).ToString() + " LJ";
                }

                if (spot.name == "data2")
                {
                    spot.caption = " time: " + commander.travelSequence.ToString();
                }
            }

            if (spot.name == "travel" && spot.click && commander.selTarget != null)
            {
                // Travel goes to endPos, which is the selected star's position whenever a target
                // is set.
                commander.travelTo(commander.endPos);
            }
        }

        public override void render(HWRenderer renderer)
        {
            gfxLabels.clear();
            // Negated commander position, used to turn absolute coordinates into
            // commander-relative ones for the label and the grid.
            Vector4 engPos = new Vector4(-commander.spacePos.Xyz, 1);
            gfxLabels.writeText3D(view, new Vector4(engPos.Xyz + commander.endPos.Xyz, 1), commander.selTarget != null ? commander.selTarget.getName() : "target", view.viewport, "");

            renderer.setViewport(view);
            // Only depth is cleared here; the sky pass clears the colour buffer to its ambient
            // colour inside renderTo.
            renderer.clearDepth();

            // The offset is the movement since the last rebuild, so sprites stored relative to
            // scanPos appear at their right place.
            gfxSky.renderTo(renderer, cam.Pos, commander.spacePos - scanPos);

            renderer.setViewport(view);
            grid.color = new Vector4(1, 1, 1, 1);
            // The grid is placed at the absolute origin, seen from the commander, and turned 90
            // degrees so it lies flat.
            grid.renderTo(cam, renderer, new System3D(engPos, 90, 0, 0));


            gfxFaces.shader.setSampler("diffuse", tex);
            renderer.drawLayer(gfxFaces);
            renderer.drawLayer(gfxLines);
            renderer.drawLayer(gfxBuoys);


            // Labels are drawn last with their own view so they stay on top of the 3D layers.
            gfxLabels.render(labelView, renderer);
        }//draw layers to screen
    }
}
