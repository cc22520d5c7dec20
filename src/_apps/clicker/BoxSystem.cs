/*
 * Holds building templates and placed buildings, decides whether a candidate building may be
 * placed, and places it by linking its connectors to touching neighbours. place adds without
 * checking again, so callers run checkPlace first; autoPlace chains the two for random fills.
 * Every change sets dirty, which the drawing code clears after it rebuilds its geometry.
 */
using OTK3._main;
using OTK3.basic;
using System;
using System.Collections.Generic;

namespace OTK3._apps.clicker
{

    class BoxSystem
    {
        public List<BldgTemplate> templates = new List<BldgTemplate>();
        public List<Building> buildings = new List<Building>();
        /// <summary>
        /// True whenever buildings changed since the last redraw; it starts true so the first frame
        /// draws the ground line.
        /// </summary>
        public bool dirty = true;

        public void clear()
        {
            buildings.Clear();
            dirty = true;
        }

        /// <summary>
        /// Makes n random attempts and drops rejected ones, so fewer than n buildings may appear;
        /// templates needs at least one entry for the index pick.
        /// </summary>
        public void autoPlace(int n)
        {
            Random R = new Random();
            float erx = 0;
            for (int i = 0; i < n; i++)
            {
                // x spans [-300, 300) and y spans [0, 300) above the ground line at y = 0, so many
                // candidates float and are accepted only if they dock.
                float x = (float)R.NextDouble() * 600 - 300;
                float y = (float)R.NextDouble() * 300 + erx;
                int tIx = (int)(R.NextDouble() * templates.Count);
                var template = templates[tIx];
                var bldg = new Building(new System3D(x, y, 0), template);
                if (checkPlace(bldg))
                {
                    place(bldg);
                    erx += 0;
                }
            }
            dirty = true;
        }
        /// <summary>
        /// A candidate passes if it overlaps nothing and either rests on the ground or docks to an
        /// existing building; sinking more than 5 below the ground rejects it.
        /// </summary>
        public bool checkPlace(Building bldg)
        {
            bool valid = false;
            bldg.updateConnectors();
            //overlaps?
            bool overlapping = false;
            for (int j = 0; j < buildings.Count; j++)
            {
                Building b3 = buildings[j];
                var clip = bldg.getRect().clipBy(b3.getRect());
                // Clips thinner than 0.1 in either axis are ignored, so buildings that only share
                // an edge do not overlap.
                if (clip.Width > 0.1f && clip.Height > 0.1f)
                {
                    overlapping = true;
                }
            }
            //floats?
            if (!overlapping)
            {
                if (bldg.template.groundOnly)
                {
                    // Gap between the bottom edge and the ground at y = 0: a 40-high template at y
                    // = 22 gives 2 and counts as grounded, while at y = 10 it gives -10 and is
                    // rejected.
                    var floats = bldg.sys.Pos.Y - bldg.template.h * 0.5f;
                    if (Math.Abs(floats) < 5)
                    {
                        valid = true;
                    }
                    if (floats < -5) overlapping = true;
                }
                else valid = true;
            }
            //docked?
            if (!overlapping)
            {
                if (bldg.template.canDock)
                {
                    var docked = false;
                    for (int j = 0; j < buildings.Count; j++)
                    {
                        Building b3 = buildings[j];
                        if (bldg.checkConnectors(b3))
                        {
                            docked = true;
                        }
                    }
                    // valid may already be true from the ground test, so a grounded building does
                    // not need to dock.
                    if (docked) valid = true;
                }
                else valid = true;
            }
            return valid;
        }
        /// <summary>
        /// Records neighbours both ways with every existing building whose pads touch the new one.
        /// </summary>
        public void place(Building bldg)
        {
            for (int j = 0; j < buildings.Count; j++)
            {
                Building b3 = buildings[j];
                bldg.checkConnectors(b3, true);
            }
            buildings.Add(bldg);
            dirty = true;
        }
    }
}
