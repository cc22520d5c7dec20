/*
 * Edits a collection of circle meshes, each a chain of disks whose left and right endpoints are
 * dragged on a ground plane over an imported sketch image. Each mainloop call lays out the GUI and
 * lets the layout call handle for every hotspot. handle keeps editMesh in step with currentMeshId
 * and routes slider and canvas input through handleMeshEdit and handleCanvas. redrawAll then
 * rebuilds all point, line and face geometry from scratch, and render draws sketch, grid, faces
 * and, in edit mode, the overlay on top. The steps share state through fields: mode, btnTool and
 * tool, the selection ids and the plane hit points.
 */
using OpenTK;
using OpenTK.Input;

using System;
using System.Windows.Forms;

using Newtonsoft.Json;

using OTK3._main;
using OTK3._apps.animate;
using OTK3.basic;
using OTK3.io;
using OTK3.layout;
using OTK3.mesh;
using OTK3.move;
using OTK3.shader;

namespace OTK3._apps.action_2023 {
    class AppCircleEdit : App {
        Plane3D pln;

        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        HWLayer gfxPoints = new HWLayer(FillMode.Points, BlendFunc.Normal);
        HWLayer gfxImg = new HWLayer(FillMode.Faces, BlendFunc.Alpha);
        HWLayer gfxFaces = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxOutlines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        GridPlane gfxGrid = new GridPlane();

        FlyCam cam = new FlyCam(0, 0, -20);
        View3D view = new View3D(60, 0.01f, 10000);
        Layout layout = new Layout(24);

        System3D planeSys = new System3D(0, 0, 0);

        CircleMeshCollection project = new CircleMeshCollection();
        CircleMesh editMesh;


        int currentMeshId = -1;
        


        /// <summary>
        /// _overLt/_overRt mark which endpoint of the disk under the mouse is hovered, and
        /// _selLt/_selRt which endpoint of the selected disk a drag moves; both true means the
        /// whole disk moves.
        /// </summary>
        bool _selLt, _selRt, _overLt, _overRt;

        bool mDown;
        bool drawCircles;
        bool showAll;

        /// <summary>
        /// Indices into editMesh.disks, with -1 for none; selId is cleared whenever it points past
        /// the end of the list.
        /// </summary>
        int selId = -1, overId = -1;

        /// <summary>
        /// Hits of the mouse ray on the plane: pOver for this frame, pDown where the button went
        /// down, pLast for the previous frame while dragging.
        /// </summary>
        Vector4 pOver, pDown, pLast;
        Vector3 pDist, pSpeed;
        Vector3 wht = new Vector3(1, 1, 1), yel = new Vector3(1, 1, 0), red = new Vector3(1, 0, 0), gry = new Vector3(0.5f, 0.5f, 0.5f);


        /// <summary>
        /// mode holds the mode button choice and btnTool the tool button choice; tool is recomputed
        /// on each canvas frame from btnTool and becomes "add" while left Control is held.
        /// </summary>
        string mode = "cam", // cam, edit
            btnTool = "", // none, add
            tool="";

        bool showSketch = true;
        bool showTex = true;

        /// <summary>
        /// Plain white 8x8 texture put on the faces when the tex toggle is off.
        /// </summary>
        HWTexture texWht = new HWTexture(8, 8, new Vector4(1f, 1f, 1f, 1f));

        string pathRes = "";

        string filename = "unnamed.msh";

        public AppCircleEdit() {
            title = "CDA";
            editMesh = null;

            pln = new Plane3D(planeSys);

            
            // background image gfx
            gfxImg.color(1, 1);
            // The sketch quad is built once here; redrawAll never clears gfxImg, so later only its
            // texture and placement change.
            gfxImg.drawTexQuad(20, 20);
            gfxImg.shader = shader.ExampleShaders.getTexShader();
            gfxImg.setVector("fade", new Vector4(0.5f, 0.5f, 0.5f, 0.5f));

            // The cube light preset is written into gfxFaces once and shades every face drawn
            // later.
            gfxFaces.shader = ExampleShaders.getCubelightShader();
            CubeLight cube = new CubeLight();
            cube.presetSunnyDay();
            cube.exposure = 0.9f;
            cube.writeToLayer(gfxFaces);
        }

