/*
 * Shows a small bone skeleton in 3D, skins each bone with a smoothed blob mesh, and lets the user
 * edit joints and bone directions or play back stored poses. The constructor bakes the blob meshes
 * into shared line and face layers, one material id per bone, then builds the skeleton and records
 * five poses and one cycle. Each frame, mainloop lays out the tool panel and routes every hotspot
 * to handler. It then advances the skeleton and rebuilds the overlay layers with drawBones. render
 * then draws one face batch per bone with that bone's matrix. The string tool decides both what
 * drawBones shows and how canvas input is handled.
 */
using OpenTK;
using OpenTK.Input;
using OTK3._main;
using OTK3.basic;
using OTK3.mesh;
using OTK3.move;
using OTK3.sdf;
using OTK3.shader;
using System.Collections.Generic;

namespace OTK3._apps {
    /// <summary>
    /// bone tests
    /// </summary>
    class App17_Bonetest : App {

        /// <summary>
        /// Starting camera position; handler applies the rotations and moves gathered in steer to
        /// it on every canvas call.
        /// </summary>
        System3D cam = new System3D(1, 1, -5);
        Steer steer = new Steer(InputType.SIXDOF);

        View3D sceneView = new View3D(90, 0.01f, 10000);

        /// <summary>
        /// Overlay layers that drawBones clears and refills every frame; the constructor turns
        /// their depth test and depth write off so they draw over the meshes.
        /// </summary>
        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        HWLayer gfxPoints = new HWLayer(FillMode.Points, BlendFunc.Normal);

        mesh.GridPlane plane = new mesh.GridPlane();

        HWLayer gfxMesh = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        /// <summary>
        /// Holds the triangles of all baked meshes, each batch tagged with a material id by
        /// drawMesh; render passes the bone index as the id argument to drawLayer, so bone i shows
        /// the mesh written under id i.
        /// </summary>
        HWLayer gfxFaces = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxGrid = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        public HWTexture tex = new HWTexture(paths.ress + "devtex.png");

        BoneSet skel = new BoneSet();

        /// <summary>
        /// Only "points", "bones", "directions", "preview" and "cam" change behaviour in drawBones
        /// and handler; the starting value "add joint" gets the plain display and no canvas edits.
        /// </summary>
        string tool = "add joint";

        OTK3.layout.Layout layout = new OTK3.layout.Layout(24);
        /// <summary>
        /// Blob meshes of 20 by 20 cells; mesh1 is baked twice, under ids 1 and 3.
        /// </summary>
        mesh.BlobMesh mesh0 = new mesh.BlobMesh(20, 20, "");
        mesh.BlobMesh mesh1 = new mesh.BlobMesh(20, 20, "");
        mesh.BlobMesh mesh2 = new mesh.BlobMesh(20, 20, "");
        mesh.BlobMesh mesh3 = new mesh.BlobMesh(20, 20, "");

