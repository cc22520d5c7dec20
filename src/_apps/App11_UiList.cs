/*
 * Tests layer blending: it keeps a fixed stack of ten textured layers, each with a blend mode and
 * a visibility flag, and draws them as full quads into a 3D view using a custom fragment shader.
 * Each frame, mainloop rebuilds an immediate-mode layout: a left panel of mode buttons, a colour
 * widget and a group checkbox, then a scrolling layer list, its scrollbar and the main view. It
 * then expands the composite "rgb" and "lay" spots into child spots and runs input through
 * processSurface. Finally it reads every spot back to change layer and colour state. render clears
 * with bgCol, draws the GUI, then draws each visible layer in list order with the blend function
 * and shader "neutral" colour that its mode selects. The layer list is shown reversed: spot id 0
 * maps to the last layer, so the layer drawn on top is listed first.
 */
using OpenTK;

using OpenTK.Input;
using OTK3.basic;
using OTK3.layout;
using OTK3._main;
using System.Collections.Generic;
using System;
namespace OTK3._apps
{
    /// <summary>
    /// One entry of the blend stack: a texture loaded from file in the constructor, a mode string
    /// that must match a case in render, a visibility flag, an indent level that marks it as a
    /// child row, and an editName flag that turns its name button into a text field.
    /// </summary>
    internal class DummyLayer
    {
        public HWTexture tex;
        public string mode;
        public string name;
        /// <summary>
        /// Starts true, so every layer is drawn until its eye checkbox clears it.
        /// </summary>
        public bool visible = true;
        /// <summary>
        /// Only 0 and 1 get a row layout in layWidget, and the group checkbox only ever writes 0 or
        /// 1.
        /// </summary>
        public int indent;
        public bool editName;

        public DummyLayer(int indent, string name, string filename, string mode)
        {
            this.indent = indent;
            this.name = name;
            tex = new HWTexture(filename, 4, false);
            this.mode = mode;
        }
    }


    class App11_UiList : App
    {
        View3D screenView = new View3D(90, 0.01f, 10000);
        System3D cam = new System3D(0, 0, -10);
        HWLayer gfx = new HWLayer(FillMode.Faces);

        List<DummyLayer> layers = new List<DummyLayer>();
        int selLay;
        int selTag;
        float offsetl1;
        float maxl1;

        float offsetl2;
        float maxl2;
        bool filter;

        Dictionary<string, bool> tagged = new Dictionary<string, bool>();

        Vector4 fgCol = new Vector4(1, 1, 1, 1);
        /// <summary>
        /// Screen clear colour used in render. It is edited by the red, green and blue sliders of
        /// the "bg" rgb widget; only X, Y and Z are written, so alpha stays 1.
        /// </summary>
        Vector4 bgCol = new Vector4(0.15f, 0.2f, 0.25f, 1f);

        Layout layout = new Layout();
        /// <summary>
        /// Holds an index into layers, not a list row. The mode buttons and the group checkbox act
        /// on this layer, and the name buttons select it as a radio group.
        /// </summary>
        int currentLayer = 0;
        float listOffset1 = 0;
        /// <summary>
        /// Pixel scroll offset of the layer list. It is passed negated to divideV so the rows move
        /// up as it grows, and it is set from the s3 scrollbar.
        /// </summary>
        float listOffset3 = 0;

        public App11_UiList()
        {
            // Records one textured quad once; render only swaps the texture, blend and uniform per
            // layer and redraws this same geometry.
            gfx.clear();
            gfx.shader = getBlendModeShader();
            gfx.drawTexQuad(10, 10);

            // Layers are added bottom to top: index 0 is drawn first and the last entry ends up on
            // top.
            layers.Add(new DummyLayer(0, "checker", paths.ress + "blend/checker.png", "normal"));
            layers.Add(new DummyLayer(0, "mask0", paths.ress + "blend/mask0.png", "normal"));
            layers.Add(new DummyLayer(1, "sky0", paths.ress + "blend/sky0.png", "add"));
            layers.Add(new DummyLayer(1, "sun0", paths.ress + "blend/sun0.png", "add"));
            layers.Add(new DummyLayer(1, "albedo0", paths.ress + "blend/albedo0.png", "multiply"));

            layers.Add(new DummyLayer(0, "mask1", paths.ress + "blend/mask1.png", "normal"));
            layers.Add(new DummyLayer(1, "sky1", paths.ress + "blend/sky1.png", "add"));
            layers.Add(new DummyLayer(1, "sun1", paths.ress + "blend/sun1.png", "add"));
            layers.Add(new DummyLayer(1, "albedo1", paths.ress + "blend/albedo1.png", "multiply"));
            layers.Add(new DummyLayer(0, "hello", paths.ress + "blend/hello.png", "screen"));

            // Prints the stack top first, with one dash per indent level. With ten layers, i=0
            // prints layers[9] as "0 hello" and i=1 prints layers[8] as "1 -albedo1".
            for (int i = 0; i < layers.Count; i++)
            {
                int layNum = layers.Count - i - 1;
                DummyLayer lay = layers[layNum];
                string s = ""; s = s.PadLeft(lay.indent, '-');
                Console.WriteLine(i.ToString() + " " + s + lay.name);
            }
        }

