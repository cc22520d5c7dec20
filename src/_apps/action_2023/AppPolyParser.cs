/*
 * Parses a space-separated turtle command string into polygons and draws them as lines. parse
 * splits the text, gathers the tokens after each command name and hands the command and its tokens
 * to doCommand when the next command name or the end is reached. doCommand moves the shared turtle
 * position and appends it to the open polygon. POLY stores the previous polygon in the list and
 * opens a new one at the turtle.
 */
using OpenTK;
using OpenTK.Input;
using System;
using System.Collections.Generic;
using OTK3._main;
using OTK3.basic;
using OTK3.io;
using OTK3.layout;
using OTK3.math;
using OTK3.move;
using OTK3._apps.animate;

using OTK3.mesh;

namespace OTK3._apps.action_2023 {
    class AppPolyParser : App {

        /// <summary>
        /// Current pen position, with W kept at 1; each vertex receives its value at the moment it
        /// is added.
        /// </summary>
        public Vector4 turtle;

        List<Polygon> polygons = new List<Polygon>();
        Polygon poly;

        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        View3D view = new View3D(-40, 0.01f, 10000);

        /// <summary>
        /// Tokens treated as command names; every other token is an argument of the preceding
        /// command.
        /// </summary>
        List<string> cmdList = new List<string>() { "POLY", 
            "UP", "RT", "DN", "LT", "GD", // line
            "GO", // turtle goto relative
            "POS" // turtle absolute
        };

        public AppPolyParser() {
            title = "editor";

            turtle = new Vector4(0, 0, 0, 1);

            string str = "";

            // Moves to (-3,0) and draws (-3,0), (-3,-2), (-1,-2), (-1,0), since UP lowers Y and DN
            // raises it.
            str += "GO -3 0 POLY UP 2 RT 2 DN 2 ";
            // Starts at (-1,0) + (1,0) = (0,0); GD 2 -1 then moves from (2,-2) to (4,-1).
            str += "GO 1 0 POLY UP 2 RT 2 GD 2 -1 DN 1 ";
            // POS sets (0,1) absolutely, giving the rectangle (0,1), (4,1), (4,3), (0,3), (0,1).
            str += "POS 0 1 POLY RT 4 DN 2 LT 4 UP 2 ";

            parse(str);
        }

        /// <summary>
        /// Tokens before the first command go with currentCommand "" and are dropped by the default
        /// case. The trailing space yields an empty last token that lands in the last buffer but is
        /// never read, since commands read only buffer[0] and buffer[1].
        /// </summary>
        private void parse(string str) {
            string[] parts = str.Split(' ');

            List<string> buffer = new List<string>();

            string currentCommand = "";

            foreach(string part in parts) {
                // work through str, until a string contains the command name
                // save the following data to a new list

                // if the part is a command, execute the old command, then copy this command
                if (cmdList.Contains(part)) {

                    doCommand(currentCommand, buffer);
                    buffer.Clear();
                    currentCommand = part;
                    continue;
                }

                // if the part is not a command, add it to command buffer
                buffer.Add(part);
            }

            // don't forget the last one
            doCommand(currentCommand, buffer);

            // The last polygon is still open after the final command and would otherwise never
            // reach the list.
            if (poly is not null) {
                polygons.Add(poly);
            }
        }

        /// <summary>
        /// A missing or non-numeric argument makes the buffer index or float.Parse throw.
        /// </summary>
        private void doCommand(string cmd, List<string> buffer) {

            Console.WriteLine(cmd + " " + buffer.Count);

            switch (cmd) {
                case "POLY":
                    if (poly is not null) {
                        polygons.Add(poly);
                    }
                    // Each polygon starts at the current turtle position.
                    poly = new Polygon(Array.Empty<Vector4>());
                    poly.Add(turtle);
                    break;
                case "UP":
                    turtle.Y -= float.Parse(buffer[0]);
                    if (poly is not null) {
                        poly.Add(turtle);
                    }
                    break;
                case "RT":
                    turtle.X += float.Parse(buffer[0]);
                    if (poly is not null) {
                        poly.Add(turtle);
                    }
                    break;
                case "DN":
                    turtle.Y += float.Parse(buffer[0]);
                    if (poly is not null) {
                        poly.Add(turtle);
                    }
                    break;
                case "LT":
                    turtle.X -= float.Parse(buffer[0]);
                    if (poly is not null) {
                        poly.Add(turtle);
                    }
                    break;
                case "GD":
                    // Diagonal move whose Y argument is negated to match UP and DN, so GD 2 -1
                    // adds (2, 1).
                    turtle.Xy += new Vector2(float.Parse(buffer[0]), -float.Parse(buffer[1]));
                    if (poly is not null) {
                        poly.Add(turtle);
                    }
                    break;
                // GO moves relative and POS sets the position absolutely; neither adds a vertex.
                case "GO":

                    turtle.Xy += new Vector2(float.Parse(buffer[0]), float.Parse(buffer[1]));

                    Console.WriteLine(turtle);
                    break;

                case "POS":

                    turtle.Xy = new Vector2(float.Parse(buffer[0]), float.Parse(buffer[1]));

                    Console.WriteLine(turtle);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The polygons are fixed after the constructor, yet the line layer is rebuilt from them
        /// every frame.
        /// </summary>
        public override void mainloop(Rect viewport, InputData input){
            view.resize(viewport);
            redraw();
        }


        void redraw() {
            gfxLines.clear();
            foreach (var p in polygons) {
                gfxLines.drawLines(p.verts, true);
            }
        }

        public override void render(HWRenderer renderer){
            renderer.clearScreen(0.2f);
            renderer.setViewport(view);
            gfxLines.renderTo(renderer);
        }
    }
}
