/*
 * An editor that places points on a canvas as patches in a PatchGroup and draws each patch as a
 * textured triangle fan from its core to its vertices. Texcoords come from the rest positions
 * while triangle positions use core + offset * animFac, so moving the offsets warps the texture.
 * The tools work as follows: "edit" adds and drags cores, "move" sets a patch's offset, and
 * "animate" blends the offsets by a slider factor. processSurface calls handler for each hotspot;
 * mainloop then clears the three layers and drawPatches refills them. render draws them in the
 * order faces, lines, points.
 */
using OpenTK;
using OpenTK.Input;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.mesh;
using System;
using System.Windows.Forms;

namespace OTK3._apps {
    class App15_Voronoi : App {
        private View3D view = new View3D(-250, 0.01f, 10000);

        private HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        private HWLayer gfxPoints = new HWLayer(FillMode.Points, BlendFunc.Normal);
        private HWLayer gfxFaces = new HWLayer(FillMode.Faces, BlendFunc.Normal);

        private Random rnd = new Random();
        private string tool = "edit";
        private PatchGroup mesh = new PatchGroup(1);
        private Layout layout= new Layout(24);

        /// <summary>
        /// Hovered and selected patch indices; -1 means none.
        /// </summary>
        private int overId = -1;
        private int selId = -1;
        /// <summary>
        /// Blend factor for the animate tool. Reset and the animate button set it to 0, and the
        /// slider keeps it in -1..1.
        /// </summary>
        private float anim = 1;
        private HWTexture tex = new HWTexture(paths.ress + "bones/veggie01.png", 4);
        public App15_Voronoi() {
            title = "textwist";
            gfxPoints.pointSize = 4;

            // No layer writes depth, so lines and points drawn after the faces are never hidden by
            // them.
            gfxFaces.depthWrite = false;
            gfxLines.depthWrite = false;
            gfxPoints.depthWrite = false;

        }

