/*
 * Generates a maze by recursive binary space partitioning of a 1000 by 600 rectangle and shows its
 * walls as 3D quads seen through a steerable camera. rebuild resets the partition to the single
 * outer box. Each trySplit pass replaces every box with its two halves from splitBox, which also
 * appends the wall pieces of the cut, with door gaps left open, to walls. Walls build up across
 * passes until rebuild clears them, while boxes and ways are swapped for fresh lists on every
 * pass. redraw lifts the outer box and the walls into quads, mapping each 2D point (x, y) to world
 * (x, 0, y) with wall height along world Y. P runs one pass, T toggles two-door cuts, R restarts
 * and F switches between flat and 40-unit walls.
 */
using System;
using System.Collections.Generic;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using OTK3.basic;
using OTK3.move;
using OTK3._main;

namespace OTK3._apps
{
    class App55_MazeGen : App
    {

        /// <summary>
        /// Wall height used by the P and F redraws; 0 gives a flat plan, and F toggles between 0
        /// and 40.
        /// </summary>
        private float height            = 0;

        /// <summary>
        /// When true, a cut along x may leave two door gaps instead of one; only splitBox reads it,
        /// so toggling affects later cuts only.
        /// </summary>
        private bool twoDoors           = false;
        /// <summary>
        /// While true, rebuild leaves the maze unsplit and cuts happen one pass per P press; when
        /// false, rebuild keeps calling trySplit until no box can be cut.
        /// </summary>
        private bool steps              = true;

        private View3D view3D           = new View3D(90, 0.1f, 2000);
        private System3D cam            = new System3D(0, 600, 0, 90, 0, 0);
        private Steer steer             = new Steer(InputType.SIXDOF);

        private HWLayer gfxWay          = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        private HWLayer gfxLines        = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        private HWLayer gfxFaces        = new HWLayer(FillMode.Faces, BlendFunc.Normal);

        /// <summary>
        /// Current leaf rectangles of the partition in 2D maze coordinates; trySplit replaces this
        /// list on each pass with newBoxes.
        /// </summary>
        private List<OTK3._main.Rect> boxes = new List<OTK3._main.Rect>();
        private List<OTK3._main.Rect> newBoxes = new List<OTK3._main.Rect>();

        private List<wLine> ways        = new List<wLine>();
        private List<wLine> newWays     = new List<wLine>();

        /// <summary>
        /// Wall segments from every cut since the last rebuild; trySplit only appends to it, so it
        /// grows with each pass.
        /// </summary>
        private List<MazeWall> walls    = new List<MazeWall>();

        private Random rnd              = new Random();
        /// <summary>
        /// Filled white in the constructor and bound to the face layer's diffuse sampler.
        /// </summary>
        private HWTexture tex           = new HWTexture(8, 8, 4);

        /// <summary>
        /// Cell size for cut positions and door width; the outer box is 1000 by 600, both multiples
        /// of 25, so every cut stays on this grid.
        /// </summary>
        private float gridSize          = 25;

        /// <summary>
        /// Outer maze area; rebuild seeds boxes with it and redraw draws its four sides on every
        /// call.
        /// </summary>
        private OTK3._main.Rect box0 = new OTK3._main.Rect(-500, -300, 1000, 600 );

        public App55_MazeGen()
        {

            tex.fill(new Vector4(1, 1, 1, 1));
            gfxFaces.shader.setSampler("diffuse", tex);

            title = "bsp maze generator [P/T/R/F]";
            rebuild();
        }

        private void rebuild()
        {
            // All three lists must be cleared before reseeding, because trySplit only ever appends
            // to walls.
            boxes.Clear();
            ways.Clear();
            walls.Clear();

            boxes.Add( box0 );

            // trySplit does all the work; the loop ends after the first pass in which no box could
            // be cut.
            while ( !steps && trySplit())
            {
            }

            // Redraws at height 0, matching the R key, which also resets the height field.
            redraw(0);
        }