        /// <summary>
        /// Splits the widget spot into a preview frame and a sliders area, then splits the sliders
        /// area into red, green and blue horizontal sliders. The slider names are shared by every
        /// rgb widget; mainloop tells them apart by the widgetName that is in force while this
        /// runs.
        /// </summary>
        private void rgbWidget(Hotspot spot)
        {
            layout.divideH(spot.name, "prev:frame#|sliders.");
            layout.divideV("sliders", "red:hSlider.|" +
                "green:hSlider.|" +
                "blue:hSlider.");
        }
        /// <summary>
        /// Maps the row id to a layer in reverse; with ten layers, id 0 gives layers[9]. Top-level
        /// rows get a "clp" button, an eye and a name. Indent-1 rows replace "clp" with an unnamed
        /// spacer, so the eye and name shift right. Any other indent leaves the row unsplit.
        /// </summary>
        private void layWidget(Hotspot spot)
        {
            DummyLayer lay = layers[layers.Count - spot.id - 1];
            if (lay.indent == 0)
            {
                layout.divideH(spot.name, "clp:button#|" +
                         "eye:button-|" +
                         "name:button.");
            }
            if (lay.indent == 1)
            {
                layout.divideH(spot.name, "#|''''|" +
                        "eye:button-|" +
                        "name:button.");
            }

        }
        /// <summary>
        /// Writes only the channel whose slider this is, within 0..1. Vector4 is a struct, so the
        /// caller must assign the returned copy back.
        /// </summary>
        private Vector4 handleRgbWidget(Hotspot spot, Vector4 color)
        {
            if (spot.name == "red") color.X = spot.hSlider(color.X, 0, 1);
            if (spot.name == "green") color.Y = spot.hSlider(color.Y, 0, 1);
            if (spot.name == "blue") color.Z = spot.hSlider(color.Z, 0, 1);
            return color;
        }
        /// <summary>
        /// Runs for each child spot of a layer row; the parent's id picks the row. The guard
        /// returns before indexing when a row id has no matching layer.
        /// </summary>
        private void handleLayWidget(Hotspot spot)
        {
            if (spot.parent.id >= layers.Count) return;

            // Same reversed mapping as layWidget, so lid is the real index that currentLayer and
            // render use.
            int lid = layers.Count - spot.parent.id - 1;
            DummyLayer lay = layers[lid];

            if (spot.name == "eye")
            {
                // render reads this visibility; the caption is emptied so the eye shows no text.
                lay.visible = spot.checkbox(lay.visible);
                spot.caption = "";
            }
            if (spot.name == "clp")
            {
                spot.caption = "";
            }
            if (spot.name == "name")
            {
                // Name editing can only be toggled on the selected layer. A click flips editName,
                // losing focus ends it, and every other layer is forced out of edit mode.
                if (currentLayer == lid)
                {
                    if (!spot.focus) lay.editName = false;
                    if (spot.click)
                    {
                        lay.editName = !lay.editName;
                    }
                }
                else lay.editName = false;

                // A press outside this button (down without area) also ends editing.
                if (spot.down && !spot.area) lay.editName = false;

                string s = "";
                if (lay.editName)
                {
                    // While editing, the button acts as a text field and writes straight back into
                    // the layer name.
                    lay.name = spot.edit(lay.name);
                }
                else
                {
                    spot.caption = s + lay.name;
                }
                // Makes the name buttons a radio group whose value for this row is lid, so a click
                // on a name selects that layer.
                currentLayer = spot.option(currentLayer, lid);
            }
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            layout.clear(viewport);
            layout.clear(viewport);
            // A 20-unit label row on top; everything else goes to "rest".
            layout.divideV("", "top:label-|" +
                 "rest.", 20);

            // From left to right: the l1 tool panel, the l3 layer list, the s3 scrollbar for that
            // list, and the main 3D view.
            layout.divideH("rest", "l1:frame-------|" +
                 "l3:frame------|" +
                 "s3:vScroll-|" +
                 "main.", 2f
                 );

            // Four mode buttons whose names are the mode strings render expects, then the bg
            // colour widget and the group checkbox; the bare "-" entries are gaps.
            layout.divideV("l1", "normal:mode-|" +
                    "screen:mode-|" +
                    "add:mode-|" +
                    "multiply:mode-|" +
                    "-|" +
                    "bg:rgb--|" +
                    "-|" +
                    "group:button-|" +
                    ".", 4f
                   );


            // Creates one "lay" row per layer, offset by the scroll amount. The row count follows
            // layers.Count each frame.
            layout.divideV("l3", "" +
                   "lay*" + layers.Count.ToString() + ":lay-",
                   4, 0, -listOffset3
                   );

            

            // Expansion pass, which must run before processSurface. widgetName and widgetType are
            // set to the parent's values while its children are created, so the children carry
            // them. They are then restored so later splits are not tagged.
            for (int i = 0; i < layout.spots.Count; i++)
            {
                Hotspot spot = layout.spots[i];
                if (spot.type == "rgb")
                {
                    string wname = layout.widgetName;
                    string wtype = layout.widgetType;

                    layout.widgetName = spot.name;
                    layout.widgetType = spot.type;

                    rgbWidget(spot);

                    layout.widgetName = wname;
                    layout.widgetType = wtype;
                }
                if (spot.type == "lay")
                {
                    string wname = layout.widgetName;
                    string wtype = layout.widgetType;

                    layout.widgetName = spot.name;
                    layout.widgetType = spot.type;
                    layWidget(spot);

                    layout.widgetName = wname;
                    layout.widgetType = wtype;
                }


            }
            // Input is applied only once the whole spot tree, children included, exists.
            layout.processSurface(input, null);

                for (int i = 0; i < layout.spots.Count; i++)
                {
                    Hotspot spot = layout.spots[i];
                    // The selected layer; the mode buttons and the group checkbox below act on it.
                    DummyLayer lay = layers[currentLayer];

                    if (spot.name=="a" && spot.click)
                    {
                        Console.WriteLine(spot.name);
                    }

                    // Both rgb widgets use the same slider names, so widgetName decides which
                    // colour a slider edits.
                    if (spot.widgetName == "fg") fgCol = handleRgbWidget(spot, fgCol);
                    if (spot.widgetName == "bg") bgCol = handleRgbWidget(spot, bgCol);


                    // The mode buttons form an option group; the chosen value becomes lay.mode,
                    // which render matches against its cases.
                    if (spot.type == "mode") lay.mode = spot.option(lay.mode);
                    // Maps the checkbox to indent 1 or 0, which moves the layer into or out of a
                    // group and changes its row layout on the next frame.
                    if (spot.name == "group") lay.indent = spot.checkbox(lay.indent==1) ? 1 : 0;

                    if (spot.widgetType == "lay") handleLayWidget(spot);

                    // The 3D view follows the main spot's rectangle every frame.
                    if (spot.name == "main") screenView.resize(spot.rect, cam);
                    if (spot.name == "top") spot.caption = "blend equation test";

                    // Same offset conversion as the s3 block below, applied to l1 and listOffset1.
                    if (spot.name == "s1")
                    {
                        Hotspot content;
                        if (layout.tryGetSpot("l1", out content)) { 
                        float ch = content.rect.Height - 8;
                        float co = content.contentRect.Height;
                        float frac = ch / co;

                        float offset = listOffset1 / co;
                        offset = spot.vScroll(offset, 0, 1 - frac);
                        listOffset1 = offset * co;

                            if (spot.down)
                            {
                                Console.WriteLine(frac);
                            }
                        }
                    }
                    // ch is the visible list height (frame height minus 8) and co is the full
                    // content height, so frac is the visible fraction. The pixel offset is turned
                    // into a 0..1 fraction for vScroll, capped at 1-frac so the content end cannot
                    // rise above the frame bottom, then turned back into pixels. Example: ch 200
                    // and co 500 give frac 0.4, a range of 0..0.6, and at most 300 pixels of
                    // scrolling.
                    if (spot.name == "s3")
                    {
                        Hotspot content;
                        if (layout.tryGetSpot("l3", out content))
                        {
                            float ch = content.rect.Height - 8;
                            float co = content.contentRect.Height;
                            float frac = ch / co;

                            float offset = listOffset3 / co;
                            offset = spot.vScroll(offset, 0, 1 - frac);
                            listOffset3 = offset * co;

                            if (spot.down)
                            {
                                Console.WriteLine(frac);
                            }
                        }
                    }

                    if (spot.name == "scrl1")
                    {
                        offsetl1 = spot.vScroll(offsetl1, 0, maxl1);
                    }
                    if (spot.name == "scrl2")
                    {
                        offsetl2 = spot.vScroll(offsetl2, 0, maxl2);
                    }

                    if (spot.name == "filter")
                    {
                        filter = spot.checkbox(filter);
                    }



                }
            // The GUI geometry is rebuilt after all state changes, so this frame's captions and
            // values are the ones drawn.
            guiRenderer.clear();
            guiRenderer.draw(layout.spots,false);
        }

        
            


