/*
 * Holds the shared base class for the commander screens and two text-only panels built on it. Each
 * panel rebuilds its layout every frame, runs processSurface without a callback, and then scans
 * layout.spots for the "info" label to fill its caption from the commander's data. guiLocalSystem
 * shows the current star system, or "n.a." when there is none, and guiShipSystems shows the
 * commander, credits and ship state.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.math;
using OTK3.mesh;
using OTK3.move;
using OTK3.sdf;
using OTK3.shader;
using System;
using System.Linq;
using System.Reflection.Emit;
using Vector3 = OpenTK.Vector3;
using Vector4 = OpenTK.Vector4;

namespace OTK3._apps.elite
{
    class GuiSubSystem : basic.App
    {
        /// <summary>
        /// Every screen builds its panels on this layout; the argument 24 is passed the same way to
        /// all of them.
        /// </summary>
        public Layout layout = new Layout(24);
    }

    class guiLocalSystem : GuiSubSystem
    {
        public datCommander commander;
        public guiLocalSystem(datCommander commander)
        {
            this.commander = commander;
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            layout.clear(viewport);
            layout.divideH("", "a:frame.|b:frame...", 40, 0, 0);

            layout.divideV("b", "info:label.|c---", 10, 0, 0);

            layout.divideH("c", "prev:button.|next:button.", 10, 0, 0);

            // With no callback, hotspots are handled by the loop below, after the layout has
            // created them.
            layout.processSurface(input, null);

            for (int i = 0; i < layout.spots.Count; i++)
            {
                Hotspot spot = layout.spots[i];
                if (spot.name == "info")
                {
                    spot.textStyle = "h3";
                    string text;
                    // commander.system may be null, for example when no system is current, so the
                    // panel falls back to "n.a.".
                    if (commander.system != null)
                    {
                        datSystem sys = commander.system;
                        text = "\n[h1b]System: " + sys.getName();
                        // The size is scaled by 13927000 and truncated to a whole number before it
                        // is shown in km.
                        text += "\n[]" + "size: " + ((int)((sys.size * 13927000))).ToString() + " km";
                        text += "\n[]" + "temperature: " + ((int)(sys.temp)).ToString() + " K";
                    }
                    else
                    {
                        text = "n.a.";
                    }
                    spot.caption = text;
                    spot.textWrap = true;
                }
            }
        }
    }

    class guiShipSystems : GuiSubSystem
    {
        datCommander commander;

        public guiShipSystems(datCommander commander)
        {
            this.commander = commander;
            string b = "abc\ndef";
            Console.WriteLine(b);
            Console.WriteLine();
            // Prints a short two-line string before and after trimText to the console; the panel
            // itself does not use it.
            b = guiRenderer.trimText(b, 10, 10, "left", true);

            Console.WriteLine(b);
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            layout.clear(viewport);
            layout.divideH("", "a:frame.|b:frame..|c:frame.", 40, 0, 0);

            layout.divideV("b", "info:label.", 10, 0, 0);

            layout.processSurface(input, null);

            for (int i = 0; i < layout.spots.Count; i++)
            {
                Hotspot spot = layout.spots[i];
                if (spot.name == "info")
                {
                    spot.textStyle = "h3";
                    string text = "\n[h1b]Commander " + commander.name + "\n[]";
                    text += "State: " + commander.state + "\n";
                    text += "Credits: " + commander.credits.ToString() + "\n";
                    text += "\n\n[h1b]" + commander.ship.name + "\n[]";
                    // Equipment entries are joined one per line under the heading.
                    text += "\n[h2]Equipment:\n[]" + string.Join("\n",commander.ship.equipment);
                    text += "\n\nFuel: " + commander.ship.fuel.ToString() + "\n";
                    text += "Integrity: " + commander.ship.integrity.ToString() + "\n";
                    text += "\n\n[h2]Target: \n[]" + commander.ship.target + "\n";
                    spot.caption = text;
                    spot.textWrap = true;
                }
            }
        }
    }
}