        /// <summary>
        /// Shows a modal open dialog and returns true with the chosen path, or false with an empty
        /// fname on cancel; for type "*.msh" the filter reads "*.msh files (*.msh)|*.msh|All files
        /// (*.*)|*.*".
        /// </summary>
        private bool openDlg(out string fname, string initialPath = "c:\\", string type = "*.txt") {
            using (OpenFileDialog openFileDialog1 = new OpenFileDialog()) {
                openFileDialog1.InitialDirectory = initialPath;
                openFileDialog1.Filter = type + " files (" + type + ")|" + type + "|All files (*.*)|*.*";
                openFileDialog1.FilterIndex = 1;
                openFileDialog1.RestoreDirectory = true;

                if (openFileDialog1.ShowDialog() == DialogResult.OK) {
                    fname = openFileDialog1.FileName;
                    return true;
                }
            }

            fname = "";
            return false;
        }

        /// <summary>
        /// Like openDlg, but initialPath also becomes the proposed file name, which pre-fills the
        /// current filename or "&lt;mesh name&gt;.qds".
        /// </summary>
        private bool saveDlg(out string fname, string initialPath = "c:\\", string type = "*.txt") {
            using (SaveFileDialog saveFileDialog1 = new SaveFileDialog()) {
                saveFileDialog1.InitialDirectory = initialPath;
                saveFileDialog1.FileName = initialPath;
                saveFileDialog1.Filter = type + " files (" + type + ")|" + type + "|All files (*.*)|*.*";
                saveFileDialog1.FilterIndex = 1;
                saveFileDialog1.RestoreDirectory = true;

                if (saveFileDialog1.ShowDialog() == DialogResult.OK) {
                    fname = saveFileDialog1.FileName;
                    return true;
                }
            }

            fname = "";
            return false;
        }

        /// <summary>
        /// Lays out a canvas and two right-hand columns of controls from the viewport on every
        /// frame. processSurface calls handle once per hotspot, so all edits are done before
        /// redrawAll rebuilds the geometry that render draws.
        /// </summary>
        public override void mainloop(Rect viewport, InputData input){

            layout.clear(viewport);
            
            layout.divideH("", "canvas:canvas.|rt1:meshes------|rt2:frame------", 0, 0, 0);

            layout.divideV("rt1", "new:button-|show all:button-|prev:button-|next:button-|num:label-|name:edit-|-|add:button-|.|" + 
                                    "import sketch:button-|export quads:button-|load:button-|save:button-", 
                                    4, 0, 0);


            layout.divideV("rt2", "cam:mode-|edit:mode-|add:tool-|-|circles:button-|radY:hSlider-|sketch:button-|tex:button-|ry:hSlider-|tx:hSlider-|tz:hSlider-|.", 4, 0, 0);


            layout.processSurface(input, handle, true);

            guiRenderer.draw(layout.spots);

            redrawAll();
        }

