/*
 * Builds a small editor for signed-distance-field primitives that turns each shape into a mesh,
 * draws it with one of four textures, and lets the user select, drag, add and delete shapes. Each
 * frame, mainloop lays out the GUI and runs the handler through layout.processSurface. It then
 * removes any shape marked for deletion and rebuilds every line and face layer from the shapes
 * list. The picks object links the two halves. Its selID and killID are written by the handler and
 * the editor and read by redraw, redrawGizmos and the deletion step, and -1 means none.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OTK3.basic;
using OTK3.mesh;
using OTK3._main;
using OTK3.shader;
using OTK3.move;
using OTK3.sdf;
using OTK3.layout;

namespace OTK3._apps
{
    class App21_SDF_Meshing : App
    {

        /// <summary>
        /// Perspective view that the canvas resizes every frame against the current viewport and
        /// cam before the editor reads it.
        /// </summary>
        View3D view = new View3D(90, 0.01f, 10000f);
        System3D cam = new System3D(0, 0, 0);

        /// <summary>
        /// Plane handed to editor.getMove to turn pointer motion into a 3D offset, and also drawn
        /// as the reference grid when wireframe is on.
        /// </summary>
        System3D workPlane = new System3D(0, -1.5f, 0, 90, 0, 0);

        Steer steer = new Steer(InputType.SIXDOF);
        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);

        HWLayer gfxGizmoLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        HWLayer gfxFaces = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxPoints = new HWLayer(FillMode.Points, BlendFunc.Normal);

        GridPlane grid = new GridPlane();

        Vector4 wht = new Vector4(1f, 1f, 1f, 1f);
        Vector4 wht2 = new Vector4(1f, 1f, 1f, 0.3f);


        /// <summary>
        /// The material ids of all shapes are kept below this list's count, and render draws the
        /// face layer once per entry, so adding a texture adds a material slot.
        /// </summary>
        List<HWTexture> textures = new List<HWTexture>();
        HWShader pShader = ExampleShaders.getProjectionShader();
        HWShader cShader = ExampleShaders.getCubelightShader();


        // interaction
        Layout layout = new Layout(24);

        bool wireframe = true;
        bool texture = true;

        Editor2<int> editor = new Editor2<int>();
        PickSet<int> picks = new PickSet<int>();

        /// <summary>
        /// Scene content; list indices double as the ids stored in picks.selID and picks.killID, so
        /// removing an entry must also reset those.
        /// </summary>
        List<EditorPrimitive> shapes = new List<EditorPrimitive>();
        public App21_SDF_Meshing()
        {
            title = "primitives";

            gfxLines.blend = BlendFunc.Alpha;
            gfxLines.cullFace = -1;

            gfxGizmoLines.blend = BlendFunc.Alpha;
            gfxGizmoLines.cullFace = -1;

            gfxFaces.shader = pShader;
            gfxFaces.cullFace = -1;

            gfxPoints.pointSize = 8f;

            textures.Add(new HWTexture(pathscene + "0200.png", 4, false));
            textures.Add(new HWTexture(pathscene + "0201.png", 4, false));
            textures.Add(new HWTexture(pathscene + "0202.png", 4, false));
            textures.Add(new HWTexture(pathscene + "0203.png", 4, false));

            pShader.setSampler("diffuse", textures[0]);

            sdfEllipsoid s2 = new sdfEllipsoid(new System3D(0f, 0f, 10f), new Vector3(0.6f, 0.4f, 0.5f));
            sdfEllipsoid s1 = new sdfEllipsoid(new System3D(0.7f, 0f, 9f), new Vector3(0.8f, 0.3f, 1.0f));

            sdfBox s3 = new sdfBox(new System3D(-2f, 0f, 8f), new Vector3(0.6f, 0.3f, 0.5f));
            sdfRoundedCone s4 = new sdfRoundedCone(new System3D(-1f, 0f, 5f), 1f, 0.4f, 0.2f);

            

            s1.sys.steer(0,15,15);

            // The first two shapes use material 1 and large extents, 100 units on two axes, to
            // form a backdrop and a floor just below the work plane; the props use material 2, and
            // shapes added from the toolbar start at material 0.
            shapes.Add(new EditorPrimitive(1, new sdfBox(new System3D(0, 50, 100), new Vector3(100, 52, 0.05f))));
            shapes.Add(new EditorPrimitive(1, new sdfBox(new System3D(0, -1.55f, 100), new Vector3(100f, 0.05f, 100f))));

            shapes.Add(new EditorPrimitive(2, new sdfBox(new System3D(0.9f, -1.09f, 3.6f), new Vector3(0.35f, 0.41f, 1.0f))));
            shapes.Add(new EditorPrimitive(2, new sdfBox(new System3D(0.05f, -1.25f, 3.2f), new Vector3(0.5f, 0.25f, 0.25f))));

            shapes.Add(new EditorPrimitive(2, new sdfQuad(new System3D(-2.7f, -0.5f, 3.5f), 1.2f, 2f)));


            redraw();

        }

        /// <summary>
        /// Rebuilds the face and outline layers from scratch; mainloop calls it every frame, so the
        /// layers always reflect the current shape list and any moved shape's fresh mesh.
        /// </summary>
        private void redraw()
        {
            gfxFaces.clear();
            gfxFaces.color(1f, 1f);

            gfxLines.clear();
            gfxLines.color(0.3f, 0.3f);
            gfxLines.lineWidth = 1f;
            // picks is refilled in the same order as shapes, so the index a pick returns matches
            // the index into shapes.
            picks.Clear();

            for (int i = 0; i < shapes.Count; i++)
            {
                EditorPrimitive pri = shapes[i];

                // Keeps matId in 0..textures.Count-1 so it matches one of the per-texture passes
                // in render; with four textures a matId of 5 becomes 1.
                pri.matId %= textures.Count;

                picks.Add(pri.sdf, -1);
                pri.updateMesh();

                gfxFaces.matId = pri.matId;
                gfxFaces.drawMesh(pri.mesh);

                // The selected shape gets no thin outline here because redrawGizmos draws it with
                // a thicker line instead.
                if (picks.selID != i) gfxLines.drawMesh(pri.mesh, null, true);

            }
        }

        /// <summary>
        /// Draws only the selected shape's mesh as a 4-pixel translucent outline, blue if it can be
        /// edited and red if it is locked; nothing is drawn when selID is -1.
        /// </summary>
        private void redrawGizmos()
        {
            gfxGizmoLines.clear();
            gfxGizmoLines.lineWidth = 4f;

            for (int i = 0; i < shapes.Count; i++)
            {
                EditorPrimitive pri = shapes[i];
                if (picks.selID == i)
                {
                    if (!pri.locked) gfxGizmoLines.color(0, 0, 1, 0.3f);
                    else gfxGizmoLines.color(1, 0, 0, 0.3f);
                    gfxGizmoLines.drawMesh(pri.mesh, null, true);
                }
            }
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            layout.clear(viewport);
            layout.divideH("", "canvas:canvas.|tools:frame-------", 0, 0, 0);
            layout.divideV("tools", "cam0:button-|wireframe:button-|texture:button-|bg:button-|-|inspector.|-|quad:primitive-|box:primitive-|ellipsoid:primitive-|round cone:primitive-", 4, 0, 0);

            // Checks the upper bound as well because selID can still point past the end of shapes.
            if (picks.selID != -1 && picks.selID < shapes.Count)
            {
                shapes[picks.selID].inspector(layout, "inspector");
            }

            layout.processSurface(input, handler);

            guiRenderer.draw(layout.spots);

            bool rebuild = false;

            // Deletion happens here, after processSurface has run the handler, so no handler code
            // reads shapes while an entry is removed; selID is also cleared because the indices
            // after killID shift down by one.
            if (picks.killID != -1)
            {
                shapes.RemoveAt(picks.killID);
                picks.killID = -1;
                picks.selID = -1;
                rebuild = true;
            }

            for (int i = 0; i < shapes.Count; i++)
            {
                rebuild |= shapes[i].dirty;
            }

            redraw();
            redrawGizmos();
        }
        private void handler(OTK3.layout.Hotspot spot) {

            // Inspector widgets forward their events to the selected shape, which then applies its
            // own property edits.
            if (picks.selID != -1 && spot.parent != null && spot.parent.name == "inspector") { 
                shapes[picks.selID].handle(spot);
            }

            if (spot.name == "cam0" && spot.click) cam.identity();

            if (spot.name == "wireframe") wireframe = spot.checkbox(wireframe);
            if (spot.name == "texture") texture = spot.checkbox(texture);
                                             
            // The canvas resets the tool to camera mode every frame; holding Ctrl switches it to
            // editing for that frame only.
            if (spot.name == "canvas") {
                view.resize(viewport, cam);
                
                editor.tool = "cam";
                if (editor.keyCtrl) editor.tool = "edit";

                editor.update(view, spot.input);

                if(editor.tool == "edit") { 
                    editor.check(picks, spot.focus);

                    if (picks.moveElement)
                    {
                        EditorPrimitive p = shapes[picks.selID];
                        if (!p.locked) {
                            // The offset from the work plane is added to Row3 of the shape's
                            // matrix, which holds the translation in OpenTK's row-vector layout,
                            // and both dirty flags are raised so the primitive and its SDF are
                            // treated as changed.
                            Vector3 v = editor.getMove(picks, workPlane);
                            p.sdf.sys.mat.Row3.Xyz += v;
                            p.dirty = true;
                            p.sdf.dirty = true;
                        }
                    }
                }

                // In edit mode editor.check has already moved the selection to killID.
                if (editor.keyDelete && picks.killID == -1) picks.killID = picks.selID;
                // Locked shapes cannot be deleted, and a pending deletion clears the selection so
                // no later step in this frame uses the doomed index.
                if (picks.killID != -1 && shapes[picks.killID].locked) picks.killID = -1;
                if (picks.killID != -1) picks.selID = -1;

                

                
                // Input feeds the steering only in camera mode with focus, but the stored
                // rotations and moves are applied on every canvas frame, and moves are scaled down
                // by 100.
                if(editor.tool == "cam" && spot.focus) steer.update(spot.input);
                cam.steer(steer.rotations);
                cam.move(steer.moves * 0.01f);

                steer.dim(0.5f, 0.5f, 1);

                // Rolls the camera by -10 times the Y component of its right axis; a Right.Y of
                // 0.05 gives a roll of -0.5, and a level right axis gives none.
                cam.steer(z: -cam.Right.Y * 10);
                
            }

            if (spot.type == "primitive") {
                if (spot.click)
                {
                    // Comparing the count before and after lets one block select and mark the new
                    // shape, whichever button added it; a new shape's index equals the old count
                    // l.
                    int l = shapes.Count;
                    if (spot.name == "quad") shapes.Add(new EditorPrimitive(0, new sdfQuad(new System3D(0, -1, 5), 1f, 1f)));
                    if (spot.name == "box") shapes.Add(new EditorPrimitive(0, new sdfBox(new System3D(0, -0.5f, 5), new Vector3(1f,1f,1f))));
                    if (spot.name == "ellipsoid") shapes.Add(new EditorPrimitive(0, new sdfEllipsoid(new System3D(0, -0.5f, 5), new Vector3(1, 1, 1))));
                    if (spot.name == "round cone") shapes.Add(new EditorPrimitive(0, new sdfRoundedCone(new System3D(0, -0.5f, 5), 1f, 0.4f, 0.2f)));
                    if (shapes.Count > l) {

                        picks.selID = l;
                        shapes[l].dirty = true;
                    }
                }
                spot.renderType = "button";
            }
        }


        /// <summary>
        /// Faces are drawn one pass per texture, each after binding that texture. Outlines, gizmos
        /// and the grid are drawn only in wireframe mode, and the GUI is drawn last on top.
        /// </summary>
        public override void render(HWRenderer renderer)
        {
            renderer.clearScreen(0.5f);

            renderer.setViewport(view);

            // The texture toggle only swaps the face shader; the sampler is still set on pShader
            // in each pass.
            if(texture)
                gfxFaces.shader = pShader;
            else
                gfxFaces.shader = cShader;
            for (int i = 0; i < textures.Count; i++)
            {
                pShader.setSampler("diffuse", textures[i]);
                // The pass index i is passed along with the bound texture and matches the matId
                // values that redraw keeps in range.
                renderer.drawLayer(gfxFaces, i);
            }
            
            if (wireframe)
            {
                
                renderer.drawLayer(gfxLines);
                renderer.drawLayer(gfxGizmoLines);
                grid.renderTo(cam, renderer, workPlane);
            }

            renderer.drawLayer(gfxPoints);

            guiRenderer.render(guiView, renderer);
        }
    }
}
