/*
 * An interactive editor for extruded polygon blocks. A top-down 2D canvas lets the user draw,
 * select and reshape polygons snapped to a grid, and a 3D canvas shows the same blocks as
 * triangulated solids or outlines. Each frame, mainloop rebuilds the layout and routes every
 * hotspot through handle, which updates the selection, the scene and two dirty flags; redraw then
 * refills the 2D line, face and point layers from the scene. render draws those layers,
 * regenerating grid lines only when gridDirty is set and the 3D geometry only when dirty is set.
 * The hover and selection indices are shared by hit testing, editing and drawing, and they index
 * selPoly's vertex list, with -1 meaning none.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.math;
using OTK3.mesh;
using System;
using System.Collections.Generic;
using System.IO;

namespace OTK3._apps.action_2023
{
    class AppPolyBlocks : App
    {
        /// <summary>
        /// The 2D canvas draws into these four layers. The grid layer blends additively, so where
        /// the 1x, 2x and 4x grid levels share a line the line gets brighter.
        /// </summary>
        HWLayer gfxFaces = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        HWLayer gfxPoints = new HWLayer(FillMode.Points, BlendFunc.Normal);
        HWLayer gfxGrid = new HWLayer(FillMode.Lines, BlendFunc.Add);

        //aktuelles Polygon
        float currentBottom = 0;
        /// <summary>
        /// These are the extrusion values for the next new block. While a block is selected, the
        /// plus/minus widgets first copy them from that block and then write them back to it.
        /// </summary>
        float currentHeight = 1;
        string currentType = "";

        /// <summary>
        /// selPoly is the block being edited. newPoly is the preview polygon being drawn while left
        /// Ctrl is held, and it is null otherwise.
        /// </summary>
        PolyBlock selPoly = null;
        PolyBlock newPoly = null;
        /// <summary>
        /// These are indices into selPoly.verts for the hovered and the selected vertex or edge,
        /// with -1 for none. An edge index i stands for the edge from vertex i to vertex i+1,
        /// wrapping back to 0 at the end.
        /// </summary>
        int overPoint = -1, overLine = -1;
        int selPoint = -1, selLine = -1;

        /// <summary>
        /// Holds the blocks whose 2D distance to the cursor is below catchDist in this frame. Its
        /// first entry is the one a click selects and the one redraw highlights.
        /// </summary>
        List<PolyBlock> overPolys = new List<PolyBlock>();

        Vector2 mPoint;
        /// <summary>
        /// This is the cursor position at the last click. A drag moves vertices by the snapped
        /// difference from it, and it advances by that same snapped step, so motion smaller than a
        /// grid step keeps accumulating.
        /// </summary>
        Vector4 mDown;
        /// <summary>
        /// Set once an Alt-drag has cloned the block, so one drag makes exactly one copy. It is
        /// cleared when the mouse is released.
        /// </summary>
        bool startCopy = false;

        Vector3 red = new Vector3(1, 0, 0);
        Vector3 wht = new Vector3(1, 1, 1);
        Vector3 gry = new Vector3(1, 1, 1) * 0.5f;

        //Grid ---
        float sGrid = 1f;
        /// <summary>
        /// Scale of the 2D view in screen units per world unit. The mouse wheel multiplies it by 1
        /// + 0.1 per wheel step, and the grid spacing and catchDist are both derived from it.
        /// </summary>
        float zoom = 10f;
        float catchDist = 0.5f;
        /// <summary>
        /// dirty makes render rebuild the 3D geometry from the scene, and gridDirty makes it
        /// regenerate the 2D grid lines; render clears each flag after the rebuild.
        /// </summary>
        bool dirty = true;
        bool gridDirty = true;
        //------------------
        Layout layout = new Layout(24f);
        PolyBlockScene scene = new PolyBlockScene();

        bool viewFaces = true;
        bool viewWire = false;

        View3D view = new View3D(-10f, 0.01f, 10000.0f);

        io.GenericFileDialogs dlg = new io.GenericFileDialogs();

        string filename = "unbenannt";

        /// <summary>
        /// Holds "both", "2D canvas" or another value, which means 3D only. mainloop chooses the
        /// canvas columns from it and render chooses which views to draw.
        /// </summary>
        string canvasState = "both";

        #region 3d
        GridPlane grid3d = new GridPlane();
        basic.System3D pln = new basic.System3D(0, 0, 0, 90, 0, 0);
        HWLayer gfx3D = new HWLayer(FillMode.Faces, basic.BlendFunc.Normal);


        View3D view3D = new View3D(60, 0.01f, 10000.0f);
        /// <summary>
        /// The fly camera is driven by input on the canvas3D hotspot, and its system positions
        /// view3D.
        /// </summary>
        move.FlyCam cam3D = new move.FlyCam(0, 5, -30);

        #endregion
        /// <summary>
        /// Camera of the 2D canvas. Panning moves it, and redrawGridPart centres the grid on its
        /// position.
        /// </summary>
        basic.System3D cam2D = new basic.System3D(0, 0, 0);

        /// <summary>
        /// Builds the first grid and sets up the 3D face layer with the atmosphere shader, a
        /// sunny-day cube light at exposure 1.25 and cullFace -1. The 2D face layer is switched to
        /// alpha blending.
        /// </summary>
        public AppPolyBlocks()
        {
            string X = " 0.000;-0.000";
            Console.WriteLine((456.12344f).ToString(X, System.Globalization.CultureInfo.InvariantCulture));

            redrawGrid();

            gfxFaces.blend = BlendFunc.Alpha;
            
            //atmo sky
            gfx3D.shader = shader.BasicShader.getAtmoShader();
            gfx3D.color(0.9f);


            gfx3D.cullFace = -1;

            var lg = new shader.CubeLight(); lg.presetSunnyDay(); lg.exposure = 1.25f;
            lg.writeToShader(gfx3D.shader);
        }

        /// <summary>
        /// Outlines of trigger and path blocks in the 3D view, cleared and rebuilt together with
        /// gfx3D whenever dirty is set.
        /// </summary>
        HWLayer gfxTrigger = new HWLayer(FillMode.Lines, BlendFunc.Normal);


        /// <summary>
        /// Red points produced by pointCheck, drawn in the 3D view.
        /// </summary>
        HWLayer gfxPointCloud = new HWLayer(FillMode.Points, BlendFunc.Normal);


        /// <summary>
        /// Adds one grid level with spacing gw that covers the viewport. ww and hh are half the
        /// number of lines per axis plus one spare. For example, an 800-wide viewport at zoom 10
        /// and gw 1 gives floor(80*0.5+0.5)+1 = 41, so the lines run from -41 to 41. The offset
        /// snaps the grid centre to the multiple of gw nearest cam2D, which keeps the lines on
        /// world coordinates while panning.
        /// </summary>
        void redrawGridPart(Rect vp, float gw)
        {
            float gw_zoom = gw * zoom;
            // wie viele Blöcke ins Fenster passen
            int ww = (int)Math.Floor(vp.Width / gw_zoom * 0.5f + 0.5f) + 1;
            int hh = (int)Math.Floor(vp.Height / gw_zoom * 0.5f + 0.5f) + 1;

            //offset
            float ox = (int)Math.Floor(cam2D.Pos.X / gw + 0.5f) * gw;
            float oy = (int)Math.Floor(cam2D.Pos.Y / gw + 0.5f) * gw;

            for (int i = -ww; i <= ww; i++)
            {
                gfxGrid.drawLine(i * gw + ox, -hh * gw + oy, i * gw + ox, hh * gw + oy);
            }
            for (int i = -hh; i <= hh; i++)
            {
                gfxGrid.drawLine(-ww * gw + ox, i * gw + oy, ww * gw + ox, i * gw + oy);
            }
        }

        /// <summary>
        /// Chooses the finest spacing as the power of two from floor(log2(16 / zoom)), with a
        /// minimum of 1, and then draws levels at 1x, 2x and 4x that spacing with increasing
        /// brightness. At zoom 10, log2(1.6) is about 0.68 and floors to 0, giving sGrid 1; at zoom
        /// 2, log2(8) is 3, giving sGrid 8. gridCoords snaps to sGrid, so zooming out also coarsens
        /// the snapping.
        /// </summary>
        void redrawGrid()
        {
            Vector3 col = new Vector3(0.7f, 0.8f, 0.9f) * 0.2f;
            gfxGrid.clear();

            sGrid = (float)Math.Floor(Math.Log(16 / zoom, 2));
            sGrid = Math.Max(1, (float)Math.Pow(2, sGrid));
            Console.WriteLine(zoom + " " + sGrid);

            gfxGrid.color(col * 0.25f);
            redrawGridPart(view.viewport, sGrid);
            gfxGrid.color(col * 0.28f);
            redrawGridPart(view.viewport, sGrid * 2);
            gfxGrid.color(col * 0.35f);
            redrawGridPart(view.viewport, sGrid * 4);
            gfxGrid.color(col * 0.35f);
        }

        /// <summary>
        /// Runs once per frame. It sets the title from the last backslash segment of filename,
        /// rebuilds the layout, has processSurface call handle for each hotspot, draws the GUI and
        /// then refills the 2D layers.
        /// </summary>
        public override void mainloop(Rect viewport, InputData input)
        {
            //Title
            string[] f = filename.Split('\\'); title = "polygooons - " + f[f.Length - 1];

            //RahmenBedingungen
            if (input.resized) gridDirty = true;

            //--------------------------------------------------------------------------
            layout.clear(viewport);
            //2D gui
            layout.addWidget("pm", "H", "txt:label..|val:label--|minus:button.|plus:button.");
            layout.addWidget("ed", "H", "txt:label.|edit:edit..");

            // Any canvasState other than "both" or "2D canvas" shows only the 3D canvas.
            string cc = canvasState == "both" ? "|canvas:canvas...|canvas3D:canvas...." :
                        canvasState == "2D canvas" ? "|canvas:canvas." : "|canvas3D:canvas.";
            layout.divideH("", "tools:frame--------" + cc, 0, 0, 0);


            // Widget names in this spec are the names handle matches on; for example, "height:pm"
            // creates the plus/minus widget named height.
            string ss = "numPolys:label-|-|block:title-|numVerts:label-|''''''|name:ed-|type:ed-|''''''|height:pm-|bottom:pm-|''''''|send to back:button-|.|";            
            ss += "view:title-|2D canvas:cvs-|3D canvas:cvs-|both:cvs-|.|";
            
            ss+= "file:title-|load:button-|save:button-|export txt:button-|export tris:button-|export obj:button-|-|clear:button-";

            layout.divideV("tools", ss, 4, 0, 0);
            // handle runs once per hotspot here, so the scene and selection changes it makes are
            // what redraw draws below.
            layout.processSurface(input,handle);
            //2D Render

            guiRenderer.draw(layout.spots,true);
            guiRenderer.style.col = new Vector4(0.5f, 0.5f, 0.5f, 1f);
            
            redraw();
        }


        #region gui
        /// <summary>
        /// Called for each sub-spot of a pm widget. Only the plus or minus spot changes val, by 1
        /// per click, but every spot clamps it to [min, max], so the val label shows the clamped
        /// value.
        /// </summary>
        float handlePlusMinus(Hotspot spot, float val,float min,float max)
        {
            if (spot.name == "plus") { spot.caption = "+"; if (spot.click) val++; }
            if (spot.name == "minus") { spot.caption = "-"; if (spot.click) val--; }
            
            
            val = Math.Max(min, Math.Min(max, val));

            if (spot.name == "val") spot.caption = val + "";
            if (spot.name == "txt") spot.caption = spot.widgetName;

            return val;
        }
        /// <summary>
        /// The edit spot may change txt. When inactive, both the returned text and the caption are
        /// blanked.
        /// </summary>
        string handleEdit(Hotspot spot, string txt,bool active)
        {
            if (spot.name == "txt") spot.caption = spot.widgetName;
            if (spot.name == "edit")
            {
                txt = spot.edit(txt);
                if (!active)
                {
                    txt = spot.caption = "";
                }
            }

            return txt;
        }

        /// <summary>
        /// Handles a single hotspot per call, matched by name, type or widget type. Because one
        /// frame calls it many times, state written while handling an earlier spot is seen by later
        /// spots in the same frame.
        /// </summary>
        void handle(Hotspot spot)
        {
            //PolyBlcok handling
            if (spot.widgetType == "ed")
            {
                // Name and type edits are written straight into the selected block. With no
                // selection, the fields are blanked and greyed.
                if (selPoly != null)
                {
                    if (spot.widgetName == "name") selPoly.name = handleEdit(spot, selPoly.name, true);
                    if (spot.widgetName == "type") selPoly.type = handleEdit(spot, selPoly.type, true);
                }
                else
                {
                    handleEdit(spot, "", false);
                    spot.greyed = true;
                }
            }
            if (spot.widgetType == "pm")
            {
                // The working values are pulled from the selected block before the widget changes
                // them and pushed back afterwards, so the widgets show and edit that block.
                if (selPoly != null)
                {
                    currentBottom = selPoly.bottom;
                    currentHeight = selPoly.height;
                }

                if (spot.widgetName == "height") currentHeight = handlePlusMinus(spot, currentHeight, 0, 999);
                if (spot.widgetName == "bottom") currentBottom = handlePlusMinus(spot, currentBottom, -999, 999);

                if (selPoly != null)
                {
                    selPoly.bottom = currentBottom;
                    selPoly.height = currentHeight;
                }
                // Values are already written back by this point; a click only marks the 3D view
                // for a rebuild.
                if (spot.click) dirty = true;
                
            }
            //canvas handling
            if (spot.type == "cvs")
            {
                canvasState = spot.option(canvasState, "button");
            }
            
            //payload buttons
            if(spot.name== "pointcheck" && spot.click)
            {
                pointCheck();
            }

            //werkzeuge
            if (spot.name == "instr")
            {
                spot.renderType = "title";
                spot.textWrap = true;
                spot.textAlign = "center";

                string c = "howto\n\n2d canvas\n---------";
                c += "\nCTRL+Click   add points/polys";
                c += "\nSelect points/lines/polys with mouse";
                spot.caption = c;
            }
            if (spot.name == "clear" && spot.click)
            {
                scene = new PolyBlockScene();
                filename = "unbenannt";
                dirty = true;
            }
            // Saves the scene through MemStream2 serialization to a .pbl file and adopts the
            // chosen path as filename.
            if (spot.name == "save" && spot.click && dlg.saveDlg(out string fileS, filename, "*.pbl"))
            {
                io.MemStream2 mm = new io.MemStream2();
                scene.serialize(mm);
                mm.save(fileS);
                filename = fileS;
            }
            if (spot.name == "load" && spot.click && dlg.openDlg(out string fileC, filename, "*.pbl"))
            {
                // Loading replaces the whole scene, so the selection is dropped because its
                // indices belong to the old blocks.
                scene = PolyBlockScene.parse(io.MemStream2.loadNew(fileC));
                filename = fileC;
                selLine = selPoint = selPoint = -1;
                selPoly = null;
                dirty = true;
            }

            if (spot.name == "export txt" && spot.click)
            {
                // Text exports append an //EOF marker. The suggested file name is filename cut at
                // its first dot, with "_tris" added for the triangle export.
                string data = scene.exportTxt() + "//EOF";
                if (dlg.saveDlg(out string file, filename.Split('.')[0], "*.txt"))
                {
                    Console.WriteLine(file);
                    using (StreamWriter writer = new StreamWriter(file))
                    {
                        writer.Write(data);
                    }
                }

            }
            if (spot.name == "export tris" && spot.click)
            {
                string data = scene.exportTris() + "//EOF";
                if (dlg.saveDlg(out string file, filename.Split('.')[0] + "_tris", "*.txt"))
                {
                    Console.WriteLine(file);
                    using (StreamWriter writer = new StreamWriter(file))
                    {
                        writer.Write(data);
                    }
                }
            }
            if (spot.name == "export obj" && spot.click)
            {
                string data = scene.exportObj();
                if (dlg.saveDlg(out string file, filename.Split('.')[0], "*.obj"))
                {
                    Console.WriteLine(file);
                    using (StreamWriter writer = new StreamWriter(file))
                    {
                        writer.Write(data);
                    }
                }
            }


            if (spot.name == "rebuild" && spot.click)
            {
                dirty = true;
            }

            if (spot.name == "numPolys")
                spot.caption = "blocks: " + scene.polygons.Count;
            if (spot.name == "numVerts")
                spot.caption = "verts: " + (selPoly != null ? selPoly.verts.Count : 0);
            // Moving the block to the end of the list puts it at the back: redraw walks the list
            // from the end, so this block is drawn first, and hit testing takes the earliest
            // match.
            if (spot.name == "send to back" && spot.click && selPoly != null)
            {
                scene.polygons.Remove(selPoly);
                scene.polygons.Add(selPoly);
            }


            //--------------------------------------------------------------------------
            //3d context
            if (spot.name == "canvas3D")
            {
                if (spot.click)
                    dirty = true;
                // The fly camera reads this spot's input only while it has focus, and the 3D view
                // is resized to the spot every frame.
                cam3D.update(spot.focus, spot.input, 0.1f, 0);
                view3D.resize(spot.rect, cam3D.sys);
            }

            //--------------------------------------------------------------------------
            //2d context:
            bool ctxCircle = spot.input.keyDown(Key.Space);
            if (spot.name == "canvas")
            {
                // Space pans only while the canvas has focus, whereas the middle or right button
                // pans in either case.
                if (!spot.focus) ctxCircle = false;

                if (spot.focus)
                    zoom *= 1 + spot.input.mWheel * 0.1f;

                // Keeps the hit tolerance at five screen units; at zoom 10 it is 0.5 world units.
                catchDist = 5 / zoom;

                ctxCircle |= spot.input.mCenterDown || spot.input.mRightDown;

                if (spot.input.mWheel != 0) gridDirty = true;
            }


            //context moving canvas
            if (spot.name == "canvas" && ctxCircle)
            {
                // The camera moves against the mouse, scaled by 1/zoom, so the content follows the
                // cursor. The return skips all editing in a panning frame.
                if (spot.focus)
                    cam2D.move(-spot.input.mSpeed.X / zoom, -spot.input.mSpeed.Y / zoom, 0);
                view.resize(spot.rect, cam2D, -zoom);
                gridDirty = true;
                return;
            }

            //--------------------------------------------------------------------------
            //context editing
            else if (spot.name == "canvas")
            {
                // The grid only covers view.viewport, so a canvas size change needs new grid
                // lines.
                if (spot.rect.Width != view.viewport.Width || spot.rect.Height != view.viewport.Height) gridDirty = true;
                view.resize(spot.rect, cam2D, -zoom);
                //--------------------------------------------------------------
                //MouseRay
                var ray = view.screenRay(spot.input.mpos);
                // Only the x/y of the ray origin is used as the cursor position on the drawing
                // plane.
                ray.pos.Z = 0;

              
            

                if (spot.click) mDown = ray.pos;
                //--------------------------------------------------------------


            
                bool onEmpty = true;
                // Blocks can be hovered or stacked on only when no preview polygon exists or the
                // preview has just its first, cursor-following vertex.
                bool placeable = newPoly == null || (newPoly != null && newPoly.verts.Count == 1);
                overLine = overPoint = -1;

                // Handles of the selected block take priority: other blocks are hit-tested only
                // when no vertex or edge of it is under the cursor.
                if(selPoly!=null)
                    checkForHits(selPoly, ray.pos.Xyz);

                overPolys.Clear();
                if (placeable && overPoint == -1 && overLine == -1)
                    foreach (var p in scene.polygons)
                    {
                        float dd = p.distance2d(ray.pos.Xy);
                        if (dd < catchDist)
                        {
                            overPolys.Add(p);
                        }
                    }

                // A click that is not on a handle of the selected block starts a new selection. It
                // takes the first block under the cursor and runs a hit test and an edit pass
                // immediately, so the same click can also grab a vertex.
                if (spot.click && (newPoly == null && overPoint == -1 && overLine == -1))
                {
                    selPoly = null;
                    selPoint = selLine = -1;
                    if (overPolys.Count > 0)
                    {
                        selPoly = overPolys[0];
                        if (onEmpty && selPoly != null)
                        {
                            Console.WriteLine("e2");
                            checkForHits(selPoly, ray.pos.Xyz);
                            editPoly(selPoly, spot, ray);
                            onEmpty = false;
                        }
                    }
                }
                //---------------------------------------- --------------------
                //create new
                if (placeable)
                {
                    // New blocks stack on the block under the cursor, with bottom set to that
                    // block's bottom plus its height: bottom 2 with height 3 gives 5, and empty
                    // ground gives 0.
                    if(overPolys.Count > 0)
                    {
                        currentBottom = overPolys[0].bottom + overPolys[0].height;
                    }
                    else
                    {
                        currentBottom = 0;
                    }
                    
                }

                if (selPoly != null) currentHeight = selPoly.height;
                //--------------------------------------------------------------------------
                //context on polygon
                if (selPoly != null)
                {
                    if (onEmpty) editPoly(selPoly, spot, ray);
                    onEmpty = false;
                }
                //--------------------------------------------------------------------------
                //context creating new polygons
                bool ctx = spot.input.keys[Key.ControlLeft];
                // Holding left Ctrl with nothing selected starts a preview polygon with one
                // snapped vertex, which then follows the mouse.
                if (ctx && selPoly == null && selLine == -1 && selPoint == -1 && newPoly == null)
                {
                    Console.WriteLine("new preview poly");
                    newPoly = new PolyBlock();
                    newPoly.verts.Add(gridCoords(ray.pos.Xy));
                }
                // While a preview exists the selection is cleared, so editPoly does not run and
                // the new-polygon path owns the clicks.
                if (newPoly != null)
                {
                    selPoint = overPoint = selLine = overLine = -1;
                    selPoly = null;
                }

                if (newPoly != null)
                {
                    // A click appends a new snapped vertex at the cursor; otherwise the trailing
                    // vertex follows the snapped cursor.
                    if (spot.click)
                    {
                        newPoly.verts.Add(gridCoords(ray.pos.Xy));
                    }
                    else if (newPoly.verts.Count > 0)
                    { 
                        newPoly.verts[newPoly.verts.Count - 1] = gridCoords(ray.pos.Xy);
                    }
                }
                // Releasing Ctrl finishes the polygon. More than two vertices are needed counting
                // the trailing cursor vertex, which is dropped, so two clicks after the start give
                // a two-vertex block; with fewer, the preview is discarded. The new block takes
                // the current bottom and height, goes to index 0 (drawn on top and found first)
                // and becomes the selection.
                if (newPoly != null && !ctx)
                {
                    if (newPoly.verts.Count > 2)
                    {
                        newPoly.verts.RemoveAt(newPoly.verts.Count - 1);
                        newPoly.checkOrder();
                        newPoly.checkDoubles();
                        newPoly.bottom = currentBottom;
                        newPoly.height = currentHeight;
                        Console.WriteLine("add new poly " + newPoly.verts.Count);
                        scene.polygons.Insert(0,newPoly);
                        selPoly = newPoly;
                        dirty = true;
                    }
                    newPoly = null;
                }
            }
        }

        /// <summary>
        /// Applies mouse and key edits to poly using the hover indices from checkForHits. A click
        /// selects a vertex or edge, Ctrl+click on an edge inserts a vertex, and a double click
        /// makes the clicked vertex the first one. R rotates and M mirrors. A drag moves the
        /// vertex, both ends of the edge, or the whole block, and Alt-drag moves a clone. Delete
        /// removes a vertex or the block, and mouse release tidies the vertex list.
        /// </summary>
        private void editPoly(PolyBlock poly, Hotspot spot, basic.Ray3D ray)
        {
            bool alt = spot.input.keys[Key.AltLeft];
            bool ctrl = spot.input.keys[Key.ControlLeft];

            //buttons
            bool flagRot = spot.input.keyFire =="R" && spot.focus;
            bool flagMirr = spot.input.keyFire == "M" && spot.focus;

            //mouse click control
            if (ctrl)
            {
                // While Ctrl is held the vertex and edge selection is dropped every frame, so a
                // Ctrl-drag after the click moves the whole block.
                selPoint = selLine = -1;
            }
            if (spot.click)
            {
                selPoint = overPoint;
                selLine = overLine;

                if (selLine != -1 && ctrl)
                {
                    // The new vertex goes between the edge's two ends: edge 2 inserts at index 3,
                    // and that vertex becomes selected for dragging.
                    poly.verts.Insert(selLine + 1, gridCoords(ray.pos.Xy));
                    selPoint = selLine + 1;
                    selLine = -1;
                }

                if (selPoint != -1)
                {
                    mPoint = poly.verts[selPoint];
                    if (spot.input.mNumClicks == 2)
                    {
                        // A double click makes the clicked vertex index 0 of the block.
                        poly.setStartIndex(selPoint);
                        selPoint = 0;
                        selLine = -1;
                    }
                }
            }

            //button press
            if (flagRot && poly != null)
            {
                poly.rotate(1);
                dirty = true;
            }
            if (flagMirr && poly != null)
            {
                poly.mirror(1);
                dirty = true;
            }

            //mouse move/drag
            if (spot.down)
            {
                // The offset is snapped with gridCoords, so a move smaller than half a grid step
                // gives zero, and mDown stays put until the cursor crosses that threshold.
                var d = ray.pos.Xy - mDown.Xy;
                var gd = gridCoords(d);

                int len = poly.verts.Count;

                if (selPoint != -1)
                    poly.verts[selPoint] += gd;
                else if (selLine != -1)
                {
                    poly.verts[selLine] += gd;
                    // The edge's end vertex wraps, so edge len-1 moves the last vertex and vertex
                    // 0.
                    poly.verts[(selLine + 1) % len] += gd;
                }
                else
                {
                    //copy current poly
                    if (alt && !startCopy && spot.down && spot.input.mWay > 10)
                    {
                        // Once the mouse has travelled more than 10 during an Alt-drag, the block
                        // is cloned a single time. The clone is appended, becomes the selection
                        // and is moved from then on, while the original stays in place.
                        Console.WriteLine("copy poly");
                        startCopy = true;
                        poly = poly.Clone();
                        scene.polygons.Add(poly);
                        selPoly = poly;
                    }
                    // With Alt held, nothing moves until the copy exists.
                    if (!alt || startCopy)
                        for (int i = 0; i < len; i++)
                            poly.verts[i] += gd;
                }
                mDown.Xy += gd;
            }

            //delete
            // A lone vertex is its own double, so checkDoubles in triangulate would empty the
            // block; deleting a vertex of a block with two or fewer removes the whole block.
            if (spot.input.keyFire == "Delete")
            {
                if (selPoint != -1 && poly.verts.Count > 2)
                {
                    poly.verts.RemoveAt(selPoint);
                    overPoint = selPoint = -1;
                    overLine = selLine = -1;
                }
                else if (selPoint == -1 || poly.verts.Count < 3)
                {
                    scene.polygons.Remove(poly);
                    Console.WriteLine("remove poly");
                    overPoint = selPoint = -1;
                    overLine = selLine = -1;
                    selPoly = null;
                }
                dirty = true;
            }

            //mouse drag end
            if (spot.globalUp)
            {
                // On release the vertex list is tidied and the indices are clamped, because the
                // list may have shrunk; a block left with no vertices is removed.
                startCopy = false;
                poly.checkOrder();
                poly.checkDoubles();

                //verts may be changed by clicks
                if (selPoint > poly.verts.Count - 1)
                    selPoint = poly.verts.Count - 1;

                if (overPoint > poly.verts.Count - 1)
                    overPoint = poly.verts.Count - 1;

                if (overLine > poly.verts.Count - 1)
                    overLine = poly.verts.Count - 1;

                if (poly.verts.Count == 0)
                {
                    scene.polygons.Remove(poly);
                    selLine = selPoint = overLine = overPoint = -1;
                    selPoly = null;
                }
                dirty = true;
            }
        }


        //gitter
        Vector2 gridCoords(Vector2 pos)
        {
            // Rounds each axis to the nearest multiple of sGrid; with sGrid 2, 2.7 becomes 2 and
            // 3.1 becomes 4. It also snaps drag offsets, so moves come in whole grid steps.
            var c = pos;
            float w = sGrid;
            c.X = (float)(Math.Round(c.X / w) * w);
            c.Y = (float)(Math.Round(c.Y / w) * w);
            return c;
        }

        /// <summary>
        /// Draws 100000 points from a fixed-seed Noise, scaled by 40 with Y halved, and plots in
        /// red those whose scene.distance lies in [0, 0.1).
        /// </summary>
        void pointCheck()
        {
            gfxPointCloud.clear();
            gfxPointCloud.color(1, 0, 0, 1);

            Noise rnd = new Noise(123);
            for (int i = 0; i < 100000; i++)
            {
                var v = rnd.nextVector3(true) * 40;
                v.Y *= 0.5f;

                float d = scene.distance(v);
                if(d>=0 && d < 0.1f)
                {
                    gfxPointCloud.drawPoint(v);
                }
            }
        }

        #endregion
        #region 3d draw
        /// <summary>
        /// Refills the 2D layers from the scene in back-to-front order, starting with the last list
        /// entry. The first block under the cursor is drawn white unless it is selected; the others
        /// are drawn grey. The preview polygon is drawn last.
        /// </summary>
        void redraw()
        {
            //----------------------------------------
            //redraw 2d
            gfxFaces.clear();
            gfxLines.clear();
            gfxPoints.clear();


            //render non selected polygons
            Vector3 col = gry;
            for (int p = scene.polygons.Count-1; p >= 0; p--)
            {
                var poly = scene.polygons[p];
                if (overPolys.Count>0 && overPolys[0] == poly && poly != selPoly)
                    col = wht;
                else col = gry;

                redrawPoly(poly, poly == selPoly,col);
            }

            
            //handles
            if (newPoly != null)
                redrawPoly(newPoly, true,gry);
            gfxPoints.drawPoint(new Vector3(0, 0, 1000000));
        }
        /// <summary>
        /// Triggers are tinted blue-grey and paths orange, and both get outlines only. Other blocks
        /// also get a filled face whose colour value is top height / 20, so a block whose top is at
        /// 10 gives 0.5.
        /// </summary>
        private void redrawPoly(PolyBlock poly,bool selected,Vector3 col)
        {
            bool isTrigger = poly.type == "trigger";
            bool isPath = poly.type == "path";
            bool dirLine = true;

            //trigger
            if (isTrigger)
            {
                col *= new Vector3(0.7f, 0.8f, 0.9f);
            }
            if (isPath)
            {
                col *= new Vector3(1f, 0.5f, 0.3f);
            }


            gfxLines.color(col);
            if (isPath|| isTrigger)
                gfxLines.drawLines(poly.verts,dirLine);
            else
                gfxLines.drawLines(poly.verts, true);

            float hh = poly.bottom + poly.height;
            gfxFaces.color(hh / 20f, isTrigger ?0:0.5f);
            if(!isPath&&!isTrigger)
                gfxFaces.drawPoly(poly.verts);

            // The selected block gets a black outline, grey vertex dots and white highlights for
            // the hovered and selected vertex and edge, with indices wrapped by % length.
            if (selected)
            {
                int length = poly.verts.Count;
                gfxLines.color(0);
                if(isPath||isTrigger)
                    gfxLines.drawLines(poly.verts, dirLine);
                else
                    gfxLines.drawPoly(poly.verts);
                
                gfxPoints.color(gry);
                gfxPoints.drawPoints(poly.verts);

                if (overPoint != -1)
                {
                    gfxPoints.color(wht);
                    gfxPoints.drawPoint(poly.verts[overPoint % length]);
                }
                if (selPoint != -1)
                {
                    gfxPoints.color(wht);
                    gfxPoints.drawPoint(poly.verts[selPoint % length]);
                }
                //show active line
                if (overLine != -1)
                {
                    gfxLines.color(wht);
                    gfxLines.drawLine(poly.verts[overLine % length], poly.verts[(overLine + 1) % length]);
                }
                if (selLine != -1)
                {
                    gfxLines.color(wht);
                    gfxLines.drawLine(poly.verts[selLine % length], poly.verts[(selLine + 1) % length]);
                }
                    
            }
        }
        /// <summary>
        /// Adds one block to the 3D layers. Triggers are drawn as outlines of each list from
        /// polygons(), paths as the outline of basePoly, and all other blocks as triangles from
        /// triangulate, which are read as consecutive triples.
        /// </summary>
        void rebuildBlock(PolyBlock poly)
        {
            Vector3 col = new Vector3(1, 1, 1);
            bool isTrigger = poly.type == "trigger";
            bool isPath = poly.type == "path";

            if (isTrigger)
            {
                col *= new Vector3(0.5f, 0.6f, 1f);
            }
            if (isPath)
            {
                col *= new Vector3(1f, 0.5f, 0.3f);
            }

            if (isTrigger)
            {
                gfxTrigger.color(col);
                List<List<Vector4>> bounds = poly.polygons();
                foreach(var b in bounds)
                {
                    gfxTrigger.drawLines(b,true);
                }
            }
            else if (isPath)
            {
                gfxTrigger.color(col);
                List<Vector4> b = poly.basePoly();
                gfxTrigger.drawLines(b, true);
            }
            else
            {
                var pp = poly.triangulate(true);
                for (int t = 0; t < pp.Count; t += 3)
                {
                    gfx3D.drawTriangle(pp[t], pp[t + 1], pp[t + 2], true);
                }
            }
        }

        /// <summary>
        /// Finds the nearest vertex and the nearest edge within catchDist. The projection parameter
        /// h is clamped to [0,1], so the distance is measured to the segment: from (1,1) to edge
        /// (0,0)-(2,0), h is 0.5 and the distance is 1. A vertex hit wins, and the edge hit is kept
        /// only when no vertex is near.
        /// </summary>
        void checkForHits(PolyBlock poly,Vector3 pos)
        {
            int overP = -1; int overL = -1;
            float minP = float.MaxValue, minL = float.MaxValue;
            //check for points
            for (int i = 0; i < poly.verts.Count; i++)
            {
                var v = poly.verts[i];
                var dP = Vector2.Distance(pos.Xy, v);
                if (dP < catchDist && dP < minP)
                {
                    minP = dP;
                    overP = i;
                }
                var vv = poly.verts[(i + 1) % poly.verts.Count];
                var p = pos.Xy - v;
                var g = vv - v;
                float h = Math.Max(0, Math.Min(1, Vector2.Dot(p, g) / Vector2.Dot(g, g)));
                var dL = (p - g * h).Length;
                if (dL < catchDist && dL < minL)
                {
                    minL = dL;
                    overL = i;
                }
            }

            overPoint = overP;
            overLine = overP == -1 ? overL : -1;
        }
        #endregion
        #region HWGL Rendering
        /// <summary>
        /// Draws the GUI, then the 2D layers if that canvas is shown, then the 3D view. The 3D
        /// geometry is rebuilt from the scene only when dirty is set, so any change to blocks has
        /// to set it.
        /// </summary>
        public override void render(HWRenderer renderer)
        {
            renderer.clearScreen(0.2f);

            //gui
            guiRenderer.render(guiView, renderer, null);

            //2d
            renderer.setViewport(view);

            if (canvasState == "both" || canvasState == "2D canvas")
            {
                // The grid is regenerated here rather than in handle because it depends on
                // view.viewport, which handle updates.
                if (gridDirty) { redrawGrid(); gridDirty = false; }
                gfxGrid.renderTo(renderer);
                if (viewFaces)
                {
                    gfxFaces.fillMode = viewWire ? FillMode.Lines : FillMode.Faces;
                    gfxFaces.renderTo(renderer);
                }
                gfxLines.renderTo(renderer);
                gfxPoints.renderTo(renderer);
            }
            

            if (canvasState == "both" || canvasState == "3D canvas")
            {
                if (dirty)
                {
                    Console.WriteLine("dirty");
                    gfx3D.clear();
                    gfxTrigger.clear();
                    foreach (var b in scene.polygons)
                    {
                        rebuildBlock(b);
                    }
                    dirty = false;
                }
                renderer.setViewport(view3D);
                renderer.clearScreen(0.3f,0.35f,0.4f);

                grid3d.renderTo(cam3D.sys, renderer, pln);
                gfx3D.renderTo(renderer);
                gfxPointCloud.renderTo(renderer);

                gfxTrigger.renderTo(renderer);
            }
        }
        #endregion
    }
}