        private void handle(Hotspot spot) {
            if (spot.parentType() == "meshes") {
                spot.parent.renderType = "frame";

                if (project.meshes.Count > 0) {
                    if (spot.name == "prev" && spot.click){
                        // Wraps backwards: with 3 meshes, 0 gives (0 - 1 + 3) % 3 = 2, and -1
                        // (nothing chosen) gives 1.
                        currentMeshId = (currentMeshId - 1 + project.meshes.Count) % project.meshes.Count;
                    }
                    if (spot.name == "next" && spot.click){
                        currentMeshId = (currentMeshId + 1) % project.meshes.Count;
                    }
                }

                if (spot.name == "show all") {
                    showAll = spot.checkbox(showAll);
                }

                if (spot.name == "new" && spot.click) {
                    // editMesh is nulled here as well, because handle only reassigns it while
                    // currentMeshId is in range.
                    currentMeshId = overId = selId = -1;
                    editMesh = null;
                    project = new CircleMeshCollection();
                }

                if (spot.name == "num") {
                    // Shows a 1-based position, so -1 reads as "0/N".
                    spot.caption = (currentMeshId + 1).ToString() + "/" + project.meshes.Count.ToString();
                }

                if (spot.name == "name" && editMesh != null) {
                    editMesh.name = spot.edit(editMesh.name);
                }

                if (spot.name == "add" && spot.click) {
                    CircleMesh a = new CircleMesh();
                    if (editMesh != null) {
                        // The new mesh starts at the current mesh's rotation and translation,
                        // which also sets where its sketch is placed.
                        a.pRotate = editMesh.pRotate;
                        a.pTranslate = editMesh.pTranslate;
                    }
                    project.meshes.Add(a);
                    currentMeshId = project.meshes.Count-1;
                    overId = selId = -1;
                }

                if (spot.name == "save" && spot.click) {
                    if (saveDlg(out var fn, filename, "*.msh")) {
                        MemStream2 stream = new MemStream2();
                        project.serialize(stream);
                        stream.save(fn);

                        // The chosen path becomes the default name for later save and load
                        // dialogs.
                        filename = fn;
                    }
                }

                if (spot.name == "load" && spot.click) {
                    if (openDlg(out var fn, filename, "*.msh")) {
                        
                        MemStream2 stream =  MemStream2.loadNew(fn);

                        project = CircleMeshCollection.parse(stream);

                        filename = fn;

                        // A loaded project that has meshes opens on its first mesh.
                        if (project.meshes.Count > 0) {
                            currentMeshId = 0;
                        }
                    }

                }

                if (editMesh != null && spot.name == "export quads" && spot.click) {
                    if (saveDlg(out var fn, editMesh.name + ".qds", "*.qds")) {
                        MemStream2 stream = new MemStream2();
                        editMesh.serializeQuads(stream);
                        stream.save(fn);
                    }
                }
                

                if (spot.name == "import sketch" && spot.click) {
                    if (openDlg(out var fn, "", "*.png")) {
                        project.texName = fn;
                        // The sketch belongs to the project and textures the background quad, and
                        // also the faces while the tex toggle is on.
                        project.tex = new HWTexture(fn);
                    }
                }
                
            }

            if (spot.type == "mode") {
                mode = spot.option(mode);
                // Picking a mode disarms any tool.
                if (spot.click) {
                    btnTool = "";
                }
            }



            if (spot.type == "tool") {
                btnTool = spot.option(btnTool);
                // Picking a tool also switches to edit mode, because handleCanvas only acts on
                // tools in edit mode.
                if (spot.click) {
                    mode = "edit";
                }
            }

            if (spot.name == "circles") {
                drawCircles = spot.checkbox(drawCircles);
            }

            if (spot.name == "sketch") {
                showSketch = spot.checkbox(showSketch);
            }

            if (spot.name == "tex") {
                showTex = spot.checkbox(showTex);
            }

            // Runs for every hotspot, not only the meshes column, so editMesh follows any change
            // made by the buttons above.
            if (currentMeshId > -1 && currentMeshId < project.meshes.Count) {
                editMesh = project.meshes[currentMeshId];
            }
            // A selection can outlive its disk, for example after switching to a mesh with fewer
            // disks, so it is cleared once it is past the end.
            if (editMesh != null && selId > editMesh.disks.Count-1) {
                selId = -1;
            }
            if (editMesh == null) {
                overId = selId = -1;
            }

            // mesh events
            handleMeshEdit(spot, editMesh);
            
        }

        /// <summary>
        /// Applies the placement sliders and the selected disk's radius slider to mesh, then
        /// forwards canvas input; with mesh null, only the camera and view are updated.
        /// </summary>
        private void handleMeshEdit(Hotspot spot, CircleMesh? mesh) {
            if (mesh is not null) {
                if (spot.name == "ry") {
                    mesh.pRotate.Y = spot.hSlider(mesh.pRotate.Y, -90f, 90f);
                }
                if (spot.name == "tx") {
                    mesh.pTranslate.X = spot.hSlider(mesh.pTranslate.X, -3f, 3f);
                }
                if (spot.name == "tz") {
                    mesh.pTranslate.Z = spot.hSlider(mesh.pTranslate.Z, -3f, 3f);
                }
                if (spot.name == "radY") {
                    if (selId != -1) {
                        // A double click on the slider resets the disk's ry factor to 1 before the
                        // slider reads it.
                        if (spot.click && spot.input.mNumClicks == 2) {
                            mesh.disks[selId].ry = 1f;
                        }

                        mesh.disks[selId].ry = spot.hSlider(mesh.disks[selId].ry, 0.2f, 5f);
                    }
                }
            }


            if (spot.name == "canvas") {

                // In cam mode the canvas drives the fly camera and drops any hover or selection.
                if (mode == "cam") {
                    cam.update(spot.focus, spot.input);
                    selId = overId = -1;
                    tool = "";
                }
                // The view follows the canvas rect and camera on every frame, and screenRay in
                // handleCanvas depends on this.
                view.resize(spot.rect, cam.sys);

                if (editMesh != null) {
                    handleCanvas(spot, mesh!);    
                }
            }
        }



