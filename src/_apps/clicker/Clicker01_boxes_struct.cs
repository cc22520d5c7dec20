/*
 * Data types for the clicker level: templates define a size and four connector pads, one on each
 * edge. Buildings copy those pads into world space at their position, and each connector stores
 * the buildings it touches. Two buildings dock when their pads overlap.
 */
using OTK3._main;
using OTK3.basic;
using System.Collections.Generic;

namespace OTK3._apps.clicker
{
    /// <summary>
    /// For template pads, rect holds a centre offset and a size; for building pads it holds a
    /// world-space lower-left corner and a size.
    /// </summary>
    class Connector
    {
        public Rect rect;
        public string type;
        public List<Building> neighbors = new List<Building>();
        public Building parent;
        public Connector(string type, float x, float y, float w, float h)
        {
            this.type = type;
            rect = new Rect(x, y, w, h);
        }
    }

    class BldgTemplate
    {
        public string name;
        public float w;
        public float h;
        public List<Connector> cons = new List<Connector>();
        public bool groundOnly = true;
        public bool canDock = true;
        public BldgTemplate(string name, float w, float h)
        {
            this.name = name;
            this.w = w;
            this.h = h;
            // Each pad covers 75% of its edge and is 8 thick, centred on the edge so 4 stick out
            // past it; for the 40 by 20 cage the top pad is 30 by 8 centred at (0, 10), so pads of
            // two buildings touching edge to edge overlap.
            float pad1 = w * 0.75f;
            float pad2 = h * 0.75f;
            float padW = 8f;
            cons.Add(new Connector("std", 0, h / 2, pad1, padW));
            cons.Add(new Connector("std", 0, -h / 2, pad1, padW));
            cons.Add(new Connector("std", -w / 2, 0, padW, pad2));
            cons.Add(new Connector("std", w / 2, 0, padW, pad2));
        }
    }

    class Building
    {
        public System3D sys;
        public BldgTemplate template;
        public List<Connector> connectors = new List<Connector>();
        public Building(System3D sys, BldgTemplate template)
        {
            this.sys = sys;
            this.template = template;
            for (int i = 0; i < template.cons.Count; i++)
            {
                var con = template.cons[i];
                // Turns the centre offset into a lower-left corner at the building's position; a
                // cage at (100, 10) gets a top pad at X 85, Y 16.
                var newCon = new Connector(con.type, con.rect.X + sys.Pos.X - con.rect.Width * 0.5f, con.rect.Y + sys.Pos.Y - con.rect.Height * 0.5f, con.rect.Width, con.rect.Height);
                newCon.parent = this;
                connectors.Add(newCon);
            }
        }
        /// <summary>
        /// Rect centred on the position, matching the pad convention above.
        /// </summary>
        public Rect getRect()
        {
            return new Rect(this.sys.Pos.X - this.template.w * 0.5f,
     this.sys.Pos.Y - this.template.h * 0.5f,
     this.template.w,
     this.template.h);
        }
        /// <summary>
        /// Needed because sys can move after construction; pads are matched to template pads by
        /// index.
        /// </summary>
        public void updateConnectors()
        {
            for (int j = 0; j < this.connectors.Count; j++)
            {
                var con = template.cons[j];
                Connector c1 = this.connectors[j];
                c1.rect.X = con.rect.X + this.sys.Pos.X - con.rect.Width * 0.5f;
                c1.rect.Y = con.rect.Y + this.sys.Pos.Y - con.rect.Height * 0.5f;
            }
        }
        public bool checkConnectors(Building b, bool connect = false)
        {
            bool connected = false;
            // Only b's pads are refreshed here, so this building's pads must already be current,
            // as checkPlace ensures.
            b.updateConnectors();
            for (int i = 0; i < this.connectors.Count; i++)
            {
                var c = connectors[i];
                for (int j = 0; j < b.connectors.Count; j++)
                {
                    var c2 = b.connectors[j];
                    var clip1 = c.rect.clipBy(c2.rect);
                    if (clip1.Width > 0.1f && clip1.Height > 0.1f)
                    {
                        connected = true;
                        if (connected && connect)
                        {
                            // Each overlapping pad pair adds an entry, so the same neighbour can
                            // be listed more than once.
                            c.neighbors.Add(b);
                            c2.neighbors.Add(this);
                        }
                    }
                }
            }
            return connected;
        }
    }


}