        public App17_Bonetest() {

            //floorlayer
            gfxMesh.blend = basic.BlendFunc.Alpha;

            float size = 0.3f;
            gfxGrid.color(1, 1, 1);
            gfxGrid.drawLine(new Vector4(-size, 0, 0, 1), new Vector4(size, 0, 0, 1));
            gfxGrid.drawLine(new Vector4(0, -size, 0, 1), new Vector4(0, size, 0, 1));

            // Each mesh combines shapes given by a position and a single radius, or by a position
            // and a three-component size, and is blended by its smooth value when drawMesh
            // rebuilds it.
            mesh0.shapes.Add(new BuildObject(new Vector4(0, 0.5f, 0, 1), 0.15f));

            mesh0.shapes.Add(new BuildObject(new Vector4(-0.1f, -0.1f, 0.1f, 1), new Vector3(0.2f, 0.5f, 0.2f)));
            mesh0.shapes.Add(new BuildObject(new Vector4(-0.2f, -0.5f, 0, 1), 0.25f));
            mesh0.smooth = 0.3f;

            drawMesh(mesh0, 0);

            mesh1.shapes.Add(new BuildObject(new Vector4(0, 0.5f, 0, 1), 0.1f));

            mesh1.shapes.Add(new BuildObject(new Vector4(0, -0.1f, -0.05f, 1), new Vector3(0.1f, 0.35f, 0.12f)));


            mesh1.shapes.Add(new BuildObject(new Vector4(0, -0.5f, 0, 1), 0.05f));
            mesh1.shapes.Add(new BuildObject(new Vector4(0, 0.5f, 0.3f, 1), 0.05f));


            mesh1.smooth = 0.35f;

            // Ids 1 and 3 match the second and fourth addBone calls below, the lower segments j1
            // to j20 and j21 to j22, so both show the same mesh.
            drawMesh(mesh1, 1);
            drawMesh(mesh1, 3);

            gfxFaces.shader = ExampleShaders.getCubelightShader();

            // mesh2 mirrors mesh0 in x: its body and lower sphere sit at +0.1 and +0.2 where mesh0
            // has -0.1 and -0.2.
            mesh2.shapes.Add(new BuildObject(new Vector4(0, 0.5f, 0, 1), 0.15f));

            mesh2.shapes.Add(new BuildObject(new Vector4(0.1f, -0.1f, 0.1f, 1), new Vector3(0.2f, 0.5f, 0.2f)));
            mesh2.shapes.Add(new BuildObject(new Vector4(0.2f, -0.5f, 0, 1), 0.25f));
            mesh2.smooth = 0.3f;

            drawMesh(mesh2, 2);

            gfxPoints.pointSize = 4;
            // Joint points and skeleton lines skip the depth buffer so they stay visible inside
            // the solid meshes.
            gfxPoints.depthWrite = gfxPoints.depthTest = false;
            gfxLines.depthWrite = gfxLines.depthTest = false;

            //skel00

            PhysComponent j0 = new PhysComponent(new System3D(0, 2, 0), 0.1f);
            PhysComponent j1 = new PhysComponent(new System3D(0.1f, 1, -0.2f), 0.2f);

            PhysComponent j20 = new PhysComponent(new System3D(0, 0, -0.2f), 0.1f);
            PhysComponent j21 = new PhysComponent(new System3D(0.1f, 1, 0.2f), 0.1f);
            PhysComponent j22 = new PhysComponent(new System3D(0, 0, 0.2f), 0.2f);

            // Two chains hang from j0, j0 to j1 to j20 and j0 to j21 to j22, giving four bones.
            skel.addBone(j0, j1);
            skel.addBone(j1, j20);

            skel.addBone(j0, j21);
            skel.addBone(j21, j22);

            //pose0
            skel.framesPerPose = 20;
            // Pose 0 is the layout as built; each later block moves joints and stores a snapshot,
            // so the order of the assignments and storePose calls defines poses 1 to 4.
            skel.poses.Add(skel.storePose());

            // Only the first bone's fd is set here and before pose 2, so poses 3 and 4 are stored
            // while it still holds (1, 0, 0).
            skel.bones[0].fd = new(0.5f, 0, -0.5f);
            j1.sys.Pos = new(0.5f, 1f, -0.2f, 1);

            j20.sys.Pos = new(0, 0.5f, -0.2f, 1);

            j21.sys.Pos = new(0.1f, 1f, 0.2f, 1);

            j22.sys.Pos = new(0, 0, 0.2f, 1);

            skel.poses.Add(skel.storePose());

            skel.bones[0].fd = new(1f, 0, 0);
            j1.sys.Pos = new(0.5f, 1f, -0.2f, 1);

            j20.sys.Pos = new(1f, 0, -0f, 1);

            j21.sys.Pos = new(-0.5f, 1f, 0.2f, 1);

            j22.sys.Pos = new(-1, 0, 0f, 1);

            skel.poses.Add(skel.storePose());

            j1.sys.Pos = new(0.1f, 1f, -0.2f, 1);

            j20.sys.Pos = new(0.0f, 0, -0.2f, 1);

            j21.sys.Pos = new(0.5f, 1f, 0.2f, 1);

            j22.sys.Pos = new(0, 0.5f, 0.2f, 1);


            skel.poses.Add(skel.storePose());

            j1.sys.Pos = new(-0.5f, 1f, -0.2f, 1);

            j20.sys.Pos = new(-1f, 0, -0f, 1);

            j21.sys.Pos = new(0.5f, 1f, 0.2f, 1);

            j22.sys.Pos = new(1, 0, 0, 1);


            skel.poses.Add(skel.storePose());

            //cycle0
            List<int> poses = new List<int>();
            // The cycle runs poses 1 to 4 and leaves out the rest pose 0.
            poses.Add(1);
            poses.Add(2);
            poses.Add(3);
            poses.Add(4);

            skel.cycles.Add("cycle1", poses);
            // No cycle is active at start; mainloop re-applies "cycle1" or the empty name every
            // frame from the cycle flag.
            skel.setCycle("");
        }