        public override void mainloop(Rect viewport, InputData input) {
            layout.clear(viewport);

            layout.divideH("", "tools:frame-----|canvas:canvas.", 40, 0, 0);
            layout.divideV("tools", "info:label-|edit:tool-|move:tool-|rot:hSlider-|-|reset:button-|clear:button-|- |animate:tool-|fac:hSlider-|show mesh:button-|.", 4, 0, 0);
            layout.processSurface(input, new Layout.Handler(handler), true);


            view.resize(viewport);
            gfxLines.clear();
            gfxPoints.clear();
            gfxFaces.clear();
            // Set every frame, overriding the Normal blend given at construction.
            gfxFaces.blend = BlendFunc.Alpha;
            gfxLines.color(0.5f, 0.5f, 0.5f, 1);
            gfxPoints.color(0.5f, 0.5f, 0.5f, 1);

            if(tool== "edit") {
                gfxFaces.drawTexQuad(4, -4);
            }
            gfxLines.color(0, 1, 0, 1);
            drawPatches();
        }
        bool showMesh;
        Vector4 mdown;
        /// <summary>
        /// Runs once per hotspot; each branch checks the spot's name or type, so one handler serves
        /// every control.
        /// </summary>
        void handler(Hotspot spot) {
            if (spot.name == "clear" && spot.click) { mesh.clear(); selId = -1; }
            if (spot.name == "reset" && spot.click) { mesh.reset();
                anim = 0;
            }
            if (spot.type == "tool") tool = spot.option(tool, "button");
            if (spot.name == "animate" && spot.click) anim = 0;
            if (spot.name == "show mesh") showMesh = spot.checkbox(showMesh, "button");
            if (spot.name == "fac") anim = spot.hSlider(anim,-1,1);
            if (spot.name == "rot" && selId != -1) mesh.patches[selId].rotation = spot.hSlider(mesh.patches[selId].rotation, -180, 180);
            if (spot.name == "canvas") {
                // Same rule as drawPatches, so hit-testing uses the positions actually drawn: 0
                // for edit, 1 for move, anim for animate.
                float animFac = 0;
                if (tool == "move") animFac = 1;
                if (tool == "animate") animFac = anim;

                Vector4 mpos = view.spaceCoords(new Vector4(spot.input.mpos.X, spot.input.mpos.Y,1,1));

                if (spot.click) mdown = mpos;

                if(spot.focus && selId!=-1) {
                    // After a delete the selection is cleared and the mesh updated, so no stale
                    // index is left pointing past the list.
                    if(spot.input.keys[Key.Delete] || spot.input.keys[Key.BackSpace]) {
                        mesh.kill(selId);selId = -1;
                        mesh.update();
                    }
                }
                overId = -1;
                // Pick radius. Each hit lowers minDist to its own distance, so the nearest patch
                // within range wins.
                float minDist = -20 / view.fov;
                for (int i = 0; i < mesh.patches.Count; i++) {
                    float dist = (mesh.patches[i].core + mesh.patches[i].offset *animFac- mpos).Length;
                    if (dist < minDist) {
                        overId = i;minDist = dist;
                    }
                }

                if (spot.down) {
                    if (spot.click) { 
                        selId = overId;
                        // Clicking empty canvas in edit mode adds a patch at the click point,
                        // flattened to Z = 0, and selects it as the last entry.
                        if (selId == -1 && tool=="edit") {
                            mdown.Z = 0;
                            mesh.Add(mdown);
                            mesh.update();
                            selId = mesh.patches.Count-1;
                        }
                    }
                    if (selId != -1) {
                        Vector4 active = mesh.patches[selId].core;
                        Vector4 rel = mdown - active;
                        if (!spot.click) rel *= 0;
                        Vector4 mnew = mpos;
                        // With animFac = 1 in move mode, this offset puts the drawn core exactly
                        // under the mouse.
                        if (tool == "move") mesh.patches[selId].offset = mnew - mesh.patches[selId].core;

                        // Incremental drag: the core moves by the distance since the last event,
                        // then mdown is reset. Example: mdown (1,1) and mpos (1.5,1) move the core
                        // +0.5 in X.
                        if (tool == "edit") {
                            Vector4 dif = mpos - mdown;
                            mesh.patches[selId].core += dif;
                            mdown = mpos;
                            mesh.update();
                        }
                    }
                }



            }
        }
        /// <summary>
        /// For each patch, builds one triangle per consecutive vertex pair together with the core.
        /// Texcoords use positions*0.5 + 0.5, which maps -1..1 to 0..1; a rest vertex at (-1,1)
        /// samples (0,1).
        /// </summary>
        void drawPatches() {
            gfxPoints.color(1, 0, 0, 1);
            gfxLines.color(0.5f, 0.5f, 0.5f, 1);
            gfxFaces.color(1, 0, 0, 1);
            Vector4 cWhite = new Vector4(1, 1, 1, 1);
            Vector4 relBase = new Vector4(0.5f, 0.5f, 0.5f, 0);
            float animFac = 0;
            if (tool == "move") animFac = 1;
            if (tool == "animate") animFac = anim;
            for (int j = 0; j < mesh.patches.Count; j++) {
                gfxPoints.color(0, 1, 0, 1);
                Patch pc = mesh.patches[j];
                Vector4 patchCore = pc.core+ pc.offset * animFac;
                Vector4 tCenter = pc.core * 0.5f+ relBase;

                int numIds = pc.ids.Count;
                Vector4 avg = new Vector4();
                for (int i = 0; i < numIds; i++) {
                    Vector4 thisTip = mesh.getVertex(pc, i, animFac);
                    Vector4 nextTip = mesh.getVertex(pc, i + 1, animFac);
                    // Texcoords use animFac 0, the rest shape, while positions use the current
                    // factor; this is what makes the texture stretch.
                    Vector4 relThis = mesh.getVertex(pc, i,0)*0.5f+ relBase;
                    Vector4 relNext = mesh.getVertex(pc, i + 1,0) * 0.5f+ relBase;
                    avg += thisTip;


                    if (showMesh) {
                        gfxLines.drawLine(thisTip, nextTip);
                        gfxPoints.drawPoint(thisTip);
                    }
                    gfxFaces.writeData("vcolor", new Vector4[] { cWhite, cWhite, cWhite });

                    gfxFaces.writeData("vtexcoord", new Vector4[] { relThis, relNext, tCenter,relThis });
                    gfxFaces.writeTriangle(thisTip, nextTip, patchCore);
                }
                avg *= (1.0f / numIds);
                avg = patchCore;
                if (showMesh) {
                    gfxPoints.drawPoint(avg);
                    for (int i = 0; i < numIds; i++) {
                        Vector4 thisTip = mesh.getVertex(pc, i, animFac);
                        Vector4 nextTip = mesh.getVertex(pc, i + 1, animFac);
                        Vector4 mid = (thisTip + nextTip) * 0.5f;
                        gfxPoints.drawPoint(mid);
                        gfxLines.drawLine(mid, avg);
                    }
                }
                gfxPoints.color(1, 0, 0, 1);
            
                // Later colours override earlier ones, so a selected patch shows white even when
                // it is also hovered.
                if (j == overId) gfxPoints.color(1, 0.5f, 0, 1);
                if (j == selId) gfxPoints.color(1, 1, 1, 1);
                gfxPoints.drawPoint(patchCore);
                


            }
            
            
            
            gfxPoints.color(0, 1, 0, 1);
            for (int i = 0; i < mesh.baseVerts.Count; i++) {
                
            }
        }
        /// <summary>
        /// Outline of a polygon; the modulo joins the last vertex back to the first.
        /// </summary>
        private void drawPoly(Polygon poly) {
            int numVerts = poly.verts.Count;
            for (int i = 0; i < numVerts; i++) {
                gfxLines.drawLine(poly.verts[i], poly.verts[(i + 1) % numVerts]);
                gfxPoints.drawPoint(poly.verts[i]);
            }
        }





        public override void render(HWRenderer renderer) {
            renderer.clearScreen(0.3f, true);
            guiView.resize(viewport);
            guiRenderer.clear();
            guiRenderer.draw(layout.spots, false);
            guiRenderer.render(guiView, renderer);
            renderer.setViewport(view);

            // The sampler is bound just before the face layer is drawn.
            gfxFaces.shader.setSampler("diffuse", tex);
            renderer.drawLayer(gfxFaces);

            renderer.drawLayer(gfxLines);
            renderer.drawLayer(gfxPoints);



        }
    }


}
