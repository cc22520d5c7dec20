/*
 * Lays out sprites by cutting a parent sprite at positions given in a design space, then
 * stretching the result to the parent's display rectangle. Each sprite keeps a pickRect in design
 * coordinates and a displayRect for on-screen placement. The sheet starts with one root sprite
 * with an empty name covering the given size. distH and distV add children of a named sprite, and
 * resize replaces everything with a new root, so the distributions must be run again after it.
 */
using System;
using System.Collections.Generic;
using OpenTK;

using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OTK3._main;

namespace OTK3.layout
{
    class SSprite
    {
        public string name;
        public bool visible;
        public Rect pickRect;
        public Rect displayRect;
        public string parent;
        public bool horizontal;
        public float flexNum;

        public SSprite(string name, string parent, float x, float y, float w, float h)
        {
            this.name = name;
            this.parent = parent;
            pickRect = new Rect(x, y, w, h);
            displayRect = pickRect.clone();
            
        }

        public SSprite(string name, string parent, Rect rect)
        {
            this.name = name;
            this.parent = parent;
            pickRect = rect.clone();
            displayRect = pickRect.clone();
        }
    }


    /// <summary>
    /// Sprites are stored in one flat list and found by name, with parent links held as names.
    /// </summary>
    class SpriteSheet
    {
        public List<SSprite> sprites = new List<SSprite>();

        public SpriteSheet(float w, float h)
        {
            SSprite s = new SSprite("", "#", 0, 0, w, h);
            sprites.Add(s);
        }

        public void resize(Rect viewport, float scale)
        {
            sprites.Clear();
            // The root's design and display rectangles are the viewport divided by scale.
            SSprite s = new SSprite("", "#", new Rect(viewport.X / scale, viewport.Y / scale, viewport.Width / scale, viewport.Height / scale));
            sprites.Add(s);
        }

        public void distH(string parent, string spots)
        {
            distPlain(parent, "h", spots.Split('|'));
        }

        public void distV(string parent, string spots)
        {
            distPlain(parent, "v", spots.Split('|'));
        }

        /// <summary>
        /// Each entry is "name@end", where end is the absolute coordinate at which the piece ends
        /// in design space. Trailing dots give flex priority, so positions are whole numbers, and a
        /// "!" before the name marks it visible. Fixed pieces keep their design size and flex
        /// pieces share the rest of the parent's display size by priority. Example: parent design X
        /// 0 width 100, display width 200, "a@20|b@80.|c@100": a and c are fixed at 20 and b gets
        /// 200 - 40 = 160, ending at 0, 20, 180. Nothing is added if the parent name is not found.
        /// </summary>
        void distPlain(string parent, string orientation, string[] spots)
        {
            float byPriority = 0;
            float csize = 0; //current size
            float defSize = 0; //total static size
            float prioSum = 0; //total priorities
            int parentIndex = -1;
            for (int i = 0; i < sprites.Count; i++)
            {
                var s = sprites[i];
                // When several sprites share the parent name, the last one found is used.
                if (s.name == parent)
                    parentIndex = i;
            }
            if (parentIndex > -1)
            {
                var p = sprites[parentIndex];
                csize = orientation == "h" ? p.pickRect.X : p.pickRect.Y;
                List<SSprite> list = new List<SSprite>();
                for (int i = 0; i < spots.Length; i++)
                {
                    string[] box = spots[i].Split('@');
                    string cname = box[0];
                    var con = box[1].Split('.');
                    float cpos = float.Parse(con[0]);
                    bool isFlex = con.Length > 1;
                    int pnum = con.Length - 1;
                    con = (box[0].Split('!'));
                    bool vis = con.Length > 1;
                    if(vis)
                        cname = con[1];
                    // Each piece runs from the previous end (starting at the parent's design edge)
                    // to its own end.
                    float dif = cpos - csize;
                    SSprite s;
                    if(orientation == "h")
                        s = new SSprite(cname, parent, csize, p.pickRect.Y, dif, p.pickRect.Height);
                    else
                        s = new SSprite(cname, parent, p.pickRect.X, csize, p.pickRect.Width, dif);
                    s.visible = vis;
                    if (isFlex)
                    {
                        byPriority += dif;
                        s.flexNum = pnum;
                        prioSum += s.flexNum;
                    }
                    else defSize += dif;
                    list.Add(s);
                    csize = cpos;
                }

                // If no entry is flex, every size below comes from the design size, so this
                // division's result is not used.
                byPriority = ((orientation == "h" ? p.displayRect.Width - defSize : p.displayRect.Height - defSize) / prioSum);
                csize = orientation == "h" ? p.displayRect.X : p.displayRect.Y;
                for (int i = 0; i < list.Count; i++)
                {
                    SSprite v = list[i];
                    Rect r;
                    float size = (v.flexNum * byPriority);
                    if (v.flexNum == 0) size = orientation == "h" ? v.pickRect.Width : v.pickRect.Height;

                    if (orientation == "h")
                        r = new Rect(csize, p.displayRect.Y, size, p.displayRect.Height);
                    else
                        r = new Rect(p.displayRect.X, csize, p.displayRect.Width, size);
                    v.displayRect.copyFrom(r);
                    sprites.Add(v);
                    csize += size;
                }
            }
        }
    }
}