        /// <summary>
        /// Handles picking, dragging, deleting and adding of disks on the plane set by planeSys, in
        /// edit mode only.
        /// </summary>
        private void handleCanvas(Hotspot spot, CircleMesh mesh) {

            // Rebuilt every frame from the slider values; render places the sketch image with it.
            mesh.sketchSys = new System3D(mesh.pTranslate, mesh.pRotate);
            pln = new Plane3D(planeSys);
            

            mDown = spot.down;

            tool = btnTool;
            
            // control keys
            if (spot.focus && spot.input.keys[Key.ControlLeft]) {
                tool = "add";
            }

            if (mode == "edit") {
                // try to pick something from mesh
                Ray3D ray = view.screenRay(spot.input.mpos);
                // pOver is where the mouse ray meets the plane, and all picking and dragging use
                // this point.
                pln.rayHit(ray, out pOver);


                if (spot.click) {
                    // Resetting pLast on press makes the first drag step start at the press point
                    // and not at a stale position.
                    pLast = pDown = pOver;
                }
                if (spot.down) {
                    pDist = pOver.Xyz - pDown.Xyz;
                    // pSpeed is the movement since the last frame: pLast (1,0,0) and pOver
                    // (1.5,0,0) give (0.5,0,0), which is added to the dragged endpoints so they
                    // move with the cursor.
                    pSpeed = pOver.Xyz - pLast.Xyz;
                    pLast = pOver;
                }

                // update pick within mesh
                overId = mesh.pickPoint(pOver.Xyz, out _overLt);
                // Only the endpoint that pickPoint reports through _overLt counts as hovered;
                // holding left Shift sets both, so the whole disk is dragged.
                _overRt = !_overLt;
                if (spot.input.keys[Key.ShiftLeft]) {
                    _overLt = _overRt = (_overLt | _overRt);
                }

                if (spot.click) {
                    // The selection is taken from the hover state at press time and kept for the
                    // whole drag.
                    selId = overId;
                    _selLt = _overLt;
                    _selRt = _overRt;
                }

                if (spot.down && selId != -1) {
                    if (_selLt) {
                        mesh.disks[selId].lt += pSpeed;
                    }
                    if (_selRt) {
                        mesh.disks[selId].rt += pSpeed;
                    }
                }

                // Both Delete and BackSpace remove the selected disk.
                bool kDelete = spot.input.keyFire == "Delete" || spot.input.keyFire == "BackSpace";

                if (selId != -1 && kDelete){
                    mesh.disks.RemoveAt(selId);
                    selId = -1;
                }

                if (tool == "add") {
                    // lineT is the cursor's distance value from the mesh; addDiskAtPos uses it
                    // together with selId to insert the new disk.
                    float lineT = mesh.getLineDist(pOver.Xyz, false);
                    if (spot.click) {
                        mesh.addDiskAtPos(selId, lineT);

                        // Adding is one-shot: the tool button is cleared after one disk, while
                        // holding Control keeps tool at "add".
                        btnTool = "";
                        mode = "edit";
                    }
                }
                
            }
        }

        /// <summary>
        /// Clears and refills the point, line and face layers every frame; updateQuads runs first
        /// so the face quads show this frame's disk edits.
        /// </summary>
        void redrawAll() {

            
            gfxPoints.clear();
            gfxLines.clear();
            gfxFaces.clear();

            gfxFaces.color(1, 1);

            if (editMesh is not null) { 
                editMesh.updateQuads();
                drawEditMesh(editMesh, mode == "edit");

                // With show all on, the loop below draws the edit mesh, so it is not drawn twice.
                if (!showAll)
                    drawMesh(gfxFaces, editMesh);
            }

            if (showAll) {
                foreach (var m in project.meshes) {
                    drawMesh(gfxFaces, m);
                }
            }
        }

        /// <summary>
        /// quads and uvs are flat lists with four entries per quad, so 8 entries give two quads
        /// starting at i = 0 and i = 4.
        /// </summary>
        void drawMesh(HWLayer target, CircleMesh mesh) {
            for (int i = 0; i < mesh.quads.Count; i += 4) {
                target.drawTexQuad(
                    mesh.quads[i], mesh.quads[i + 1], mesh.quads[i + 2], mesh.quads[i + 3],
                    mesh.uvs[i], mesh.uvs[i + 1], mesh.uvs[i + 2], mesh.uvs[i + 3]
                );
            }
        }

