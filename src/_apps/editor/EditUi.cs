/*
 * Runs an interactive editor for a scene of signed-distance-field primitives. SceneData owns the
 * list of SDFMesh objects and does the work on the whole list: adding with the shared shader,
 * removal that unlinks mirror pairs, ghost toggles, nearest-hit ray picking and mirror refresh.
 * EditUi keeps camera, work plane, tool, hover, selection and drag state across frames. Its handle
 * method receives one hotspot at a time and routes it by name, widget or type; canvas hotspots go
 * through handleCanvas into canvas, which picks, selects, drives the gizmo and brushes, and then
 * refreshes mirrors and cursor graphics. renderTo draws the frame from that state, and a scene is
 * saved and loaded as text, one 24-number line per object.
 */
using OTK3.basic;
using OTK3.layout;
using OTK3.math;
using OTK3.mesh;
using OTK3.move;
using OTK3.sdf;
using OTK3.shader;
using OpenTK;
using OpenTK.Input;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace OTK3._apps.editor
{
    /// <summary>
    /// Holds the scene's objects; every object added through addObject gets the shared shader and
    /// an sdf.rad of 0.05.
    /// </summary>
    class SceneData
    {
        public List<SDFMesh> objects = new List<SDFMesh>();
        /// <summary>
        /// Kept as a field, so repeated addRandomBoxes calls continue drawing from one generator
        /// instead of starting again at seed 123.
        /// </summary>
        Noise rnd = new Noise(123);
        Vector4 wht = new Vector4(1, 1, 1, 1);

        /// <summary>
        /// Must be assigned before addObject is called, because each new mesh takes this shader;
        /// EditUi's constructor sets it.
        /// </summary>
        public _main.HWShader shader;

        public SDFMesh addObject(sdfPrimitive sdf, Vector4 color)
        {
            SDFMesh obj = new SDFMesh(sdf, color);
            obj.sdf.rad = 0.05f;
            obj.gfx.shader = shader;
            objects.Add(obj);
            return obj;
        }
        /// <summary>
        /// Does nothing for an object that is not in the list. Before removal it clears the
        /// partner's back-link, so the partner stays in the scene but no longer points at the
        /// removed object.
        /// </summary>
        public void killObject(SDFMesh sdf)
        {
            if (objects.Contains(sdf))
            {
                if (sdf.mirror != null)
                {
                    sdf.mirror.mirror = null;
                }
                objects.Remove(sdf);
            }
        }
        /// <summary>
        /// Removes every object; the "clear" button also resets selection and hover, because they
        /// would otherwise still reference the removed meshes.
        /// </summary>
        public void clear()
        {
            objects.Clear();
        }
        public void invertGhosting()
        {
            foreach (SDFMesh obj in objects)
            { 
                obj.ghosted = !obj.ghosted;
            }
        }
        public void unghostAll()
        {
            foreach (SDFMesh obj in objects)
            {
                obj.ghosted = false;
            }
        }
        /// <summary>
        /// Places one object of each of the six types side by side along x, some of them tilted,
        /// all white.
        /// </summary>
        public void addAllPrimitives()
        {
            addObject(new sdfPrimitive(sdfType.BOX, new System3D(-4, 2, 0, 45, 20, 0), new Vector3(1, 1.5f, 2)), wht);
            addObject(new sdfPrimitive(sdfType.ELLIPSOID, new System3D(0, 2, 0), new Vector3(2, 1, 3)), wht);
            addObject(new sdfPrimitive(sdfType.CYLINDER, new System3D(4, 2, 0, -70, 0, 0), new Vector3(1, 3, 1)), wht);
            addObject(new sdfPrimitive(sdfType.CAPSULE, new System3D(8, 3, 0, -20, 0, 0), new Vector3(1, 3, 1)), wht);
            addObject(new sdfPrimitive(sdfType.CONE, new System3D(14, 3, 0), new Vector3(2, 3, 2)), wht);
            addObject(new sdfPrimitive(sdfType.PYRAMID, new System3D(20, 2, 0), new Vector3(2, 2, 2)), wht);
        }
        /// <summary>
        /// Adds 200 boxes. Position is scaled by 200 and angles by 360. Dimensions are random per
        /// axis, scaled by (3,8,3) and then raised by 1 on each axis.
        /// </summary>
        public void addRandomBoxes()
        {
            for (int i = 0; i < 200; i++)
            {
                Vector3 p = rnd.nextVector3() * 200f;
                Vector3 a = rnd.nextVector3() * 360f;
                Vector3 dims = rnd.nextVector3() * new Vector3(3, 8, 3) + new Vector3(1, 1, 1);
                // Sets each box's height above y=0 equal to its own Y dimension.
                p.Y = dims.Y;
                // Zeroes the X and Z angles, so only the Y angle stays random.
                a.X = a.Z = 0;
                System3D sys = new System3D(p, a);
                addObject(new sdfPrimitive(sdfType.BOX, sys, dims), wht);
            }
        }
        /// <summary>
        /// Returns the nearest hit distance among non-ghosted objects, or tMax if nothing is hit;
        /// pickObj is that object or null. castRay's result is scaled by the current tMin, so it
        /// acts as a fraction of the remaining range. For example, with tMin 1000 and v 0.25, w is
        /// 250, and later objects are cast only up to 250.
        /// </summary>
        public float pickObject(Ray3D ray, float tMax, out SDFMesh pickObj)
        {
            pickObj = null;
            float tMin = tMax;
            foreach (SDFMesh obj in objects)
            {
                float v = obj.sdf.castRay(ray, tMin, 0.01f, 0.0001f);
                float w = v * tMin;
                // Ghosted objects are still cast, but their hits never shrink tMin and are never
                // picked.
                if (w < tMin && !obj.ghosted)
                {
                    tMin = w;
                    pickObj = obj;
                }
            }
            return tMin;
        }
        /// <summary>
        /// Calls updateMirrorTransform only on objects that have a mirror and whose sdf is dirty.
        /// Both ends of a pair are visited, so whichever side was changed gets the call.
        /// </summary>
        public void updateMirrors()
        {
            foreach (SDFMesh obj in objects)
            {
                if (obj.mirror != null)
                {
                    if (obj.sdf.dirty)
                    {
                        obj.updateMirrorTransform();
                    }
                }
            }
        }
    }
    /// <summary>
    /// An editor workspace whose fields persist between frames; handle updates them from input, and
    /// renderTo draws them.
    /// </summary>
    class EditUi : Workspace
    {
        SceneData datScene = new SceneData();
        BrushData datBrushes = new BrushData();

        View3D view3D = new View3D(90, 0.01f, 10000f);
        FlyCam cam = new FlyCam(0, 2, -20);
        /// <summary>
        /// Default work plane; the "center plane" button resets to this same pose.
        /// </summary>
        System3D wpln = new System3D(0, 0, 0, 90, 0, 0);
        /// <summary>
        /// Rebuilt from wpln at the start of every canvas call.
        /// </summary>
        Plane3D workPlane;
        GridPlane gfxGrid = new GridPlane();

        HWLayer gfxBB = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        /// <summary>
        /// The primitive being dragged in from the object list. It is not part of datScene until
        /// the mouse is released.
        /// </summary>
        SDFMesh dragObj;
        SDFMesh overObj;
        public SDFMesh selObj;
        Vector4 overPos;
        Vector3 overGrad;
        /// <summary>
        /// Ray under the mouse when the button was pressed; it stays fixed for the length of a
        /// drag.
        /// </summary>
        Ray3D ray0;

        CubeLight cubeLight = new CubeLight();
        _main.HWShader shader = ExampleShaders.getCubelightShader();

        Vector4 wht = new Vector4(1, 1, 1, 1);
        Vector4 red = new Vector4(1, 0, 0, 1);
        Vector4 col1 = new Vector4(0.7f, 0.8f, 0.9f, 1);
        Vector4 col2 = new Vector4(0.9f, 0.8f, 0.7f, 1);
        Vector4 col3 = new Vector4(0.9f, 0.7f, 0.8f, 1);
        Vector4 col4 = new Vector4(0.8f, 0.9f, 0.7f, 1);

        HWLayer gfxCursor = new HWLayer(FillMode.Lines, BlendFunc.Normal);

        System3D overSys = new System3D(0, 0, 0);

        HWLayer gfxGizmo = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        public Vector3 bgCol = new Vector3(0.4f, 0.4f, 0.4f);
        NGizmo gizmo = new NGizmo();
        /// <summary>
        /// Current tool name. handle and canvas compare it as a plain string, for example "select",
        /// "move", "draw" and "erase".
        /// </summary>
        string tool = "select";

        /// <summary>
        /// The order here is the order of the object-list buttons, which handleObjectList indexes
        /// with spot.id.
        /// </summary>
        static sdfType[] types = { sdfType.BOX, sdfType.ELLIPSOID, sdfType.CYLINDER, sdfType.CAPSULE, sdfType.CONE, sdfType.PYRAMID };
        
        /// <summary>
        /// Drawn as a line at the camera pivot. "center plane" uses it to orient the work plane,
        /// and canvas replaces it with the hover gradient when the pivot is set.
        /// </summary>
        Vector3 pivotGrad = new Vector3(0, 1, 0); // up

        //---------------------------------------------------------
        public EditUi()
        {
            this.cubeLight.presetSunnyDay();
            this.cubeLight.exposure = 0.8f;
            // Written after the preset and the exposure change, so the shader gets the final light
            // values; the scene and the brushes then share this same shader.
            this.cubeLight.writeToShader(this.shader);
            this.datScene.shader = this.shader;
            this.datBrushes.gfxQuads.shader = this.shader;
            this.datBrushes.cubeLight = this.cubeLight;

            this.gfxGrid.color = new Vector4(0.2f, 0.2f, 0.2f, 0.2f);
            // The gizmo is drawn with depth testing off, so its lines stay visible in front of the
            // objects.
            this.gfxGizmo.depthTest = false;
            this.gfxBB.lineWidth = 3;
        }

        public override void layoutUi(Layout layout, string parent)
        {
            layout.addWidget("rgbSlider", "V", "name:label.|red:hSlider.|green:hSlider.|blue:hSlider.");
            // The count after "obj*" is types.Length, which matches the spot.id range that
            // handleObjectList uses to index types.
            string objList = "obj*" + types.Length.ToString() + ":obj-|gen random:button-|clear:button-|.";
            layout.addWidget("objects", "V", objList);

            // The "right2" frame holds the paint tools; handle routes hotspots to handlePaintTools
            // by this parent name.
            layout.divideH(parent, "canvas:canvas.|right1:frame-----|right2:frame-----");

            string tools = "select:tool-|rotate:tool-|move:tool-|scale:tool-|mirror:button-";
            string toolsA = "num:label-|-|draw:tool-|erase:tool-|clear brushes:button-";
            string toolsB = "|-|size:hSlider-|spacing:hSlider-|lifting:hSlider-|roughness:hSlider-|bending:hSlider-|use plane:button-";

            string qual = "color:rgbSlider----|ghosted:button-|invert ghosting:button-|unghost all:button-|center plane:button-";
            string files = "open:button-|save:button-";
            
            layout.divideV("right1", tools + "|-|" + qual + "|-|objects:objects.|" + files);
            layout.divideV("right2", toolsA + toolsB + "|.");
        }
        /// <summary>
        /// Moves sys to pos, or creates a new system at pos if none is given, then sets the
        /// rotation rows to tangent, binormal and -grad. The tangent is grad × sys.Dir, so the
        /// existing orientation seeds it. If grad is parallel to sys.Dir, the cross product is zero
        /// and the rotation is left unchanged.
        /// </summary>
        System3D getAlignedSystem(Vector4 pos, Vector3 grad, System3D sys = null)
        {
            if (sys == null)
            {
                sys = new System3D(pos, 0, 0, 0);
            }
            else
            {
                sys.setTo(pos);
            }
            Vector3 tangent = Vector3.Cross(grad, sys.Dir);
            if (tangent.Length > 0)
            {
                tangent.Normalize();
                Vector3 binorm = Vector3.Cross(grad, tangent);
                if (binorm.Length > 0)
                {
                    binorm.Normalize();
                    sys.mat.Row0.Xyz = tangent;
                    sys.mat.Row1.Xyz = binorm;
                    sys.mat.Row2.Xyz = -grad;
                }
                else
                {
                    Console.WriteLine(">> failed");
                }
            }
            return sys;
        }
        /// <summary>
        /// The blocks are independent tests, so one hotspot can trigger several of them; a draw or
        /// erase tool in right2 reaches both handlePaintTools and the tool switch below.
        /// </summary>
        public override void handle(Hotspot spot)
        {
            // tool properties..
            if (spot.parent != null)
            {
                if (spot.parent.name == "right2")
                {
                    this.handlePaintTools(spot);
                }
            }

            if (spot.name == "canvas")
            {
                this.handleCanvas(spot);
            }

            // spawn a bunch of random boxes
            if (spot.name == "gen random")
            {
                if (spot.click)
                {
                    datScene.addRandomBoxes();
                }
            }
            if (spot.name == "center plane")
            {
                if (spot.click)
                {
                    // Acts as a toggle: when the plane already sits on the pivot it returns to the
                    // default plane; otherwise it moves to the pivot and aligns to pivotGrad.
                    if (wpln.Pos == cam.pivot)
                    {
                        wpln = new System3D(0, 0, 0, 90, 0, 0);
                    }
                    else
                    {
                        wpln = getAlignedSystem(cam.pivot, pivotGrad);
                    }
                }
            }
            if (spot.name == "clear")
            {
                if (spot.click)
                {
                    datScene.clear();
                    // Selection and hover are cleared because they would point at meshes that were
                    // just removed.
                    selObj = overObj = null;
                    datBrushes.clear();
                }
            }
            if (spot.widget == "background:rgbSlider")
            {
                bgCol = this.rgbSlider("background", bgCol, spot);
            }
            if (spot.widget == "color:rgbSlider")
            {
                // Outside the draw and erase tools the slider edits the selected object's colour;
                // with either of those tools it edits the brush colour.
                if (tool != "draw" && tool != "erase")
                {
                    if (selObj != null)
                    {
                        selObj.color.Xyz = this.rgbSlider("color", selObj.color.Xyz, spot);
                        if (spot.down)
                        {
                            // The rebuild flag is set only while the mouse is held on the slider.
                            selObj.meshDirty = true;
                        }
                    }
                }
                if (tool == "draw" || tool == "erase")
                {
                    datBrushes.color.Xyz = this.rgbSlider("color", datBrushes.color.Xyz, spot);
                }
            }
            if (spot.name == "ghosted")
            {
                if (selObj != null)
                {
                    selObj.ghosted = spot.checkbox(selObj.ghosted);
                }
            }
            if (spot.name == "invert ghosting")
            {
                if (spot.click)
                {
                    datScene.invertGhosting();
                }
            }
            if (spot.name == "unghost all")
            {
                if (spot.click)
                {
                    datScene.unghostAll();
                }
            }
            if (spot.widget == "objects:objects")
            {
                this.handleObjectList(selObj, spot);
            }
            if (spot.type == "tool")
            {
                // Whichever tool widget is chosen becomes the current tool string.
                tool = spot.option(tool);
            }
            if (spot.name == "mirror")
            {
                if (selObj != null)
                {
                    if (selObj.mirror == null)
                    {
                        spot.caption = "create mirror";
                        if (spot.click)
                        {
                            // The clone is linked both ways. Marking the original dirty makes the
                            // next updateMirrors pass in canvas call updateMirrorTransform on it.
                            SDFMesh obj2 = datScene.addObject(selObj.sdf.clone(), selObj.color);
                            selObj.mirror = obj2;
                            obj2.mirror = selObj;
                            selObj.sdf.dirty = true;
                        }
                    }
                    else
                    {
                        spot.caption = "release mirror";
                        if (spot.click)
                        {
                            // Both links are cleared, and both objects stay in the scene as
                            // independent meshes.
                            selObj.mirror.mirror = null;
                            selObj.mirror = null;
                        }
                    }

                }
                else
                {
                    spot.greyed = true;
                }

            }
            if (spot.name == "open")
            {
                if (spot.click)
                {
                    // A cancelled dialog returns an empty string, and readScene returns early on
                    // it, so the current scene is kept.
                    readScene(openDlg(paths.ress, "*.txt"));
                }
            }
            if (spot.name == "save")
            {
                if (spot.click)
                {
                    saveDlg(sceneText(), paths.ress, "*.txt");
                }
            }
        }
        /// <summary>
        /// Returns the chosen file's whole text, or an empty string on cancel. FilterIndex is
        /// 1-based, so 2 preselects "All files".
        /// </summary>
        string openDlg(string path = "c:\\", string type = "*.txt")
        {
            string text = string.Empty;
            using (System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog())
            {
                ofd.InitialDirectory = path;
                ofd.Filter = "txt files (" + type + ")|" + type + "|All files (*.*)|*.*";
                ofd.FilterIndex = 2;
                ofd.RestoreDirectory = true;
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(ofd.OpenFile()))
                    {
                        //Read the contents of the file into a stream
                        text = sr.ReadToEnd();
                    }
                    Console.WriteLine(text);
                }
            }
            return text;
        }
        /// <summary>
        /// Writes contents to the chosen file; nothing is written if the dialog is cancelled.
        /// </summary>
        void saveDlg(string contents, string path = "c:\\", string type = "*.txt")
        {
            using (System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog())
            {
                sfd.InitialDirectory = path;
                sfd.Filter = "txt files (" + type + ")|" + type + "|All files (*.*)|*.*";
                sfd.FilterIndex = 2;
                sfd.RestoreDirectory = true;
                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(sfd.OpenFile()))
                    {
                        //Write contents of file into a stream
                        sw.Write(contents);
                    }
                    Console.WriteLine(sfd.FileName);
                }
            }
        }
        /// <summary>
        /// Replaces the scene with the objects in text, one a line: type, pose matrix, radii, colour.
        /// </summary>
        public void readScene(string text)
        {
            if (text == "") return;
            // The old scene is cleared before any line is parsed. Selection and hover are reset
            // because they referenced removed objects.
            datScene.objects.Clear();
            selObj = overObj = null;
            foreach (string line in text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Each line needs at least 24 space-separated invariant-culture numbers: v[0]
                // type, v[1..16] matrix, v[17..19] radii, v[20..23] colour. Fewer values throw
                // IndexOutOfRangeException, and a bad number throws FormatException, in both cases
                // after the old scene is already gone.
                float[] v = Array.ConvertAll(line.Split(' '), x => float.Parse(x, CultureInfo.InvariantCulture));
                Matrix4 m = new Matrix4(v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10], v[11], v[12], v[13], v[14], v[15], v[16]);
                // v[0] is cast back to sdfType, mirroring the int cast in sceneText. addObject
                // gives each loaded object the default rad of 0.05.
                datScene.addObject(new sdfPrimitive((sdfType)v[0], new System3D { mat = m }, new Vector3(v[17], v[18], v[19])), new Vector4(v[20], v[21], v[22], v[23]));
            }
        }
        /// <summary>
        /// The scene as text for "save": each object's type, pose, radii and colour (mirror links are not kept).
        /// </summary>
        public string sceneText()
        {
            string text = "";
            foreach (SDFMesh obj in datScene.objects)
            {
                Matrix4 m = obj.sdf.sys.mat;
                // The matrix is written M11 through M44 in row order, the same order in which
                // readScene passes values to the Matrix4 constructor.
                float[] v = { (int)obj.sdf.type, m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44,
                    obj.sdf.radii.X, obj.sdf.radii.Y, obj.sdf.radii.Z, obj.color.X, obj.color.Y, obj.color.Z, obj.color.W };
                // The "R" round-trip format lets readScene parse back the exact same float values.
                text += string.Join(" ", Array.ConvertAll(v, x => x.ToString("R", CultureInfo.InvariantCulture))) + "\n";
            }
            return text;
        }
        /// <summary>
        /// Called for each part of an rgbSlider widget. Only the channel named by spot.name
        /// changes, clamped by the slider to 0..1; the other channels are returned as they came in.
        /// </summary>
        Vector3 rgbSlider(string name, Vector3 color, Hotspot spot)
        {
            if (spot.name == "name") spot.caption = name;
            if (spot.name == "red") color.X = spot.hSlider(color.X, 0, 1);
            if (spot.name == "green") color.Y = spot.hSlider(color.Y, 0, 1);
            if (spot.name == "blue") color.Z = spot.hSlider(color.Z, 0, 1);
            return color;
        }
        /// <summary>
        /// obj is the current selection. A double click on a type button retypes it and its mirror,
        /// and the button for its current type is shown checked. Dragging a button starts a new
        /// object, and releasing the mouse anywhere commits it.
        /// </summary>
        private void handleObjectList(SDFMesh obj, Hotspot spot)
        {
            if (spot.type == "obj")
            {
                spot.renderType = "button";
                spot.check = false;
                if (obj != null)
                {
                    sdfType type = types[spot.id];
                    if (spot.click)
                    {
                        if (spot.input.mNumClicks == 2)
                        {
                            obj.sdf.type = type; // change current object
                            if (obj.mirror != null)
                            {
                                obj.mirror.sdf.type = type; // .. and mirror etc
                            }

                        }
                    }
                    if (type == obj.sdf.type)
                    {
                        spot.check = true; // highlight sel obj type
                    }

                }
                else
                {
                    spot.renderType = "button";
                }
                spot.caption = types[spot.id].ToString();
                if (spot.click)
                {
                    if (obj != null)
                    {
                        obj.meshDirty = true;
                    }
                }
                // Starts only after the mouse has moved more than 10 while held; the dragObj null
                // check creates at most one preview per press. The preview starts on the work
                // plane, turned by steer(-90,0,0).
                if (spot.down && dragObj == null && spot.input.mWay > 10)
                {
                    sdfType type = types[spot.id];

                    System3D hv = wpln.clone();
                    hv.steer(-90, 0, 0);
                    sdfPrimitive sd = new sdfPrimitive(type, hv, new Vector3(1, 1, 1));
                    dragObj = new SDFMesh(sd, new Vector4(1, 1, 1, 1));
                    dragObj.gfx.shader = shader;
                    selObj = null;
                    Console.WriteLine("generate drag");
                }
                if (spot.globalUp)
                {
                    if (dragObj != null)
                    {
                        Console.WriteLine(dragObj.sdf.sys.Pos);
                        dragObj.sdf.dirty = true;
                        // The dragged primitive and its pose go into a new white mesh that becomes
                        // the selection; the preview mesh itself is dropped.
                        selObj = datScene.addObject(dragObj.sdf, wht);
                        dragObj = null;
                        Console.WriteLine("release drag");
                    }
                }
            }
        }
        void handlePaintTools(Hotspot spot)
        {
            if (spot.name == "use plane")
            {
                datBrushes.usePlane = spot.checkbox(datBrushes.usePlane, "button");
            }
            if (spot.name == "num")
            {
                // Shows how many brush samples exist.
                spot.caption = datBrushes.samples.Count.ToString();
            }
            if (spot.name == "size")
            {
                // Slider ranges: size 0.1–1, spacing 0.3–2, lifting 0–0.3, roughness 0–1, bending
                // 0–1.
                datBrushes.size = spot.hSlider(datBrushes.size, 0.1f, 1);
            }
            if (spot.name == "spacing")
            {
                datBrushes.spacing = spot.hSlider(datBrushes.spacing, 0.3f, 2.0f);
            }
            if (spot.name == "lifting")
            {
                datBrushes.lifting = spot.hSlider(datBrushes.lifting, 0, 0.3f);
            }
            if (spot.name == "roughness")
            {
                datBrushes.roughness = spot.hSlider(datBrushes.roughness, 0, 1);
            }
            if (spot.name == "bending")
            {
                datBrushes.bending = spot.hSlider(datBrushes.bending, 0, 1.0f);
            }
            if (spot.name == "clear brushes")
            {
                if (spot.click)
                {
                    datBrushes.clear();
                }
            }
        }

        /// <summary>
        /// Turns this frame's input into an EditorState for canvas. Holding the right button puts
        /// the camera in pivot mode and turns off selection unless Ctrl is held; a right
        /// double-click requests a new pivot, and Delete or Backspace requests deletion.
        /// </summary>
        void handleCanvas(Hotspot spot)
        {
            EditorState st = default(EditorState);
            st.camSys = cam.sys;
            st.input = spot.input;
            st.focus = spot.focus;
            st.cam = "none";
            st.altLeft = spot.input.keys[Key.AltLeft];
            st.ctrlLeft = spot.input.keys[Key.ControlLeft];

            // which camera..?
            st.doSetPivot = (spot.input.mRightClick && spot.input.mNumClicks == 2);
            st.kill = (spot.input.keys[Key.Delete] || spot.input.keys[Key.BackSpace]);
            if (spot.input.mRightDown)
            {
                st.cam = "pivot";
            }
            // tools to be made available
            st.select = (tool == "select" && !spot.input.mRightDown) || spot.input.keys[Key.ControlLeft];
            st.click = spot.click;
            st.globalUp = spot.globalUp;
            st.lClick = (spot.click && !spot.input.mRightDown);
            st.lDown = (spot.down && !spot.input.mRightDown);
            st.down = spot.down;

            // ray
            this.view3D.resize(spot.rect, this.cam.sys);
            st.ray = this.view3D.screenRay(spot.input.mpos);
            // ray0 is refreshed on a click and whenever the button is up, so it keeps the
            // press-time ray during a drag; the null check covers a press that arrives without a
            // click.
            if (spot.click || !spot.down)
            {
                ray0 = st.ray.clone();
            }
            if (spot.down && ray0 == null)
            {
                ray0 = st.ray.clone();
            }
            st.ray0 = ray0;
            this.canvas(st);
        }

        /// <summary>
        /// Steps run in a fixed order: pick before the selection changes, gizmo before
        /// updateMirrors so mirrors follow in the same frame, and hover position before the brush
        /// and cursor use it.
        /// </summary>
        void canvas(EditorState state)
        {
            float tmax = 1000;

            // workplane..
            this.workPlane = new Plane3D(wpln);
            this.overGrad = -this.workPlane.normal;

            float tplane = workPlane.rayHit(state.ray);
            // A negative plane distance is replaced by tmax and treated as no hit.
            if (tplane < 0) tplane = tmax;

            // setup camera..
            cam.pivotDist = 20;
            if (state.cam == "free") cam.update(state.focus, state.input);
            if (state.cam == "pivot") cam.dolly(state.focus, state.input);

            // follow plane
            cam.sys.upright(Vector3.UnitY, 15);

            // pick SDF objects..
            float tobjmin = tmax;
            overObj = null;

            if (selObj != null && selObj.ghosted) selObj = null; // deselect a ghosted item

            // hover used for selecting and painting
            tobjmin = datScene.pickObject(state.ray, tobjmin, out overObj);

            if (state.select && state.click)
            {
                selObj = overObj;
            }
            if (state.down && tool != "draw")
            {
                overObj = null; // don't allow hover when dragging (the brush paints onto it)
            }
            if (state.kill && selObj != null)
            {
                datScene.killObject(selObj);
                selObj = null;
            }
            // if dragging an object from ui, hover over current obj..
            // this pick is actually used for paint, but similar code is needed here to get positions
            if (dragObj != null)
            {
                // With Ctrl held the hovered object is kept, so the dragged primitive can be
                // placed on its surface further down.
                if (!state.ctrlLeft) overObj = null;
                selObj = null;
                gizmo.xchange();
            }

            // The draw tool turns off selection and drops the current selection.
            if (tool == "draw")
            {
                state.select = false;
                selObj = null;
            }

            state.obj = selObj;

            // apply selobj modifications
            gfxGizmo.clear();
            if (selObj != null)
            {
                // The F key sets flip in the state passed to the gizmo.
                if (state.input.keyFire == "F")
                {
                    state.flip = true;
                }
                gizmo.update(workPlane, wpln, tool, selObj.sdf.sys, state, gfxGizmo);
                // The selection is marked dirty every frame it stays selected, so updateMirrors
                // always processes a selected object that has a mirror.
                selObj.sdf.dirty = true;
            }

            // update any mirrors
            datScene.updateMirrors();

            float csize = 0.2f;
            gfxCursor.clear();

            // find hover
            float thit = Math.Min(tplane, tobjmin);
            if (thit < tmax)
            {
                overPos = state.ray.rayAt(thit);
                if (overObj != null)
                {
                    overGrad = -overObj.sdf.getGradient(overPos);
                }
                datBrushes.action(tool, overObj, overPos, state.lDown);

                if (state.doSetPivot)
                {
                    Vector3 toHover = overPos.Xyz - cam.sys.Pos.Xyz;
                    // The pivot only moves to points in front of the camera, where the offset has
                    // a positive dot product with the view direction.
                    if (Vector3.Dot(toHover, cam.sys.Dir) > 0)
                    {
                        cam.pivot = overPos;
                        pivotGrad = overGrad;
                    }
                }
                if (state.ctrlLeft && dragObj != null)
                {
                    Vector4 pos5 = overPos;
                    Vector3 norm3 = workPlane.normal * -1;
                    if (overObj != null)
                    {
                        norm3 = -overObj.sdf.getGradient(pos5);
                    }
                    // Places the dragged primitive one unit along norm3 from the hit point: the
                    // object's negated gradient if one is hovered, otherwise the negated plane
                    // normal.
                    pos5.Xyz += norm3 * 1;
                    dragObj.sdf.sys.setTo(pos5);
                    dragObj.sdf.dirty = true;

                }
            }
            // fallback..
            if (!state.ctrlLeft && dragObj != null && tplane < tmax)
            {
                Vector4 pos5 = state.ray.rayAt(tplane);
                pos5.Xyz += workPlane.normal * -1;
                dragObj.sdf.sys.setTo(pos5);
                dragObj.sdf.dirty = true;
            }

            if (dragObj != null)
            {
                // Forcing "move" while dragging leaves the move gizmo active on the new selection
                // after release.
                tool = "move";
            }

            // Red box at the camera pivot, with a line along pivotGrad.
            gfxCursor.drawBox(new System3D(cam.pivot), csize, csize, csize, red, 0, 0, 0, -1);
            gfxCursor.drawLine(cam.pivot.Xyz, cam.pivot.Xyz + pivotGrad);

            // paint brush cursor..
            overSys = getAlignedSystem(overPos, overGrad, overSys);
            gfxCursor.drawCircleAligned(overSys, datBrushes.size * 0.5f, datBrushes.size * 0.5f);

            // -- draw options..

            // hover
            gfxBB.clear();
            // The white hover box appears only in select mode when mNumClicks is 0; the selection
            // always gets a red box.
            if (state.select && state.input.mNumClicks == 0)
            {
                if (overObj != null)
                {
                    overObj.drawBB(gfxBB, wht);
                }
            }

            // select
            if (selObj != null)
            {
                selObj.drawBB(gfxBB, red);
            }
        }
        /// <summary>
        /// Draw order: solid objects, then the drag preview, then ghosted objects after all of
        /// them, then the grid on the work plane, the box, cursor and gizmo lines, and the brushes
        /// last.
        /// </summary>
        public override void renderTo(_main.HWRenderer renderer)
        {
            renderer.setViewport(view3D);
            renderer.clearScreen(bgCol, true);

            // sdf mesh
            foreach (SDFMesh obj in datScene.objects)
            {

                if (!obj.ghosted)
                {
                    obj.renderTo(renderer);
                }
            }
            if (dragObj != null)
            {
                dragObj.renderTo(renderer);
            }
            foreach (SDFMesh obj in datScene.objects)
            {
                if (obj.ghosted)
                {
                    obj.renderTo(renderer);
                }
            }

            // grid
            this.gfxGrid.renderTo(this.cam.sys, renderer, wpln);

            // draw things..
            gfxBB.renderTo(renderer);
            gfxCursor.renderTo(renderer);
            gfxGizmo.renderTo(renderer);

            // brush aftermath
            datBrushes.renderTo(renderer);

        }
    }
}