        /// <summary>
        /// The parameter hides the height field, so callers choose the wall height; all three
        /// layers are rebuilt from scratch on each call.
        /// </summary>
        private void redraw(float height)
        {

            gfxLines.clear();
            gfxFaces.clear();
            gfxWay.clear();

            gfxLines.color( 0.3f, 0.2f, 0, 1 );
            gfxLines.lineWidth = 4;
            gfxFaces.color(0.6f, 0.5f, 0.4f, 1);
            gfxWay.color(1, 0, 0, 1);

            foreach (var b in boxes)
            {
            }

            // Corners of the outer box on the ground (pos0 to pos3) and at wall height (pos4 to
            // pos7), with rect X mapped to world X and rect Y to world Z. With height 0, each side
            // quad collapses onto its ground edge.
            var pos0 = new Vector4(box0.X, 0, box0.Y, 1);
            var pos1 = new Vector4(box0.X + box0.Width, 0, box0.Y, 1);
            var pos2 = new Vector4(box0.X + box0.Width, 0, box0.Y + box0.Height, 1);
            var pos3 = new Vector4(box0.X, 0, box0.Y + box0.Height, 1);

            var pos4 = new Vector4(box0.X,               height, box0.Y, 1);
            var pos5 = new Vector4(box0.X + box0.Width,  height, box0.Y, 1);
            var pos6 = new Vector4(box0.X + box0.Width,  height, box0.Y + box0.Height, 1);
            var pos7 = new Vector4(box0.X,               height, box0.Y + box0.Height, 1);

            {
                gfxLines.drawQuad(pos0, pos1, pos5, pos4,true);
                gfxLines.drawQuad(pos1, pos2, pos6, pos5,true);
                gfxLines.drawQuad(pos2, pos3, pos7, pos6,true);
                gfxLines.drawQuad(pos3, pos0, pos4, pos7,true);

                gfxFaces.drawQuad(pos0, pos1, pos5, pos4,true);
                gfxFaces.drawQuad(pos1, pos2, pos6, pos5,true);
                gfxFaces.drawQuad(pos2, pos3, pos7, pos6,true);
                gfxFaces.drawQuad(pos3, pos0, pos4, pos7,true);
            }

            foreach (var w in walls)
            {

                // dir 0 walls run along 2D X at y = p from a to e, and any other dir runs along 2D
                // Y at x = p. splitBox's cut along x = parent.X + width0 makes dir 1 walls, and
                // its cut along y = parent.Y + height0 makes dir 0 walls.
                var a = w.dir == 0 ? new Vector4(w.a, w.p, 0, 1) : new Vector4(w.p, w.a, 0, 1);
                var e = w.dir == 0 ? new Vector4(w.e, w.p, 0, 1) : new Vector4(w.p, w.e, 0, 1);

                // Lifts the 2D segment into a vertical quad standing on the ground plane, from y 0
                // up to height.
                var p0 = new Vector4(a.X, 0, a.Y, 1);
                var p1 = new Vector4(e.X, 0, e.Y, 1);
                var p2 = new Vector4(e.X, height, e.Y, 1);
                var p3 = new Vector4(a.X, height, a.Y, 1);

                gfxLines.drawQuad(p0, p1, p2, p3, true);
                gfxFaces.drawQuad(p0, p1, p2, p3, true);
            }

            foreach (var w in ways)
            {
                gfxWay.drawLine(w.a, w.e);
            }
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            steer.update(input, 1, 1);
            cam.steer(steer.rotations);
            cam.move(steer.moves);
            steer.dim(0.5f, 0.5f, 1.0f);
            view3D.resize(viewport, cam);

            // One partition pass per key press, redrawn at the current height so raised walls stay
            // raised.
            if (input.keyFire == "P")
            {
                trySplit();
                redraw(height);
            }

            if (input.keyFire == "T")
            {
                // Only flips the flag; existing walls keep their doors until later cuts or a
                // rebuild.
                twoDoors = !twoDoors;

            }


            if (input.keyFire == "R")
            {
                // Restores the starting camera and flat walls before rebuilding from the single
                // outer box.
                cam = new System3D(0, 600, 0  , 90, 0, 0);
                height = 0;
                rebuild();
            }

            if (input.keyFire == "F")
            {
                height = height == 0 ? 40 : 0;
                this.redraw(height);
            }
        }

        /// <summary>
        /// Runs one partition pass over every current box. splitBox fills the fresh newBoxes and
        /// newWays lists with either two children or the unchanged parent, and those lists then
        /// replace boxes and ways. Returns true if at least one box was cut, which is the stop
        /// condition rebuild relies on.
        /// </summary>
        private bool trySplit()
        {
            int count = 0;
            newBoxes = new List<OTK3._main.Rect>();
            newWays = new List<wLine>();

            foreach (Rect rect in boxes)
            {
                if (splitBox(rect))
                {
                    count++;
                }
            }
            boxes = newBoxes;
            ways = newWays;
            return count > 0;
        }