        /// <summary>
        /// Draws the editing overlay: endpoint or center points colored by hover and selection, the
        /// lines joining consecutive disks, and each disk as a line or an ellipse.
        /// </summary>
        void drawEditMesh(CircleMesh mesh, bool editMode) {

            gfxLines.color(gry, 1f);
            gfxPoints.color(gry, 1f);

            int num = mesh.disks.Count;

            Vector3 lt = new Vector3(), rt = new Vector3(), ctr = new Vector3();

            // draw points per disk, draw line between disks
            for (int i = 0; i < num; i++) {
                CircleDisk disk = mesh.disks[i];
                // Each disk's system is updated from the plane direction before its sys is read
                // for the ellipse.
                disk.updateSys(planeSys.Dir);

                // take last
                Vector3 lt0 = lt, rt0 = rt, ctr0 = ctr;

                lt = disk.lt;
                rt = disk.rt;
                // The center is the midpoint of the endpoints, so lt (0,0,0) and rt (2,0,0) give
                // (1,0,0); it is stored back into disk.pos.
                ctr = (lt + rt) * 0.5f;
                disk.pos = ctr;

                // set colors
                bool over = overId == i;
                bool sel = selId == i;

                // edit buffers

                if (editMode) {
                    Vector3 ptCol = gry;
                    if (over) {
                        ptCol = yel;
                    }
                    // The selection color wins over the hover color when both apply.
                    if (sel) {
                        ptCol = red;
                    }
                    gfxPoints.color(ptCol);

                    // While adding, centers are shown in place of endpoints.
                    if (tool == "add")
                        gfxPoints.drawPoint(ctr);
                    else {
                        gfxPoints.drawPoint(lt);
                        gfxPoints.drawPoint(rt);
                    }
                }

                // rt-rt line
                if (i > 0) {
                    gfxLines.color(gry, 1f);
                    gfxLines.drawLine(lt0, lt);
                    gfxLines.drawLine(rt0, rt);
                    // While adding, the center segment that ends at disk lineId is drawn white.
                    if (tool == "add" && mesh.lineId == i) {
                        gfxLines.color(wht, 1f);
                    }
                    gfxLines.drawLine(ctr0, ctr);
                }

                System3D sys = disk.sys;
                

                gfxLines.color(gry, 1f);
                if (sel) {
                    gfxLines.color(wht, 1f);
                }

                // draw circles for debug
                if (drawCircles) {
                    // An ellipse with radii radX and radX * ry in 30 segments; radX 2 and ry 0.5
                    // give radii 2 and 1.
                    gfxLines.drawCircleAligned(sys, disk.radX, disk.radX * disk.ry, 30);
                }
                else {
                    gfxLines.drawLine(lt, rt);
                }

            }
            
            // While adding, marks the mesh's linePos and draws a line to it from linePos0.
            if (tool == "add") {
                gfxPoints.color(red);
                gfxPoints.drawPoint(mesh.linePos);

                gfxLines.color(wht);
                gfxLines.drawLine(mesh.linePos0, mesh.linePos);
            }

            // A marker at the origin.
            gfxPoints.drawPoint(new Vector3(0, 0, 0));
        }

        

        /// <summary>
        /// Draws the sketch without depth write, then the grid, then the faces after a depth clear
        /// so the grid cannot hide them. In edit mode the overlay follows with depth test off so it
        /// shows through the faces, and the GUI goes on top.
        /// </summary>
        public override void render(HWRenderer renderer){
            renderer.clearScreen(0.2f, true);
            renderer.setViewport(view);

            renderer.clearScreen(0.2f, true);

            // image & grid
            if (showSketch) {
                gfxImg.setSampler("diffuse", project.tex);
                gfxImg.depthWrite = false;

                if (editMesh != null) {
                    // With a mesh open, the sketch follows that mesh's placement.
                    gfxImg.renderTo(renderer, editMesh.sketchSys);
                }
                else {
                    gfxImg.renderTo(renderer);
                }
            } 
            
            
            
            gfxGrid.renderTo(cam.sys, renderer, planeSys);

            renderer.clearDepth();
            
            gfxFaces.setSampler("diffuse", showTex ? project.tex : texWht);
            gfxFaces.renderTo(renderer);

            if (mode == "edit") {
                renderer.clearDepth();
                gfxLines.depthTest = gfxPoints.depthTest = false;
                gfxLines.renderTo(renderer);

                gfxPoints.renderTo(renderer);
            }

            guiRenderer.render(guiView, renderer);

        }
         
    }
}
