/*
 * Interactive editor: a tools column lists the templates plus fill and clear buttons, and dragging
 * a template onto the canvas previews it at the point where the mouse ray hits the z = 0 plane.
 * mainloop lays out the GUI each frame and routes hotspots to handle, which updates the shared
 * BoxSystem. redraw rebuilds faces and lines only when the level is dirty, while gizmos are
 * cleared every frame. render then draws the 3D layers and the preview beneath the GUI.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using System;
using System.Windows.Forms;

namespace OTK3._apps.clicker
{
    class Clicker01_boxes : App
    {
        View3D gfxView = new View3D(90, 0.01f, 10000);
        HWLayer gfxFaces = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        HWLayer gfxGizmos = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        /// <summary>
        /// Holds the outline of the selected template built at the origin; render draws it with the
        /// model transform so it follows the drag.
        /// </summary>
        HWLayer gfxItem = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        Layout layout = new Layout(24);
        /// <summary>
        /// One transform reused for every drag; its translation row is moved to the mouse hit each
        /// frame.
        /// </summary>
        System3D model = new System3D(0, 0, 0);
        System3D cam = new System3D(0, 0, -500);
        /// <summary>
        /// Index into level.templates of the template being dragged, or -1 when none is selected.
        /// </summary>
        int sel = -1;
        /// <summary>
        /// Set only while the current drag position passes checkPlace; it gates both placement and
        /// the preview.
        /// </summary>
        bool dragging;
        BoxSystem level = new BoxSystem();
        HWTexture tex = new HWTexture(128, 128, 4);
        public bool showTree;

        public Clicker01_boxes()
        {
            tex.fill(new Vector4(1, 0, 0, 1));
            // Depth is off for the 3D layers, so they stack in the order render draws them.
            gfxFaces.depthTest = false;
            gfxFaces.depthWrite = false;
            gfxLines.depthTest = false;
            gfxLines.depthWrite = false;
            gfxGizmos.depthTest = false;
            gfxGizmos.depthWrite = false;
            gfxGizmos.lineWidth = 3;

            level.templates.Add(new BldgTemplate("cage", 40, 20));
            level.templates.Add(new BldgTemplate("hutch", 60, 40));
            level.templates.Add(new BldgTemplate("coop", 20, 60));

        }
        public override void mainloop(Rect viewport, InputData input)
        {
            gfxGizmos.clear();

            guiView.resize(viewport);
            layout.clear(viewport);
            layout.divideH("", "canvas:canvas.|tools:frame--------", 0, 0, 0);
            // Appending the template count gives the tools column one building entry per template,
            // followed by the fill and clear buttons.
            layout.divideV("tools", "box*" + level.templates.Count + ":building-|-|fill:button-|clear:button-|.", 4, 0, 0);
            layout.processSurface(input, handle);
            guiRenderer.draw(layout.spots);

            // The rebuild happens after handle has run, so placements made this frame show at
            // once.
            if (level.dirty) redraw();
        }

        void handle(Hotspot spot)
        {
            // Reacts to down rather than click, so each press adds up to 10 buildings.
            if (spot.name == "fill" && spot.down) level.autoPlace(10);
            if (spot.name == "clear" && spot.click) level.clear();
            if (spot.name == "canvas")
            {
                // Reset every frame so an earlier valid position does not carry over to an invalid
                // one.
                dragging = false;
                gfxView.resize(spot.rect, cam);
                if (spot.dragOver != "" && sel != -1)
                {
                    var template = level.templates[sel];
                    var ray = gfxView.screenRay(spot.input.mpos);
                    // Ground plane through the origin with its normal along z, the plane buildings
                    // are placed on.
                    Plane3D plane = new Plane3D(new Vector4(0, 0, 0, 1), new Vector3(0, 0, 1));
                    Vector4 pos;
                    if (plane.rayHit(ray, out pos))
                    {
                        model.mat.Row3 = pos;
                        dragging = level.checkPlace(new Building(model, template));
                        // Invalid positions get a red outline in the gizmo layer, which is cleared
                        // again next frame.
                        if (!dragging) drawBuilding(gfxGizmos, new Building(model, template), new Vector4(1, 0, 0, 1));
                    }

                }

            }
            if (spot.type == "building")
            {
                spot.renderType = "button";
                // spot.id is used directly as the template index.
                if (spot.down) sel = spot.id;
                if (sel > -1)
                {
                    var template = level.templates[sel];
                    if (spot.click)
                    {
                        var bldg = new Building(new System3D(0, 0, 0), template);
                        gfxItem.clear();
                        drawBuilding(gfxItem, bldg, new Vector4(1, 1, 1, 1));
                    }
                    if (dragging && spot.globalUp)
                    {
                        Console.WriteLine("adding");
                        // model keeps moving with later drags, so the placed building gets
                        // model.clone() and not the shared instance.
                        var bldg = new Building(model.clone(), template);
                        level.place(bldg);
                        drawBuilding(gfxFaces, bldg, new Vector4(1, 1, 1, 1));
                        level.dirty = true;
                    }
                }
                // Releasing anywhere ends the selection, after any placement above.
                if (spot.globalUp) sel = -1;
            }
        }


        void redraw()
        {
            gfxFaces.clear();
            gfxLines.clear();
            gfxLines.color(1, 1);
            // The horizontal line at y = 0 is the ground that checkPlace measures against.
            gfxLines.drawLine(new Vector4(-1000, 0, 0, 1), new Vector4(1000, 0, 0, 1));
            for (int i = 0; i < level.buildings.Count; i++)
            {
                drawBuilding(gfxFaces, level.buildings[i], new Vector4(1, 1, 1, 1));
            }
            level.dirty = false;
        }

        private void drawBuilding(HWLayer target, Building bldg, Vector4 color)
        {
            // Drawn 5 units larger than the template; for the faces layer the exact size also goes
            // to gfxLines as an outline.
            target.drawBox(bldg.sys, bldg.template.w + 5, bldg.template.h + 5, 0, color);
            if (target == gfxFaces)
            {
                gfxLines.drawBox(bldg.sys, bldg.template.w + 0, bldg.template.h + 0, 0, color);
            }
            for (var j = 0; j < bldg.connectors.Count; j++)
            {
                gfxLines.color(0, 0, 1, 1);
                Connector con = bldg.connectors[j];
                // With showTree on, each connector draws a line from this building's centre to
                // every neighbour it recorded.
                if (showTree)
                {
                    for (int k = 0; k < con.neighbors.Count; k++)
                    {
                        gfxLines.drawLine(bldg.sys.Pos, con.neighbors[k].sys.Pos);
                    }
                }
            }


        }

        public override void render(HWRenderer renderer)
        {
            renderer.clearScreen(0.7f, true);
            renderer.setViewport(gfxView);
            gfxFaces.shader.setSampler("diffuse", tex);
            renderer.drawLayer(gfxFaces);
            renderer.drawLayer(gfxLines);
            renderer.drawLayer(gfxGizmos);
            // The preview shows only while the position is valid; invalid positions are shown by
            // the red gizmo.
            if (dragging)
            {
                renderer.drawLayer(gfxItem, model);
            }

            renderer.setViewport(guiView);
            guiRenderer.render(guiView, renderer);

        }
    }
}