        private bool splitBox( Rect parent )
        {

            // chance is the threshold a random draw must exceed for a child to be kept in
            // newBoxes; with 0, that holds for every draw except exactly 0. The branch for boxes
            // over 200 by 200 assigns the same 0.
            float chance = 0;
            int dir = -1;
            // A box is cut only when both sides exceed gridSize; if either side is 25 or less, dir
            // stays -1 and the box is kept whole. Otherwise the longer side is cut, and ties are
            // cut across the height (dir 1).
            if (parent.Width <= gridSize && parent.Height <= gridSize)
            {
                dir = -1;
            }
            else if (parent.Width <= gridSize)
            {
                dir = -1;
            }
            else if (parent.Height <= gridSize)
            {
                dir = -1;
            }

            else
            {
                dir = parent.Width > parent.Height ? 0 : 1;
            }

            if (parent.Width > 200 && parent.Height > 200)
            {
                chance = 0;
            }

            if (dir == 0)
            {
                // Picks a cut a whole number of cells from the left edge, leaving at least one
                // cell on each side. For width 1000, random times 975 over 25 floors to 0..38, so
                // width0 is 25..975 and rect1 is 975..25 wide.
                float width0 = (float)Math.Floor((rnd.NextDouble() * (parent.Width - gridSize)) / gridSize) * gridSize + gridSize;
                Console.WriteLine("h" + width0.ToString());

                var rect0 = new Rect(parent.X,          parent.Y,        width0,                    parent.Height);
                var rect1 = new Rect(parent.X + width0, parent.Y,        parent.Width - width0,     parent.Height);

                // Door offsets along the cut run 0..Height-25 in steps of 25 when the height is a
                // multiple of 25; a door occupies the cell from offset to offset + gridSize. An
                // offset of 0 leaves the first wall piece with zero length.
                float offset0 = (float)Math.Floor((rnd.NextDouble() * (parent.Height - gridSize*0)) / gridSize) * gridSize;
                float offset1 = (float)Math.Floor((rnd.NextDouble() * (parent.Height - gridSize*0)) / gridSize) * gridSize;

                if (rnd.NextDouble() > chance)
                {
                    newBoxes.Add(rect0);
                    // The way is recorded as the child's diagonal, from one corner to the opposite
                    // corner.
                    newWays.Add(new wLine(rect0.X, rect0.Y, rect0.X + rect0.Width, rect0.Y + rect0.Height));
                }
                if (rnd.NextDouble() > chance)
                {
                    newBoxes.Add(rect1);
                    newWays.Add(new wLine(rect1.X, rect1.Y, rect1.X + rect1.Width, rect1.Y + rect1.Height));
                }

                // With a single door both offsets are equal, so the single-gap branch below is
                // taken.
                if (!twoDoors)
                {
                    offset1 = offset0;
                }

                // Offsets in the same or an adjacent cell (less than two cells apart) would merge
                // or touch, so only the gap at offset0 is made, using two wall pieces.
                if (Math.Abs(offset0-offset1) < gridSize*2)
                {
                    walls.Add( new MazeWall( 1,  parent.X + width0,  parent.Y,  parent.Y+offset0 ));
                    walls.Add( new MazeWall( 1,  parent.X + width0,  parent.Y + offset0 + gridSize,  parent.Y+parent.Height ));

                }
                else
                {
                    // Sorting keeps the three pieces in order along the cut. For example, height
                    // 600 with offsets 400 and 100 gives walls Y..Y+100, Y+125..Y+400 and
                    // Y+425..Y+600.
                    if (offset0 > offset1)
                    {
                        var t = offset0;
                        offset0 = offset1;
                        offset1 = t;
                    }
                    walls.Add( new MazeWall( 1,  parent.X + width0,  parent.Y,  parent.Y+offset0 ));
                    walls.Add( new MazeWall( 1,  parent.X + width0,  parent.Y + offset0 + gridSize,  parent.Y+offset1 ));
                    walls.Add( new MazeWall( 1,  parent.X + width0,  parent.Y + offset1 + gridSize,  parent.Y+parent.Height ));
                }

                return true;
            }

            if (dir == 1)
            {
                // Same cell-aligned pick as width0, measured down from the top edge.
                float height0 = (float)Math.Floor((rnd.NextDouble() * (parent.Height - gridSize)) / gridSize) * gridSize + gridSize;
                Console.WriteLine("v" + height0.ToString());
                var rect0 = new Rect(parent.X, parent.Y, parent.Width, height0);
                var rect1 = new Rect(parent.X, parent.Y + height0, parent.Width, parent.Height - height0);

                if (rnd.NextDouble() > chance)
                    {newBoxes.Add(rect0);}

                if (rnd.NextDouble() > chance)
                    {newBoxes.Add(rect1);}

                // This cut along y always gets a single door at offs, whatever twoDoors is set to.
                float offs = (float)Math.Floor((rnd.NextDouble() * (parent.Width - gridSize*0)) / gridSize) * gridSize;

                walls.Add( new MazeWall( 0,  parent.Y + height0,  parent.X,  parent.X + offs ));
                walls.Add( new MazeWall( 0,  parent.Y + height0, parent.X + offs + gridSize,  parent.X + parent.Width ));
                return true;
            }

            // Boxes that cannot be cut are carried over so they survive the list swap in trySplit.
            newBoxes.Add(parent);
            return false;
        }

        public override void render(HWRenderer renderer)
        {
            // Only the face and line layers are drawn, faces first.
            renderer.clearScreen(0.8f, 0.7f, 0.6f, true);
            renderer.setViewport(view3D);
            renderer.drawLayer(gfxFaces);
            renderer.drawLayer(gfxLines);
        }
    }
}
