using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;

using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OTK3._main;
using OTK3.basic;

namespace OTK3.layout
{
    /// <summary>
    /// Holds one rectangular UI element. Layout rebuilds its per-frame flags and calls a handler
    /// with it. Fields fall into fixed data set at creation (rect, name, type, id, parent),
    /// per-frame input state filled in by Layout.processSurface (area, over, down, click, focus,
    /// globalUp, dragOver, dropped), and values the handler sets for drawing (caption, renderType,
    /// check, greyed, valueX, valueY, knobHeight). The helper methods each take the caller's
    /// current value, change it from this frame's input, set the drawing fields and return the new
    /// value, so the caller keeps the state between frames.
    /// </summary>
    class Hotspot //NOTE: this is purely subjective and temporary. Anything reliant on this is ok to ditch this implementation
    {
        public Hotspot parent;
        public Rect rect;
        /// <summary>
        /// Set by Layout.dividePlain to the total extent of the children laid out inside this spot.
        /// </summary>
        public Rect contentRect;
        public bool textWrap;
        public bool area;
        public bool globalUp;
        public bool over;
        public bool enter; // not ready
        public bool down;
        public bool click;
        public bool check;
        public bool focus;
        public bool greyed;
        public bool dropped;
        public float valueX;
        public float valueY;
        public int id;
        public string widgetName = "";
        public string widgetType = "";
        public string name = "";
        public string uname = "";
        public string caption = "";
        public string textAlign = "";
        public string textStyle = "";
        public string type = "";
        public string dragOver = "";
        public string renderType = "";
        /// <summary>
        /// This spot's rectangle clipped by the parent area, used by Layout for mouse hit tests.
        /// </summary>
        public Rect clippedBy;
        public float knobHeight;
        public InputData input;
        /// <summary>
        /// Signature for a custom draw callback; reset clears it every frame, so a handler must set
        /// it again each frame.
        /// </summary>
        public delegate void Handler(GuiRenderer renderer, Hotspot spot);
        public Handler customRender;

        public Hotspot(string name, string type, float x, float y, float w, float h, Rect clippedBy)
        {
            rect = new Rect(x, y, w, h);
            this.clippedBy = rect.clipBy(clippedBy);
            this.name = name;
            this.type = type;
            
        }

        /// <summary>
        /// Clears the input flags, drag name, draw type, slider values and custom render before
        /// each frame's hit test; caption, greyed and focus are left alone.
        /// </summary>
        public void reset()
        {
            area = over = down = click = check = globalUp = dropped = false;
            dragOver = "";
            renderType = type;
            valueX = valueY = 0;
            customRender = null;
        }

        public string parentType()
        {
            if (parent == null)
                return "";
            return parent.type;
        }

        public string parentName()
        {
            if (parent == null)
                return "";
            return parent.name;

        }

        /// <summary>
        /// Gives "name:type" of the parent when there is one, otherwise of this spot.
        /// </summary>
        public string widget { get { return parent == null ? (name + ":" + type) : (parent.name + ":" + parent.type); } }

        public void setCaption(string txt, string align = "center", bool multiline = false)
        {
            caption = txt;
            textAlign = align;
            textWrap = multiline;
        }

        // OPTION BUTTONS

        public IEquatable<T> option<T>(IEquatable<T> currentValue, IEquatable<T> newValue, string type = "button")
        {
            if (click)
                currentValue = newValue;
            // This compares values through Equals, so equal boxed value types match even when
            // they are different instances.
            if (object.Equals(newValue, currentValue))
                check = true;
            renderType = type;
            return currentValue;
        }

        /// <summary>
        /// Radio-style choice keyed by this spot's name: clicking stores the name, and the spot is
        /// checked while the stored value equals it.
        /// </summary>
        public string option(string currentValue, string type = "button")
        {
            if (click)
                currentValue = name;
            if (name == currentValue)
                check = true;
            renderType = type;
            return currentValue;
        }

        public string option(string currentValue, string newValue, string type = "button")
        {
            if (click)
                currentValue = newValue;
            if (newValue == currentValue)
                check = true;
            renderType = type;
            return currentValue;
        }

        /// <summary>
        /// Same as the name version but keyed by id, as used for list rows whose id is their index.
        /// </summary>
        public int option(int currentValue, string type = "button")
        {
            if (click)
                currentValue = id;
            if (id == currentValue)
                check = true;
            renderType = type;
            return currentValue;
        }