        public override void render(HWRenderer renderer)
        {
            guiView.resize(viewport);

            // The GUI is drawn first and the layers are drawn over it in screenView.
            renderer.clearScreen(bgCol, true);

            guiRenderer.render(guiView, renderer);
            Vector4 neut1 = new Vector4(1, 1, 1, 1);
            Vector4 neut0 = new Vector4(0, 0, 0, 1);
            Vector4 neut2 = new Vector4(0, 0, 0, 0);

            renderer.setViewport(screenView);
            // With depth testing off, each later quad at the same depth still draws over the
            // earlier ones.
            gfx.depthTest = false;
            for (int i = 0; i < layers.Count; i++)
            {
                DummyLayer lay = layers[i];
                if (lay.visible)
                {
                    // Each mode picks a blend function and a neutral colour. For screen and add,
                    // the shader turns transparent texels black; for multiply, it turns them
                    // white. These values leave the underlying pixel unchanged under adding,
                    // screening and multiplying. normal passes alpha 0, which keeps the texture
                    // alpha for alpha blending. An unrecognised mode keeps the previous layer's
                    // settings.
                    switch (lay.mode)
                    {
                        case "normal":
                            gfx.blend = BlendFunc.Alpha;
                            gfx.shader.setVector("neutral", neut2);
                            break;
                        case "screen":
                            gfx.blend = BlendFunc.Screen;
                            gfx.shader.setVector("neutral", neut0);
                            break;
                        case "add":
                            gfx.blend = BlendFunc.Add;
                            gfx.shader.setVector("neutral", neut0);
                            break;
                        case "multiply":
                            gfx.blend = BlendFunc.Multiply;
                            gfx.shader.setVector("neutral", neut1);
                            break;
                    }

                    // Only the texture changes per layer; the quad recorded in the constructor is
                    // redrawn.
                    gfx.shader.setSampler("diffuse", lay.tex);
                    renderer.drawLayer(gfx);
                }
            }
        }



