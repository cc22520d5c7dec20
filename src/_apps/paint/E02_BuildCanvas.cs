/*
 * Runs an interactive 3D editor that places points in a scene and joins them into triangles and
 * quads held by a BuildDocument. Each mainloop frame rebuilds the toolbar, turns the mouse over
 * the canvas area into a world ray, and tracks a press-drag-release gesture through started,
 * stopped, ray0 (the ray at press) and ray1 (the current ray). The chosen tool then reads that
 * shared state: planePoint and canvasPoint create points on release, vMovePoint and hMovePoint
 * drag the active point from where it was when clicked, and buildTriangle collects three clicked
 * points. render then draws the mesh, the preview overlays and the ground grid.
 */
using System.Collections.Generic;
using OpenTK;
using OTK3.basic;
using OTK3.layout;
using OTK3.mesh;
using OTK3.move;
using OTK3._main;

namespace OTK3._apps.paint
{
    class E02_BuildCanvas : App
    {
        /// <summary>
        /// Camera frame that is steered, moved or recentred by the cam, center and pan tools, and
        /// that sceneView uses to build mouse rays.
        /// </summary>
        System3D cam = new System3D(0, 0, 0);
        Steer steer = new Steer(InputType.SIXDOF);
        public SketchDocument mySketch;
        View3D sceneView = new View3D(60, 0.01f, 10000f);

        HWLayer cube = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        GridPlane grid = new GridPlane();
        Layout layout = new Layout(24);

        /// <summary>
        /// World-space ray under the mouse, rebuilt every frame from the canvas spot's mouse
        /// position.
        /// </summary>
        Ray3D mouseRay;
        public BuildDocument myMesh = new BuildDocument();


        /// <summary>
        /// Both preview layers are cleared at the start of every mainloop, so anything drawn into
        /// them lasts one frame.
        /// </summary>
        public HWLayer gfxPreviewPoint = new HWLayer(FillMode.Points, BlendFunc.Normal);
        public HWLayer gfxPreviewLine = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        /// <summary>
        /// started turns true on mouse down and stopped on global mouse up; stopped is reset
        /// together with started at the start of the next frame, so tools see exactly one frame
        /// where both are true.
        /// </summary>
        bool started = false;
        bool stopped = false;
        bool useBoth = false;
        bool buildQuads = false;
        /// <summary>
        /// ray0 follows the mouse until a press starts and then stays fixed at the press ray; ray1
        /// is always the current ray; ray2 is scratch space for canvasPoint.
        /// </summary>
        Ray3D ray0 = new Ray3D();
        Ray3D ray1 = new Ray3D();
        Ray3D ray2 = new Ray3D();
        /// <summary>
        /// Fixed at the world origin rather than the camera position; canvasPoint casts rays from
        /// it.
        /// </summary>
        Vector4 eye = new Vector4(0, 0, 0, 1);
        /// <summary>
        /// Index of the first point of the next quad, or -1 when quads are not being built.
        /// </summary>
        int quadId = -1;
        bool preview = false;
        bool showGrid = true;
        System3D gndSys = new System3D(0, -5, 0);

        Plane3D gndPlane;
        Plane3D canvasPlane;
        /// <summary>
        /// Persistent tool selection; mainloop copies it into a per-frame tempTool that Space and a
        /// foot-point hover can override without changing it.
        /// </summary>
        string btnTool = "cam";

        bool altKey, shiftKey;
        int overPointId = -1;
        int activePointId = -1;
        /// <summary>
        /// Set while the mouse ray points at the ground projection of the active point, so a click
        /// there picks the point for horizontal moving.
        /// </summary>
        int footPointId = -1;
        /// <summary>
        /// Position of the active point when it was clicked; move tools compute from it, so a drag
        /// does not pile up per-frame changes.
        /// </summary>
        Vector4 origPoint;

        /// <summary>
        /// Point indices collected toward the next triangle; never holds duplicates and is cleared
        /// at three.
        /// </summary>
        List<int> poly = new List<int>();