        public int option(int currentValue, int newValue, string type = "button")
        {
            if (click)
                currentValue = newValue;
            if (newValue == currentValue)
                check = true;
            renderType = type;
            return currentValue;
        }

        /// <summary>
        /// Flips the value on click and shows it through check.
        /// </summary>
        public bool checkbox(bool c, string type = "button")
        {
            if (click)
                c = !c;
            check = c;
            renderType = type;
            return c;
        }

        // VALUE MODIFIERS

        public float hSlider(float v, float min, float max, string caption = null, int steps = 0)
        {
            if (caption == null) caption = name;
            v = (v - min) / (max - min);
            if (down)
                v += input.mSpeed.X / (rect.Width - rect.Height);
            v = Math.Min(1, Math.Max(0, v));
            float stepv = (float)Math.Round(v * (steps - 1)) / (steps - 1);
            if (steps > 0)
            {
                valueX = stepv;
            }
            else
            {
                valueX = v;
            }
            if (caption != null) this.caption = caption;
            if (steps > 0 && globalUp) v = stepv;
            return v * (max - min) + min;
        }

        public float vSlider(float v, float min, float max, string caption = "", int steps = 0)
        {
            v = (v - min) / (max - min);
            if (down)
                v += input.mSpeed.Y / (rect.Height - rect.Width);
            v = Math.Min(1, Math.Max(0, v));
            float stepv = (float)Math.Round(v * (steps - 1)) / (steps - 1);
            if (steps > 0)
            {
                valueY = stepv;
            }
            else
            {
                valueY = v;
            }
            if (caption != null) this.caption = caption;
            if (steps > 0 && globalUp) v = stepv;
            return v * (max - min) + min;
        }

        public float vScroll(float v, float min, float max)
        {
            // max is the visible fraction of the content, so the knob takes 1 - max of the track.
            // Example: max 0.25 and height 200 gives a knob of 0.75 and 50 pixels of travel; a max
            // of 0 or less returns 0.
            if (max <= 0) return 0;
            float knob = 1 - max;
            v = (v - min) / (max - min);
            if (down)
                v += input.mSpeed.Y / (rect.Height - (rect.Height * knob));
            v = Math.Min(1, Math.Max(0, v));
            valueY = v;
            knobHeight = knob;
            return v * (max - min) + min;
        }

        public string textBox(TextEdit box, float inset = 8)
        {
            return box.update(this.rect.inflated(-inset, -inset), input, focus);
        }

        /// <summary>
        /// Appends key codes 32 to 231 and treats code 10 as deleting the last character; only a
        /// focused spot edits or shows the caret, which switches every half second of input.time.
        /// </summary>
        public string edit(string inputLine)
        {
            string caret = "";
            if (focus)
            {
                char key = input.key;
                if (key >= 32 && key <= 231) inputLine += key;
                if (key == 10 && inputLine.Length > 0) inputLine = inputLine.Substring(0, inputLine.Length - 1);
                //add caret
                caret = input.time % 1.0 < 0.5 ? "_" : " ";
            }
            caption = inputLine + caret;
            return inputLine;
        }

        /// <summary>
        /// Moves the dragged item (the spot named in dragOver, of the same type) to this spot's
        /// index by adjacent swaps, shifting the items in between. Example: dragging id 1 onto id 4
        /// swaps 1-2, 2-3, 3-4, so the item ends at index 4 and the others move up one; dragging 4
        /// onto 1 does the reverse. Returns true when a move was handled, and hands focus to this
        /// spot's name.
        /// </summary>
        public bool dragList<T>(List<T> list, Layout layout)
        {
            Hotspot spot;
            if (layout.tryGetSpot(dragOver, out spot) && spot.type == type)
            {
                layout.focus = name;
                int dif = id - spot.id;
                if (dif < 0)
                    for (int i = spot.id; i > id; i--)
                    {
                        T swap = list[i];
                        list[i] = list[i - 1];
                        list[i - 1] = swap;
                    }
                if (dif > 0)
                    for (int i = spot.id; i < id; i++)
                    {
                        T swap = list[i];
                        list[i] = list[i + 1];
                        list[i + 1] = swap;
                    }
                return true;
            }
            return false;
        }
    }
}