        //blending shader from scratch as second step
        private HWShader getBlendModeShader()
        {

            HWShader shader = new HWShader();

            // Attributes are declared as position 3, colour 4 and texcoord 2, matching locations 0
            // to 2 in the vertex shader below.
            HWShader src = new HWShader();
            src.requireLayout("position", 3);
            src.requireLayout("vcolor", 4);
            src.requireLayout("vtexcoord", 2);

            src.VS("# version 330 core  ");
            src.VS("layout (location = 0) in vec3 position;    ");
            src.VS("layout (location = 1) in vec4 vcolor;    ");
            src.VS("layout (location = 2) in vec2 vtexcoord;    ");

            src.VS("uniform mat4 mvp;    ");
            src.VS("out vec4 color;    ");
            src.VS("out vec2 texcoord;    ");

            src.VS("void main(){    ");
            src.VS("    gl_Position = mvp * vec4(position, 1.0); ");
            src.VS("    color = vcolor; ");
            src.VS("    texcoord = vtexcoord; ");
            src.VS("}   ");

            src.FS("#version 330 core   ");
            src.FS("in vec4 color; ");
            src.FS("in vec2 texcoord; ");

            src.FS("uniform sampler2D diffuse;");
            src.FS("uniform vec4 neutral;");

            src.FS("out vec4 FragColor; ");

            src.FS("void main(){    ");
            src.FS("    vec4 col = texture(diffuse, texcoord)*color;");
            // When neutral.a is above 0.5, the colour is flattened against neutral.rgb by its own
            // alpha and output as opaque. Example: col (1,0,0,0.25) with neutral white gives
            // (1,0.75,0.75,1); with neutral black it gives (0.25,0,0,1).
            src.FS("    if(neutral.a>0.5)FragColor = vec4(col.rgb*col.a + neutral.rgb*(1-col.a),1);");
            src.FS("    else FragColor = col;");
            src.FS("}   ");

            return src;
        }


    }
    }
