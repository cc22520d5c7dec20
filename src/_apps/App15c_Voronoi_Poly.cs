/*
 * Lets the user place and drag points on a 2D canvas, and draws each point's mesh patch as
 * outlines, with a perpendicular from the point to each patch edge and an orange closed polygon
 * through all points in list order. Each frame, mainloop routes mouse input to handleCanvas
 * through the layout hotspot, rebuilds the patch group, then refills the graphics layers that
 * render draws. handleCanvas and drawPatches share the patch list, the selected and hovered
 * indices, and the last mouse position in space coordinates.
 */
using OpenTK;
using OpenTK.Input;
using System;
using System.Drawing.Imaging;
using System.Linq;

using getPoints = System.Func<float, float, int, float>;

namespace OTK3._apps
{
    class App15c_Voronoi_Poly:basic.App
    {
        private basic.HWLayer gfxPoly = new basic.HWLayer(basic.FillMode.Lines);
        private basic.HWLayer gfxPatches = new basic.HWLayer(basic.FillMode.Lines);
        private basic.HWLayer gfxTriangles = new basic.HWLayer(basic.FillMode.Lines);
        private basic.HWLayer gfxPoints = new basic.HWLayer(basic.FillMode.Points);
        private basic.HWLayer gfxLines = new basic.HWLayer(basic.FillMode.Lines);
        private basic.View3D view = new basic.View3D(-250f);
        /// <summary>
        /// Holds the patches; their cores are the user's points, and update() is called after every
        /// add, delete or move so the drawn edges follow the changed cores.
        /// </summary>
        private mesh.PatchGroup patchgroup= new mesh.PatchGroup(1);
        private layout.Layout layout = new layout.Layout(24);

        string tool = "edit";

        /// <summary>
        /// Space-coordinate mouse position at the last click, then at the last drag frame, so each
        /// drag step moves a patch only by that frame's motion.
        /// </summary>
        private Vector4 mdown;
        private int overId = -1;  //patch-id mouse is over (clicks select)
        private int selId = -1;   //patch-id to edit
        
        public App15c_Voronoi_Poly()
        {
            new math.Noise();

            // Builds the patch data once before the first frame.
            patchgroup.update();
        }

        public override void mainloop(_main.Rect viewport,_main.InputData input)
        {

            view.resize(viewport);

            //check menu hotspot input
            layout.clear(viewport);
            layout.divideH("", "canvas:canvas", 0);
            // Sends the canvas hotspot to handle, which can add, move or delete patches before
            // update and drawing below.
            layout.processSurface(input, handle);

            patchgroup.update();


            drawPatches();

            //Polygon
            gfxPoly.clear();
            gfxPoly.lineWidth = 4;
            gfxPoly.color(1, 0.5f, 0, 1);
            int count = patchgroup.patches.Count;
            // Runs i from 1 to count so that i % count wraps the last segment back to patch 0;
            // with 3 patches it draws 0-1, 1-2 and 2-0, and with none it draws nothing.
            for (int i = 1; i <= count; i++)
            {
                gfxPoly.drawLine(patchgroup.patches[i - 1].core, patchgroup.patches[i % count].core);
            }


        }





        /// <summary>
        /// hotspot input dispatch
        /// </summary>
        void handle(layout.Hotspot spot)
        {
            if (spot.name == "canvas")
            {
                handleCanvas(spot);
            }

            //other menu items nothing happens here...
        }