        /// <summary>
        /// draw mesh to buffer
        /// </summary>
        void drawMesh(BlobMesh mesh, int id) {

            // Flags the mesh dirty and rebuilds it from its shapes before its vertex arrays are
            // read, then appends a wire grid to gfxMesh and triangles to gfxFaces under material
            // id id.
            mesh.dirty = true;
            mesh.shrinkFac = 1.0f;
            mesh.updateMesh();

            gfxMesh.color(0.3f, 0.3f, 1, 0.5f);

            gfxMesh.matId = id;
            gfxFaces.matId = id;

            Vector4 color = new Vector4(1, 1, 1, 1);

            // Cell (i, j) uses corners v0=(i,j), v1=(i+1,j), v2=(i+1,j+1) and v3=(i,j+1), so id
            // must accept i+1 and j+1 on the last column and row; two edges per cell build the
            // grid and the quad splits along v0 to v2 into two triangles.
            for (int i = 0; i < mesh.hres; i++) {
                for (int j = 0; j < mesh.vres; j++) {

                    int v0 = mesh.id(i, j);
                    int v1 = mesh.id(i + 1, j);
                    int v2 = mesh.id(i + 1, j + 1);
                    int v3 = mesh.id(i, j + 1);

                    gfxMesh.drawLine(mesh.sverts[v0], mesh.sverts[v1]);
                    gfxMesh.drawLine(mesh.sverts[v0], mesh.sverts[v3]);

                    // Per-vertex colour, texture coordinate and normal are written before each
                    // writeTriangle, in the same corner order as that triangle.
                    gfxFaces.writeData("vcolor", color, color, color);
                    gfxFaces.writeData("vtexcoord", mesh.uverts[v0], mesh.uverts[v1], mesh.uverts[v2]);
                    gfxFaces.writeData("vnormal", mesh.nverts[v0], mesh.nverts[v1], mesh.nverts[v2]);
                    gfxFaces.writeTriangle(mesh.sverts[v0], mesh.sverts[v1], mesh.sverts[v2]);

                    gfxFaces.writeData("vcolor", color, color, color);
                    gfxFaces.writeData("vtexcoord", mesh.uverts[v2], mesh.uverts[v3], mesh.uverts[v0]);
                    gfxFaces.writeData("vnormal", mesh.nverts[v2], mesh.nverts[v3], mesh.nverts[v0]);
                    gfxFaces.writeTriangle(mesh.sverts[v2], mesh.sverts[v3], mesh.sverts[v0]);
                }
            }
        }

        Editor editor = new Editor();

        /// <summary>
        /// Rebuilds the overlays and editor.shapes each frame. Pick spheres are added only for the
        /// active tool's items, in list order, so editor ids index bones under "directions" and
        /// "bones" and joints under "points"; under other tools the pick list stays empty.
        /// </summary>
        void drawBones() {
            gfxLines.clear();
            gfxLines.color(1, 1, 1);
            gfxPoints.clear();
            gfxPoints.color(1, 0, 0);

            Vector4 grey = new Vector4(0.3f, 0.3f, 0.3f, 1);
            sdfUnion shapes = new sdfUnion();
            sdfUnion shapes2 = new sdfUnion();

            editor.shapes.Clear();

            for (int i = 0; i < skel.bones.Count; i++) {
                gfxPoints.color(1, 0, 0, 1);
                gfxLines.color(1, 1, 1, 1);
                Bone bone = skel.bones[i];

                // Preview hides the bone lines and boxes, leaving the meshes and joint points.
                if (tool != "preview") {
                    gfxLines.drawLine(bone.v0.sys.mat.Row3, bone.v1.sys.mat.Row3);
                    gfxLines.drawBox(bone.sys, 0.2f, 1f, 0.2f, grey);
                }

                if (tool == "points") {
                    gfxLines.color(0, 0, 1, 1);
                }

                if (tool == "directions") {
                    // The direction handle sits half a unit along the bone's Row2 axis from its
                    // origin, the same point the directions drag in handler starts from.
                    Vector4 pos = bone.sys.mat.Row3 + (bone.sys.mat.Row2 * 0.5f);
                    // Selection colour is set last and so wins over hover or touch, which wins
                    // over the default red.
                    if (editor.overID == i || editor.touchID == i) gfxPoints.color(1, 0.5f, 0, 1);
                    if (editor.selID == i) gfxPoints.color(1, 1, 0.5f, 1);
                    gfxPoints.drawPoint(pos);
                    gfxLines.drawLine(bone.sys.mat.Row3, pos);
                    editor.shapes.members.Add(new sdfSphere(pos, 0.1f));
                }

                if (tool == "bones") {
                    Vector4 pos = bone.sys.mat.Row3;
                    if (editor.overID == i || editor.touchID == i) gfxPoints.color(1, 0.5f, 0, 1);
                    if (editor.selID == i) gfxPoints.color(1, 1, 0.5f, 1);
                    gfxPoints.drawPoint(pos);
                    editor.shapes.members.Add(new sdfSphere(pos, 0.1f));
                }


            }

            // Joints are always drawn; only under "points" do they get highlight colours and pick
            // spheres.
            for (int i = 0; i < skel.joints.Count; i++) {
                PhysComponent joint = skel.joints[i];
                gfxPoints.color(1, 1, 1, 1);
                if (tool == "points") {
                    gfxPoints.color(1, 0, 0, 1);

                    if (editor.overID == i || editor.touchID == i) gfxPoints.color(1, 0.5f, 0, 1);
                    if (editor.selID == i) gfxPoints.color(1, 1, 0.5f, 1);

                    gfxPoints.drawPoint(joint.sys.mat.Row3);
                    editor.shapes.members.Add(new sdfSphere(joint.sys.mat.Row3, 0.1f));
                }
                else {
                    gfxPoints.drawPoint(joint.sys.mat.Row3);
                }
            }
        }

