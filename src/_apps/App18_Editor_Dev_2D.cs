/*
 * Edits a 2D bone set with the mouse: joints are picked, added, connected, moved, deleted and
 * toggled between dynamic and static, and bones can be picked and deleted. render rebuilds the
 * point and line layers and the pick sets from the skeleton, and the next mainloop reads those
 * picks through editor.check, so pick ids equal joint and bone list indices. Modifier keys choose
 * the tool for each frame.
 */
using OpenTK;
using OpenTK.Input;
using OTK3._main;
using OTK3.basic;
using OTK3.move;
using OTK3.sdf;

namespace OTK3._apps {
    /// <summary>
    /// Editor prototype
    /// </summary>
    class App18_Editor_Dev_2D : App {

        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        HWLayer gfxPoints = new HWLayer(FillMode.Points, BlendFunc.Normal);

        Editor2<int> editor = new Editor2<int>();

        View3D view = new View3D(-1f, 0.01f, 10000);
        System3D cam = new System3D(0, 0, -1);
        /// <summary>
        /// Scale passed negated to view.resize; the pick tolerances in mainloop divide by it.
        /// </summary>
        float zoom = 100;

        PickSet<int> pts = new PickSet<int>();
        PickSet<int> lns = new PickSet<int>();

        BoneSet skel = new BoneSet();

        public App18_Editor_Dev_2D() {
            title = "editor abstraction";


            //skel00
            PhysComponent j0 = new PhysComponent(new System3D(0, 0, 0), 20);
            // Starts with one bone between joints at (0, 0) and (1, 1).
            PhysComponent j1 = new PhysComponent(new System3D(1, 1, 0), 20);

            skel.addBone(j0, j1);
        }

        void drawGfx() {

            //build scene
            gfxLines.clear();
            gfxLines.color(0.5f, 1);
            gfxPoints.clear();

            // Pick shapes are rebuilt in joint order so pick ids match skel.joints indices; the
            // spheres have zero radius and rely on the tolerance given to editor.check.
            pts.Clear();

            //refill scene with shapes
            for (int i = 0; i < skel.joints.Count; i++) {
                gfxPoints.color(1, 0f, 0f, 1);
                // Green marks dynamic joints; hover and selection colours are set afterwards and
                // override it.
                if (skel.joints[i].dynamic == true) gfxPoints.color(0, 1f, 0f, 1);
                if (pts.overID == i || pts.touchID == i) gfxPoints.color(1, 0.5f, 0, 1);
                if (pts.selID == i) gfxPoints.color(1, 1, 0.5f, 1);
                gfxPoints.drawPoint(skel.joints[i].sys.Pos);
                pts.Add(new sdfSphere(skel.joints[i].sys.Pos, 0f), -1);
            }

            lns.Clear();

            gfxLines.color(0.5f, 1);
            for (int i = 0; i < skel.bones.Count; i++) {
                Bone line = skel.bones[i];
                gfxLines.color(0.5f, 1);
                if (lns.overID == i) gfxLines.color(0.7f, 1);
                if (lns.selID == i) gfxLines.color(1, 1);
                Vector4 a = line.v0.sys.Pos;
                Vector4 b = line.v1.sys.Pos;
                gfxLines.drawLine(a, b);

                lns.Add(new sdfLine(a, b), -1);
            }

            //mouse
            if (editor.keyShift && pts.selID != -1) {
                if (pts.touchID == -1)
                    gfxLines.drawLine(skel.joints[pts.selID].sys.Pos, editor.mpos);
                else gfxLines.drawLine(skel.joints[pts.selID].sys.Pos, skel.joints[pts.touchID].sys.Pos);
            }

            gfxLines.drawLine(editor.rayPos.pos, editor.rayPos.rayAt(1000));
        }

        public override void mainloop(Rect viewport, InputData input) {

            skel.update();

            //camera
            view.resize(viewport, cam, -zoom);

            editor.update(view, input);
            // Tolerances divide by zoom so they stay the same on screen: at zoom 100 a joint is
            // hit within 0.1 units, at zoom 1000 within 0.01.
            editor.check(pts, true, 10f / zoom);
            editor.check(lns, true, 20f / zoom);

            if (pts.selID != -1) lns.selID = -1;

            // Later checks override earlier ones, so with several keys held the priority is
            // Delete, then Alt, Shift, Ctrl, Space.
            editor.tool = "";
            if (editor.keySpace) editor.tool = "pan";
            if (editor.keyCtrl) editor.tool = "zoom";
            if (editor.keyShift) editor.tool = "connect";
            if (editor.keyAlt) editor.tool = "add";
            if (editor.keyDelete) {
                editor.tool = "kill";
            }

            if (input.key == 'd') {
                if (pts.selID != -1) skel.joints[pts.selID].dynamic ^= true;
            }

            if (input.key == 'g') {
                if (pts.selID != -1) skel.joints[pts.selID].gravity ^= true;
            }

            if (editor.tool == "pan") {
                editor.pan2D(cam);
            }
            else if (editor.tool == "zoom") {
                zoom = editor.zoomPivot(cam, zoom, 100, 0.1f, 1000);
            }

            if (editor.tool == "connect") {
                if (pts.connectElement) skel.addBone(pts.lastID, pts.selID);
            }
            else if (editor.tool == "add") {
                if (pts.addElement) {
                    // The new joint is created non-dynamic at the press position and becomes the
                    // selection; connectElement records whether a joint was selected before, so
                    // Shift can link the two.
                    skel.joints.Add(new PhysComponent(new System3D(editor.mdown.X, editor.mdown.Y, 0), 20, false));
                    pts.selID = skel.joints.Count - 1;
                    pts.connectElement = pts.lastID != -1;
                }
                if (editor.keyShift) {
                    if (pts.connectElement) skel.addBone(pts.lastID, pts.selID);
                }
            }
            else if (editor.tool == "") {
                if (pts.moveElement) {
                    // With no tool active, dragging a picked joint copies the mouse position into
                    // its translation row.
                    skel.joints[pts.selID].sys.mat.Row3.Xyz = editor.mpos.Xyz;
                }
            }

            // Deletions run after every other edit of the frame.
            if (pts.killID != -1) {
                skel.killJoint(pts.killID);
            }
            if (lns.killID != -1) {
                skel.killBone(skel.bones[lns.killID]);
            }

        }

        public override void render(HWRenderer renderer) {

            // drawGfx runs here, so the picks used by the next mainloop come from the skeleton as
            // it stands at this frame's end.
            drawGfx();

            renderer.clearScreen();
            renderer.setViewport(view);

            renderer.drawLayer(gfxLines, 0, null);
            renderer.drawLayer(gfxPoints, 0, null);
        }
    }
}