        public E02_BuildCanvas(SketchDocument mySketch)
        {
            this.mySketch = mySketch;
            // The red outline box has an edge of twice the canvas distance, e.g. canvasDist 30
            // gives a 60-unit cube.
            float size = mySketch.canvasDist * 2;

            cube.drawBox(new System3D(0, 0, 0), size, size, size, new Vector4(1, 0, 0, 1), 0, 0, 0, -1);
            myMesh.gfxTriangles.shader = SketchDocument.getColormapShader();
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            this.viewport = viewport;
            gfxPreviewPoint.clear();
            gfxPreviewPoint.color(1, 1, 1, 1);
            gfxPreviewLine.clear();
            gfxPreviewLine.color(0, 0, 1, 0.3f);
            // Ground plane through gndSys's origin with gndSys's Y axis as its normal; rebuilt
            // each frame along with canvasPlane so slider changes to canvasDist apply at once.
            gndPlane = new Plane3D(gndSys.mat.Row3, gndSys.mat.Row1.Xyz);
            canvasPlane = new Plane3D(new Vector4(0, 0, mySketch.canvasDist, 1), new Vector3(0, 0, -1));
            
            layout.clear(viewport);
            layout.divideH("", "tools:frame----|canvas:label.|rt1:frame------|rt2:frame------", 0, 0, 0);
            layout.divideV("rt1", "cam:tool-|center:tool-|preview:button-|grid:button-|dist:hSlider-|-|planePoint:tool-|canvasPoint:tool-|vMove:tool-|-|triangles:tool-|.|clear:button-", 4, 0, 0);
            layout.processSurface(input, null);
            string tempTool = btnTool;

            for (int i = 0; i < layout.spots.Count; i++)
            {
                Hotspot spot = layout.spots[i];
                if (spot.type == "tool") btnTool = spot.option(btnTool, "button");
                // Slider keeps the canvas distance between 30 and 300.
                if (spot.name == "dist") mySketch.canvasDist = spot.hSlider(mySketch.canvasDist, 30, 300);
                if (spot.name == "clear" && spot.click)
                {
                    myMesh.clear();
                    started = stopped = false;
                    activePointId = overPointId = -1;
                }
                if (spot.name == "preview") preview = spot.checkbox(preview, "button");
                if (spot.name == "grid") showGrid = spot.checkbox(showGrid, "button");
                if (spot.name == "both") useBoth = spot.checkbox(useBoth, "button");
                if (spot.name == "quads")
                {
                    buildQuads = spot.checkbox(buildQuads, "button");
                    // Switching quads on starts the first quad at the next point to be added.
                    if (spot.click && buildQuads) quadId = myMesh.pointList.Count;
                    if (!buildQuads) quadId = -1;
                }

                if (spot.name == "canvas")
                {
                    altKey = spot.input.keys[OpenTK.Input.Key.AltLeft];
                    shiftKey = spot.input.keys[OpenTK.Input.Key.ShiftLeft];
                    // Holding Space pans for this frame only; btnTool is left unchanged.
                    if (spot.input.keys[OpenTK.Input.Key.Space]) tempTool = "pan";

                    sceneView.resize(spot.rect, cam);
                    mouseRay = sceneView.screenRay(spot.input.mpos);

                    if (stopped) started = stopped = false;
                    // While no press is under way ray0 follows the mouse, so at the moment of
                    // pressing it freezes on the press ray.
                    if (!started) ray0.copyFrom(mouseRay);
                    ray1.copyFrom(mouseRay);
                    if (spot.down) started = true;
                    if (spot.globalUp) stopped = true;
                    if (tempTool == "cam")
                    {
                        overPointId = -1;
                    }
                    else
                    {
                        // Foot-point check runs only when a point is active and no drag is in
                        // progress, so the foot stays chosen during a drag.
                        if (activePointId != -1 && started == false && tempTool != "triangles")
                        {
                            Vector4 point100 = myMesh.pointList[activePointId];
                            Vector4 point0 = gndPlane.surfaceProjection(point100);
                            float check = 1;
                            Vector3 c0 = ray1.dir;
                            Vector4 c1 = point0 - ray1.pos; c1 = c1.Normalized();

                            // The dot product of two unit vectors above 0.9995 means the mouse ray
                            // points within about 1.8 degrees of the active point's ground
                            // projection.
                            if (check - Vector3.Dot(c0, c1.Xyz) < 0.0005)
                            {
                                footPointId = activePointId;
                            }
                            else if (started == false) footPointId = -1;
                        }
                        // Hovered-point search is skipped while the foot is targeted, so a click
                        // then falls through to the foot.
                        if (footPointId == -1) overPointId = myMesh.findPoint(mouseRay);

                        if (spot.click)
                        {
                            activePointId = overPointId;
                            // A click on empty space keeps the foot point as the active point; any
                            // other click drops the foot.
                            if (activePointId == -1 && footPointId != -1) activePointId = footPointId;
                            else footPointId = -1;

                            if (activePointId != -1) origPoint = myMesh.pointList[activePointId];
                        }
                        // Hover highlighting is hidden during a drag.
                        if (started) overPointId = -1;
                    }



                    if (tempTool == "pan")
                    {
                        // Pan speed scales with the field of view, e.g. 60 degrees gives 0.15 per
                        // unit of mouse speed.
                        float rate = sceneView.fov * 0.0025f;
                        if (spot.down)
                        {
                            cam.steer(-spot.input.mSpeed.Y * rate, -spot.input.mSpeed.X * rate, 0);
                        }
                    }

                    if (tempTool == "cam" || tempTool == "center")
                    {
                        if (spot.focus) steer.update(input, 1, 1);
                        cam.steer(steer.rotations);
                        // The center tool pins the camera position to the origin and only rotates,
                        // while the cam tool also moves it.
                        if (tempTool == "center") cam.mat.Row3 = new Vector4(0, 0, 0, 1);
                        else cam.move(steer.moves * 0.2f);
                        steer.dim(0, 0, 1);
                    }
                    // Grabbing the foot turns a vertical move into a horizontal one.
                    if (footPointId != -1 && tempTool == "vMove") tempTool = "hMove";
                    if (tempTool == "planePoint")
                    {
                        planePoint();
                    }
                    else if (tempTool == "canvasPoint")
                    {
                        canvasPoint();
                    }
                    else if (tempTool == "vMove")
                    {
                        vMovePoint();
                    }
                    else if (tempTool == "hMove")
                    {
                        hMovePoint();
                    }
                    else
                    {
                        // Tools that do not use drags reset the press tracking so ray0 keeps
                        // following the mouse.
                        started = stopped = false;
                    }

                    // Leaving the triangle tool drops any partly collected triangle.
                    if (tempTool == "triangles")
                        buildTriangle(spot.click);
                    else poly.Clear();

                    // Active point is drawn red, with its ground projection in yellow; hovered
                    // points are orange and the foot point pink.
                    if (activePointId != -1)
                    {
                        Vector4 point100 = myMesh.pointList[activePointId];
                        Vector4 point0 = gndPlane.surfaceProjection(point100);

                        gfxPreviewPoint.color(1, 0, 0, 1);
                        gfxPreviewPoint.drawPoint(point100);

                        gfxPreviewPoint.color(1, 1, 0, 1);
                        gfxPreviewPoint.drawPoint(point0);
                    }
                    if (overPointId != -1)
                    {
                        gfxPreviewPoint.color(1, 0.5f, 0f, 1);
                        gfxPreviewPoint.drawPoint(myMesh.pointList[overPointId]);
                    }
                    if (footPointId != -1)
                    {
                        gfxPreviewPoint.color(1, 0.5f, 0.5f, 1);
                        gfxPreviewPoint.drawPoint(myMesh.pointList[footPointId]);
                    }

                    // The foot targeting ends at every mouse release.
                    if (spot.globalUp) footPointId = -1;
                }
            }

            // Point graphics are rebuilt only after the document marks itself changed.
            if (myMesh.dirty) myMesh.updatePointGfx(gndPlane);

            gfxPreviewLine.color(1, 0, 0, 0.3f);
            float d = mySketch.canvasDist;
            // Red line at depth d spanning x from -d to d, drawn every frame at height -10.
            gfxPreviewLine.drawLine(new Vector4(-d, -10, d, 1), new Vector4(d, -10, d, 1));

            guiView.resize(viewport);
            guiRenderer.clear();
            guiRenderer.drawSpots(layout.spots);
            guiRenderer.drawCaptions(layout.spots);
        }
        /// <summary>
        /// Draws a rubber-band outline from the collected points to the mouse, then on each click
        /// adds the active point; three distinct clicks, e.g. points 4, 4, 7, 9, give poly [4, 7,
        /// 9] and one triangle.
        /// </summary>
        void buildTriangle(bool click)
        {
            if (activePointId == -1)
            {
                poly.Clear();
                return;
            }
            Vector4 fromPoint = origPoint;
            Vector4 fromProj100 = gndPlane.surfaceProjection(fromPoint);
            // Projecting the ray direction as a point onto the ground and subtracting the plane
            // origin leaves its horizontal part, which makes a vertical plane facing the press
            // ray.
            Vector4 fromRay100 = gndPlane.surfaceProjection(new Vector4(ray0.dir, 1)) - gndPlane.pos;
            fromRay100.Normalize();
            Plane3D fromPlane = new Plane3D(fromPoint, fromRay100.Xyz);


            Vector4 projHit;
            if (fromPlane.rayHit(ray1, out projHit))
            {
                gfxPreviewLine.color(1, 0, 0, 0.5f);
                // A hovered point replaces the plane hit so the preview snaps to it.
                if (overPointId != -1) projHit = myMesh.pointList[overPointId];

                if (poly.Count > 0)
                    gfxPreviewLine.drawLine(myMesh.pointList[poly[0]], projHit);
                if (poly.Count > 1)
                {
                    gfxPreviewLine.drawLine(myMesh.pointList[poly[0]], myMesh.pointList[poly[1]]);
                    gfxPreviewLine.drawLine(projHit, myMesh.pointList[poly[1]]);
                }
            }
            if (!click) return;
            if (!poly.Contains(activePointId))
            {
                poly.Add(activePointId);
                System.Console.WriteLine(">>" + activePointId + " " + poly.Count);
            }
            if (poly.Count == 3)
            {
                System.Console.WriteLine("tri");
                myMesh.addTriangle(poly[0], poly[1], poly[2]);
                poly.Clear();
            }
        }
        /// <summary>
        /// Slides the active point along the ground: the offset between the ground hits of the
        /// press ray and the current ray moves the point's ground foot, and the point's original
        /// height above that foot is added back.
        /// </summary>
        void hMovePoint()
        {
            if (activePointId == -1) return;
            Vector4 fromPoint = origPoint;
            Vector4 fromSource = gndPlane.surfaceProjection(fromPoint);
            Vector4 fromDelta, toDelta;
            if (gndPlane.rayHit(ray0, out fromDelta) && gndPlane.rayHit(ray1, out toDelta))
            {
                Vector4 move = toDelta - fromDelta;
                Vector4 lift = fromPoint - fromSource;
                Vector4 newPoint = fromSource + move + lift;
                // Writes only during a drag or on its release frame.
                if (started || stopped) myMesh.editPoint(activePointId, newPoint);
            }

        }
        /// <summary>
        /// Moves the active point vertically: it hits a vertical plane through the original point,
        /// facing the press ray, with both rays.
        /// </summary>
        void vMovePoint()
        {
            if (activePointId == -1) return;
            Vector4 fromPoint = origPoint;
            Vector4 fromSource = gndPlane.surfaceProjection(fromPoint);
            Vector4 dir100 = gndPlane.surfaceProjection(new Vector4(ray0.dir, 1)) - gndPlane.pos;
            dir100.Normalize();
            Plane3D plane = new Plane3D(fromPoint, dir100.Xyz);


            Vector4 startHit, endHit;
            if (plane.rayHit(ray0, out startHit) && plane.rayHit(ray1, out endHit))
            {
                // Shifts the original point by the drag's offset within that plane.
                Vector4 move = endHit + fromPoint - startHit;
                Vector4 fromMove = gndPlane.surfaceProjection(move) - fromSource;
                // The horizontal part of the shift is taken back out, leaving only the height
                // change.
                Vector4 newPoint = move - fromMove;
                if (started || stopped) myMesh.editPoint(activePointId, newPoint);
            }
        }
        /// <summary>
        /// Places a point above a ground spot: the press ray's ground hit gives the base point0,
        /// and the current ray's hit on a vertical plane through point0 gives the height.
        /// </summary>
        void planePoint()
        {
            Vector4 point0 = new Vector4(), point;
            if (gndPlane.rayHit(ray0, out point0))
            {

                gfxPreviewPoint.drawPoint(point0);
                Vector3 dir0 = (gndPlane.surfaceProjection(new Vector4(ray0.dir, 1)) - gndPlane.pos).Xyz;
                dir0.Normalize();

                Plane3D plane = new Plane3D(point0, dir0);

                if (plane.rayHit(ray1, out point))
                {
                    Vector4 point1 = gndPlane.surfaceProjection(point);
                    // Moves the plane hit so that its ground projection lands exactly on point0,
                    // keeping the new point straight above it.
                    point += (point0 - point1);
                    gfxPreviewPoint.color(1, 1, 1, 1);
                    gfxPreviewPoint.drawPoint(point);
                    gfxPreviewLine.drawLine(point0, point);
                }
                
                if (stopped)
                {
                    // On release, Alt also stores the base point, and the last added point becomes
                    // active.
                    if (altKey) myMesh.addPoint(point0);
                    myMesh.addPoint(point);
                    activePointId = myMesh.pointList.Count - 1;
                }
            }
        }
        /// <summary>
        /// Places a point by drawing on the canvas plane: the press hit is scaled out to the depth
        /// at which the current canvas hit, seen from the origin, meets the ground.
        /// </summary>
        void canvasPoint()
        {
            Vector4 point0 = new Vector4(), point1 = new Vector4(), point2 = new Vector4();

            bool hit0 = false, hit1 = false, hit2 = false;
            hit0 = canvasPlane.rayHit(ray0, out point0);
            hit1 = canvasPlane.rayHit(ray1, out point1);
            if (hit0) gfxPreviewPoint.drawPoint(point0);
            if (hit1)
            {
                gfxPreviewPoint.drawPoint(point1);
                ray2.fromPoints(eye, point1);
                hit2 = gndPlane.rayHit(ray2, out point2);
                if (hit2) gfxPreviewPoint.drawPoint(point2);
            }
            if (started && hit0 && hit1) gfxPreviewLine.drawLine(point0, point1);
            if (stopped & hit0 & hit1)
            {
                if (hit2)
                {
                    // Scales by the length ratio of the ground hit to the canvas hit, e.g. a
                    // ground hit twice as far as the canvas hit doubles point0; these are Vector4
                    // lengths, so w takes part too.
                    point0 = point0 / point1.Length * point2.Length;
                    myMesh.addPoint(point0);
                    if (useBoth) myMesh.addPoint(point2);
                    if (buildQuads)
                    {
                        checkForQuad();
                    }
                }
            }
        }
        /// <summary>
        /// Builds a quad strip: once four points exist from quadId on, they form a quad and quadId
        /// moves to the second-to-last point, e.g. quadId 0 with 4 points gives quad (0,1,2,3) and
        /// then quadId 2.
        /// </summary>
        void checkForQuad()
        {
            int c = myMesh.pointList.Count;
            System.Console.WriteLine(quadId + " " + c);
            if (quadId>-1 && c> quadId + 3)
            {
                System.Console.WriteLine("new quad " + quadId);
                myMesh.addQuad(quadId, quadId + 1, quadId + 2, quadId + 3);
                quadId = c - 2;
            }

        }

        public override void render(HWRenderer renderer)
        {
            renderer.setViewport(sceneView);
            renderer.clearScreen(new Vector4(0.3f, 0.3f, 0.3f, 1), true);


            // Preview hides the mesh and overlays and forces the camera tool.
            if (!preview)
            {
                renderer.drawLayer(myMesh.gfxTriangles);
                renderer.drawLayer(myMesh.gfxPoints);
                renderer.drawLayer(myMesh.gfxLines);
                renderer.drawLayer(gfxPreviewPoint);
                renderer.drawLayer(gfxPreviewLine);
            }
            else
            {
                btnTool = "cam";
            }
            // The grid lies in its frame's XY plane, so it is turned onto the ground, whose normal
            // is gndSys's Y axis.
            if (showGrid) grid.renderTo(cam, renderer, new System3D(gndSys.mat.Row3, 90, 0, 0));

            guiRenderer.render(guiView, renderer);
        }
    }
}