        bool cycle = false;
        int cpid = -1;

        /// <summary>
        /// The layout and handler run before the skeleton update, so tool, pose and camera changes
        /// made in handler show in this frame's update and drawBones.
        /// </summary>
        public override void mainloop(Rect viewport, InputData input) {

            sceneView.resize(viewport, cam);

            layout.clear(viewport);

            layout.divideH("", "tools:frame-----|canvas:canvas.", 40);
            // The number after "pose*" is the count of stored poses, and handler indexes
            // skel.poses with spot.id for these spots.
            layout.divideV("tools", "inf:label-" +
                "|pose*" + skel.poses.Count + ":pose-" +

                "|-|add joint:tool-|add bone: tool-|cam:tool-|points:tool-|bones:tool-|directions:tool-|preview:tool-" +

                "|.|cycle:button-", 4);
            layout.processSurface(input, handler);

            guiRenderer.clear();
            guiRenderer.draw(layout.spots);

            guiView.resize(viewport);

            // A pose button press clears cycle, so from then on the empty cycle name is set each
            // frame until the cycle button is turned back on.
            if (cycle) skel.setCycle("cycle1");
            else skel.setCycle("");
            skel.updateCycle();
            skel.update();


            drawBones();

        }

        /// <summary>
        /// Called by processSurface for each hotspot; the first switch handles spots by type, the
        /// second by name, and the canvas case turns mouse and keys into skeleton edits or camera
        /// steering.
        /// </summary>
        void handler(OTK3.layout.Hotspot spot) {

            //gui
            switch (spot.type) {
                case "pose":
                    if (spot.down) {
                        skel.runToPose(skel.poses[spot.id]);
                        cycle = false;
                    }
                    spot.renderType = "button";
                    if (skel.currentPose == spot.id) spot.check = true;

                    break;

                case "tool":
                    tool = spot.option(tool, "button");

                    break;
            }


            switch (spot.name) {
                case "cycle":
                    cycle = spot.checkbox(cycle, "button");
                    break;

                case "canvas":

                    editor.update(sceneView, spot);

                    // rule starts as the tool and becomes "cam" when Space is held or the button
                    // is down with nothing picked, so a drag on empty space steers the camera.
                    string rule = tool;

                    if (editor.keySpace)
                        rule = "cam";

                    if (spot.down)
                        if (editor.selID == -1) rule = "cam";


                    if (rule == "points") {

                        if (spot.down)
                            if (editor.selID == -1) rule = "cam";

                        if (spot.click) {
                            if (editor.keyCtrl) {
                                if (editor.selID == -1) {
                                    if (editor.selPlane.rayHit(editor.ray, out testPoint0)) {
                                        skel.joints.Add(new PhysComponent(new System3D(testPoint0), 0.1f));
                                    }
                                }
                            }
                        }

                        if (spot.down && editor.selID != -1) {
                            // Dragging adds the editor's per-frame move to the selected joint's
                            // translation row, so the joint keeps its offset from the cursor.
                            skel.joints[editor.selID].sys.mat.Row3.Xyz += editor.move().Xyz;
                        }

                        if (editor.selID != -1)
                            if (editor.keyDelete) {
                                // The selection is cleared because the index would otherwise refer
                                // to a different joint or none.
                                skel.killJoint(editor.selID);
                                editor.selID = -1;
                            }
                    }

                    if (rule == "directions") {

                        // On the click frame a drag point is placed on the bone's handle; on every
                        // frame of the drag it follows editor.move, and fd is pulled toward the
                        // direction from the bone origin to that point.
                        if (spot.down) {

                            if (editor.selID != -1) {
                                Bone bone = skel.bones[editor.selID];
                                if (spot.click) {

                                    editor.selPlane = new Plane3D(bone.sys.mat.Row3, bone.sys.mat.Row1.Xyz);
                                    editor.selPlane.rayHit(editor.ray, out testPoint0);
                                    b0 = bone.sys.mat.Row3;
                                    p0 = b0 + (bone.sys.mat.Row2 * 0.5f);
                                    testPoint = testPoint0;
                                    diff = (testPoint0 - p0);
                                    testPoint -= diff;
                                    testPoint = p0;
                                }
                                testPoint += editor.move();
                                testDir = (testPoint - bone.sys.mat.Row3).Xyz.Normalized();
                                // fd becomes the average of the old value and the new direction,
                                // so it eases toward the drag over frames: from (1,0,0) with
                                // testDir (0,1,0) it becomes (0.5,0.5,0), not renormalised.
                                bone.fd = (bone.fd * 0.5f) + (testDir * 0.5f);
                            }
                        }
                    }

                    if (rule == "bones") {
                        if (spot.down)
                            if (editor.selID == -1) rule = "cam";

                        if (editor.selID != -1)
                            if (editor.keyDelete) {
                                // killBone takes the Bone object, while killJoint takes an index.
                                skel.killBone(skel.bones[editor.selID]);
                                editor.selID = -1;
                            }
                    }

                    //handle steering
                    if (rule == "cam") {
                        // Hover is cleared while steering so no pick stays highlighted during
                        // camera moves.
                        editor.overID = -1;
                        steer.update(spot.input); //steer
                    }

                    //update camera
                    cam.steer(steer.rotations);
                    // The camera update and steer.dim run on every canvas call, not only while
                    // rule is "cam"; moves are scaled by 0.03 before use.
                    cam.move(steer.moves * 0.03f); //move

                    //dim steering
                    steer.dim();// every frame
                    break;
            }
        }

