/*
 * Builds a tree of named hotspots by splitting rectangles from short text descriptions, then does
 * the per-frame mouse hit test and calls a handler on every spot. Callers clear it, describe the
 * layout with divideH and divideV (children name their parent), then call processSurface. Widgets
 * registered with addWidget expand automatically: adding a spot of a widget type divides it again
 * with that widget's description. Spots are kept in creation order, and that order decides which
 * spot under the mouse wins and the order the handler sees them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;

using OTK3._main;
using OTK3.basic;

namespace OTK3.layout
{
    /// <summary>
    /// A registered sub-layout: dir "H" splits horizontally, anything else vertically, using the
    /// layout description text.
    /// </summary>
    struct widget
    {
        public string dir;
        public string layout;

        public widget(string dir, string layout)
        {
            this.dir = dir;
            this.layout = layout;
        }
    }

    class Layout
    {

        /// <summary>
        /// All named spots in creation order; spots with an empty name are laid out but never
        /// stored.
        /// </summary>
        public List<Hotspot> spots = new List<Hotspot>();
        /// <summary>
        /// Keyed by unique name (parent unique name, underscore, own name); Dictionary.Add throws
        /// if two spots share one between clear calls.
        /// </summary>
        private Dictionary<string, Hotspot> spotByUniqueName = new Dictionary<string, Hotspot>();
        /// <summary>
        /// Plain-name lookup where the last spot added under a name wins.
        /// </summary>
        private Dictionary<string, Hotspot> byName = new Dictionary<string, Hotspot>(); // deprecated
        private Rect viewport = new Rect(0, 0, 100, 100);
        /// <summary>
        /// Unique name of the spot that took the last click, kept across frames until the next
        /// click.
        /// </summary>
        public string focus = "";
        public string widgetName = "";
        public string widgetType = "";
        public Dictionary<string, widget> widgets = new Dictionary<string, widget>();
        public float focusVal = 0;


        public delegate void Handler(Hotspot spot);
        /// <summary>
        /// Length of one '-' unit in a layout description.
        /// </summary>
        public float fixSize = 24;
        private bool globalUp = false;
        private bool lastMB = false;

        public Layout(float fixSize = 24)
        {
            this.fixSize = fixSize;
        }

        public void addWidget(string type, string dir, string layout)
        {
            if (!widgets.ContainsKey(type))
                widgets.Add(type, new widget(dir, layout));
            else widgets[type] = new widget(dir, layout);
        }

        /// <summary>
        /// Runs once per frame after the layout is built. A click clears focus and gives it to the
        /// clicked spot. Otherwise the spot named in focus keeps receiving down, focus and release
        /// flags while the button is held, which allows dragging outside it. The last spot in list
        /// order under the mouse is the over spot, so children added after parents win. When active
        /// is false, spots are still reset and the handler still runs, but no spot gets over, click
        /// or drag flags.
        /// </summary>
        public void processSurface(InputData input, Handler handler = null, bool active = true)
        {
            bool modal = input.mClick;
            // True only on the frame the mouse button goes from down to up.
            globalUp = lastMB && !input.mDown;
            lastMB = input.mDown;

            if (modal)
                focus = "";

            Hotspot focusSpot = null;
            Hotspot overSpot = null;
            spotByUniqueName.TryGetValue(focus, out focusSpot);
            for (int i = 0; i < spots.Count; i++)
            {
                var s = spots[i];
                s.reset();
                s.input = input;
                // Spots without a type are skipped for hit tests but still passed to the handler.
                if (s.name != "" && s.type != "")
                {
                    s.caption = s.name;
                    Rect r = s.clippedBy;
                    s.area = r.containsPoint(input.mpos.X, input.mpos.Y);
                    if (s.area)
                    {
                        overSpot = s;
                        if (modal)
                            focusSpot = s;
                    }
                }
            }
            if (!active)
            {
                overSpot = null;
                focusSpot = null;
            }

            if (overSpot != null)
            {
                if (!input.mDown)
                    overSpot.over = true;
                // While dragging over another spot, that spot gets the focused spot's unique name
                // in dragOver; on release it also gets dropped.
                if (input.mDown && focus != overSpot.uname)
                    overSpot.dragOver = focus;
                if (globalUp && focus != overSpot.uname)
                {
                    overSpot.dragOver = focus;
                    overSpot.dropped = true;
                }
            }

            if (focusSpot != null)
            {
                focusSpot.click = modal;
                if (input.mDown)
                {
                    focus = focusSpot.uname;
                    focusSpot.down = true;
                }
                focusSpot.focus = input.focus;
                focusSpot.globalUp = globalUp;
            }

            if (handler != null)
            {
                for (int i = 0; i < spots.Count; i++)
                    handler(spots[i]);
            }

        }

        public void clear(Rect viewport)
        {
            spots.Clear();
            spotByUniqueName.Clear();
            byName.Clear();
            this.viewport = viewport; 

        }

        /// <summary>
        /// Registers the spot under both names and, if its type is a registered widget, divides it
        /// with the widget's layout. widgetName and widgetType are swapped in for the duration so
        /// every child records the enclosing widget, then restored for the caller.
        /// </summary>
        public void addHotspot(string name, string uname, Hotspot parent, string type, int id, float x, float y, float width, float height, Rect clippedBy)
        {
            Hotspot s = new Hotspot(name, type, x, y, width, height, clippedBy);
            s.id = id;
            s.parent = parent;
            s.uname = uname;
            s.widgetName = widgetName;
            s.widgetType = widgetType;
            if (s.name != "")
            {
                spots.Add(s);
                spotByUniqueName.Add(uname, s);
                if (!byName.ContainsKey(name))
                    byName.Add(name, s);
                else byName[name] = s;

                if (widgets.ContainsKey(type))
                {
                    string oldName = widgetName;
                    string oldType = widgetType;

                    widgetName = name;
                    widgetType = type;
                    if (widgets[type].dir == "H") 
                        divideH(name, widgets[type].layout, 0, 0, 0);
                    
                    else divideV(name, widgets[type].layout, 0, 0, 0);
                    widgetName = oldName;
                    widgetType = oldType;
                }
            }
        }

        /// <summary>
        /// Falls back to the whole viewport for an unknown name.
        /// </summary>
        public Rect getRect(string uname)
        {
            Hotspot spot;
            if (spotByUniqueName.TryGetValue(uname,out spot))
            {
                return spot.rect;
            }
            return viewport;
        }

        public bool exists(string name)
        {
            return byName.ContainsKey(name);
        }

        public bool tryGetSpot(string name, out Hotspot spot)
        {
            return byName.TryGetValue(name, out spot);
        }

        public float divideH(string parent, string spots, float inset = 0, float offX = 0, float offY = 0)
        {
            return dividePlain(parent, "h", spots.Split('|'), "", inset, offX, offY);
        }

        public float divideV(string parent, string spots, float inset = 0, float offX = 0, float offY = 0)
        {
            return dividePlain(parent, "v", spots.Split('|'), "", inset, offX, offY);
        }

        /// <summary>
        /// Splits the parent rectangle into stacked children described as "name*count:type" joined
        /// by '|'. Marker characters anywhere in an entry set its size: each '-' adds fixSize, each
        /// '.' one flex share, each '#' one cross-axis length, each ' one pixel; an entry with none
        /// is one flex share. A count makes copies named name0, name1, ... whose ids are the copy
        /// index; a count of 0 or unparsable creates none. Example, vertical, height 248, fixSize
        /// 24, "a--|b.|c...": fixed 48, flex unit 50, sizes 48, 50, 150. Returns the total length
        /// used, or -1 when a named parent is missing.
        /// </summary>
        private float dividePlain(string parent, string orientation, string[] arr, string index, float inset, float offX, float offY)
        {
            Hotspot parentSpot = null;
            // The parent is looked up by unique name first, then by plain name; an empty parent
            // means the viewport.
            spotByUniqueName.TryGetValue(parent, out parentSpot);
            if (parentSpot == null)
                byName.TryGetValue(parent, out parentSpot);
            if (parent != "" && parentSpot == null)
            {
                return -1;
            }

            Rect r = parentSpot == null ? viewport.clone() : parentSpot.rect.clone();
            r.inflate(-inset, -inset);

            float h = 0; //total fixed size
            float f = 0; //total flex value
            float pix = 0; //total device pixels
            float dp = 0; //total dpis
            // For vertical stacking, '#' units equal the width, giving square cells; for
            // horizontal, the height.
            float dpiSize = (orientation == "v" ? r.Width : r.Height);
            List<Proto> list = new List<Proto>();
            for (int i = 0; i < arr.Length; i++)
            {
                string[] box;
                string name = arr[i];
                box = name.Split('-'); //fixed size
                int _h = box.Length - 1;
                name = string.Join("", box);
                box = name.Split('#'); //device pixels
                int _pix = box.Length - 1;
                name = string.Join("", box);
                box = name.Split('.'); //flex
                int _f = box.Length - 1;
                name = string.Join("", box);
                box = name.Split('\''); //dpi
                int _dp = box.Length - 1;
                name = string.Join("", box);
                box = name.Split(':');
                string[] dupcount = box[0].Split('*');
                name = dupcount[0];
                int num = 1;
                if (dupcount.Length > 1)
                    int.TryParse(dupcount[1], out num);
                if (_h == 0 && _f == 0 && _pix == 0 && _dp == 0)
                    _f = 1;
                for (int k = 0; k < num; k++)
                {
                    Proto p = new Proto();
                    p.parent = parentSpot;
                    p.name = name + (num > 1 ? k + "" : "");
                    p.id = index;
                    p.id2 = k;
                    p.type = box.Length > 1 ? box[1] : "";
                    p.fix = _h;
                    p.flex = _f;
                    // The ' count goes to dp and the '#' count goes to pix, matching the size
                    // formula below.
                    p.dp = _dp;
                    p.pix = _pix;
                    list.Add(p);

                    h += _h;
                    f += _f;
                    pix += _pix;
                    dp += _dp;
                }
            }

            float fset = 1;
            float flx = (orientation == "h" ? r.Width : r.Height); //flex space the flexes should fill up
            // Flex units share what fixed, pixel and cross-axis sizes leave; with no flex entries
            // this is 0.
            float onef = f > 0 ? (flx - (h * fixSize + dp * fset + pix * dpiSize)) / f : 0;

            float csize = 0;
            for (int i = 0; i < list.Count; i++)
            {
                Proto p = list[i];
                float size = p.fix * fixSize + p.flex * onef + p.dp * fset + p.pix * dpiSize;
                // A child whose size comes out as 0 still gets one fixSize, so it stays visible.
                if (size == 0) size = fixSize;
                string qname = p.name;
                if (p.parent != null)
                    qname = p.parent.uname + "_" + qname;
                if (orientation == "h")
                    addHotspot(p.name, qname, p.parent, p.type, p.id2, r.X + csize + offX, r.Y + offY, size, r.Height, r);

                if (orientation == "v")
                    addHotspot(p.name, qname, p.parent, p.type, p.id2, r.X + offX, r.Y + csize + offY, r.Width, size, r);
                csize += size;
            }
            if (parentSpot != null)
            {
                if (orientation == "h") parentSpot.contentRect = new Rect(r.X + offX, r.Y + offY, csize, r.Height);
                if (orientation == "v") parentSpot.contentRect = new Rect(r.X + offX, r.Y + offY, r.Width, csize);
            }
            return csize;
        }
        }
}