        /// <summary>
        /// main canvas-edit handling logic
        /// </summary>
        void handleCanvas(layout.Hotspot spot)
        {
            float freeAngle = 0;

            Vector4 mclk = view.spaceCoords(new Vector4(spot.input.mpos.X, spot.input.mpos.Y, 1, 1));
            if (spot.click)
            {
                mdown = mclk;
            }

            //delete selected patch
            if (spot.focus) if (selId != -1)
            {
                // Deleting needs canvas focus, a selection and Delete or Backspace; the index is
                // cleared so no later code reads the removed slot.
                if (spot.input.keys[Key.Delete] || spot.input.keys[Key.BackSpace])
                {
                    patchgroup.kill(selId); selId = -1;
                    patchgroup.update();
                }
            }

            //mouse hover check
            overId = -1;
            // Starting value for the nearest distance: a core counts as hovered only when closer
            // than this, and each closer core lowers the bar, so the nearest one wins.
            float closest = -20f / view.fov;
            for (int i = 0; i < patchgroup.patches.Count; i++)
            {
                // With freeAngle at 0 the offset term adds nothing, so distance is measured to the
                // core itself.
                float d = (patchgroup.patches[i].core + patchgroup.patches[i].offset * freeAngle - mclk).Length;
                if (d < closest)
                {
                    overId = i;
                    closest = d;
                }
            }

            //mouse down?
            if (spot.down)
            {

                if (spot.click)
                {                    
                    selId = overId;

                    //create new patch
                    if (selId == -1 && tool == "edit")
                    {
                        // New patches are flattened to Z = 0, so every core lies in the XY plane.
                        mdown.Z = 0;
                        patchgroup.Add(mdown);
                        patchgroup.update();
                        // Selects the last patch in the list so the same press can go on to drag
                        // it.
                        selId = patchgroup.patches.Count - 1;
                    }

                }

                if (selId != -1)
                {
                    mesh.Patch sel = patchgroup.patches[selId];
                    Vector4 pos = sel.core;

                    Vector4 diff = mdown - pos;
                    if (!spot.click) diff *= 0;
                    
                    //edit/move selected patch
                    if (tool == "edit")
                    {
                        // Moves the core by the mouse motion since last frame, then resets mdown
                        // so the next frame adds only its own step.
                        Vector4 move = mclk - mdown;
                        patchgroup.patches[selId].core += move;
                        mdown = mclk;
                        
                        patchgroup.update();
                    }
                }
            }

        }

        private void drawPatches()
        {
            //main patch-draw function:
            gfxPatches.clear();
            gfxTriangles.clear();
            gfxPoints.clear();
            gfxLines.clear();
            
            gfxLines.color(1, 0, 0, 1);
            gfxLines.lineWidth = 5;
            gfxPatches.color(0.2f, 0.2f, 0.2f, 1);
            gfxTriangles.color(1, 1, 1, 1);

            for (int i = 0; i < patchgroup.patches.Count; i++)
            {
                mesh.Patch patch = patchgroup.patches[i];
                Vector4 center = patch.core;
                gfxPoints.drawPoint(center);

                // Links each core to the one before it, and patch 0 to the last.
                if (i > 0) gfxLines.drawLine(patchgroup.patches[i - 1].core, center);
                else gfxLines.drawLine(patchgroup.patches[patchgroup.patches.Count - 1].core, center);

                // Walks each edge of the patch from vertex j to j + 1; the last edge passes n as
                // the end index to getVertex.
                for (int n = patch.ids.Count, j = 0; j < n; j++)
                {
                    Vector4 P0 = patchgroup.getVertex(patch, j);
                    Vector4 P1 = patchgroup.getVertex(patch, j + 1);
                    gfxPatches.drawLine(P0, P1);

                    Vector3 pseg = (P1.Xyz - P0.Xyz);
                    // Turns the edge direction 90 degrees in the XY plane and normalizes it,
                    // giving a unit normal of the edge line.
                    Vector3 plane = new Vector3(pseg.Y, -pseg.X, 0);
                    plane.Normalize();
                    // o is the signed distance back along that normal, so center + plane * o is
                    // the foot of the perpendicular. Example: P0 (0,0), P1 (2,0), center (1,3):
                    // plane is (0,-1), o is 3, and the foot is (1,0).
                    float o = -Vector3.Dot((center.Xyz - P0.Xyz), plane);

                    gfxTriangles.drawLine(center, new Vector4(center.Xyz + plane * o, 1));
                }
            }
        }

        public override void render(_main.HWRenderer renderer)
        {
            renderer.clearScreen(0.3f, true);

            renderer.setViewport(view);

            // Layers are drawn in this order, so each later layer is drawn after the earlier ones.
            renderer.drawLayer(gfxPoly);
            renderer.drawLayer(gfxPatches);
            renderer.drawLayer(gfxTriangles);
            renderer.drawLayer(gfxPoints);
        }



    }
}