        /// <summary>
        /// Drag state for the canvas tools, kept in fields so it lasts from the click frame through
        /// the following drag frames.
        /// </summary>
        Vector4 testPoint = new Vector4();
        Vector4 testPoint0 = new Vector4();
        Vector3 testDir = new Vector3();

        Vector4 p0 = new Vector4();
        Vector4 b0 = new Vector4();

        Vector4 diff = new Vector4();

        bool showLocalGrid = false;

        /// <summary>
        /// Draws the 3D scene into sceneView and then the GUI over it; obs runs first because it
        /// clears the screen.
        /// </summary>
        public override void render(HWRenderer renderer) {

            void obs() {
                renderer.setViewport(sceneView);
                renderer.clearScreen(0.5f, true);

                //----------3d----
                plane.renderTo(cam, renderer, new System3D(0, 0, 0, 90));
                //draw

                gfxFaces.shader.setSampler("diffuse", tex);

                //draw bones
                for (int i = 0; i < skel.bones.Count; i++) {
                    // One face batch per bone, placed by the bone's current matrix, which is also
                    // passed to the shader as mdl.
                    System3D sys = skel.bones[i].sys;
                    gfxFaces.shader.setMatrix("mdl", sys.mat);
                    renderer.drawLayer(gfxFaces, i, sys);
                }

                renderer.drawLayer(gfxLines, 0, null);

                renderer.drawLayer(gfxPoints, 0, null);

                // The small cross built in the constructor is drawn at the editor's work system.
                renderer.drawLayer(gfxGrid, 0, editor.workSys);
            }
            void hud() {

                //----------hud2d----

                guiRenderer.render(guiView, renderer);
            }
            obs();
            hud();
        }


    }
}
