/*
 * Runs a tabbed space-game interface: each frame it lays out tabs and a footer, feeds ship and
 * commander values into hotspots, and picks one GUI subsystem to run from the selected tab. The
 * commander is shared by the map, ship systems and local system views. When a journey finishes,
 * its dirty flag makes mainloop build a new scene from the current system's seed. render draws
 * either the map path or the cockpit scene plus subsystem and GUI; on the map tab it adds a lit
 * sphere preview in the radar area. datCommander moves spacePos between two points along an eased
 * curve while travelling.
 */
using System;
using OTK3._main;
using OTK3._apps;
using OTK3.basic;
using OTK3.layout;
using OTK3.sdf;
using OTK3.shader;
using OTK3.sound;
using OTK3.mesh;
using Newtonsoft.Json;
using OpenTK;
namespace OTK3._apps.elite
{
    class App05_elite:App
    {
        Layout layout = new Layout(32);
        /// <summary>
        /// Must match one of the tab hotspot names for a subsystem to be chosen.
        /// </summary>
        string tab = "ship systems";
        Vector4 bg = new Vector4(0.1f,0.1f,0.1f,1f);
        datCommander commander;

        HWLayer gfx = new HWLayer(FillMode.Faces, BlendFunc.Normal);

        View3D prvView = new View3D(90, 0.01f, 10000);
        System3D prvCam = new System3D(0, 0, -10);

        View3D uiView = new View3D(0, 0.01f, 10000);

        guiShipWharf monWharf = new guiShipWharf();
        guiShipSystems monShipSystems;
        guiLocalSystem monLocalSystem;
        guiMap monMap;
        GuiSubSystem activeApp;

        datScene scene = new datScene();
        WaveData sndMusic;

        HWLayer gfxSphere = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        WaveData sndOver = new WaveData(paths.snd+"ui-sfx-set/rollover3.wav");
        WaveData sndKlick = new WaveData(paths.snd + "button.wav");
        WaveData sndMusic4 = new WaveData(paths.snd + "loops/585571__loopartist__arp-v-loopartist.wav");
        /// <summary>
        /// Name of the most recently hovered hotspot, used to raise hs.enter once when the pointer
        /// moves onto a different one.
        /// </summary>
        string lastOver = "";

        public App05_elite()
        {
            // Created first because the map, ship systems and local system views all take this
            // same instance.
            this.commander = new datCommander();
            this.monMap = new guiMap(commander);
            this.monShipSystems = new guiShipSystems(commander);
            this.monLocalSystem = new guiLocalSystem(commander);
            this.gfxSphere.shader = ExampleShaders.getCubelightShader();
            TriMesh ellipse = TriMesh.sdfEllipsoid(new sdfEllipsoid(new System3D(0, 0, 0), new Vector3(1, 1, 1)), 4);
            this.gfxSphere.drawMesh(ellipse);
            guiRenderer.style = new GuiStyle(3, 8, paths.ress+"fonts_med2.png", 12);
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            sndMusic = sndMusic4;
            this.title = "random unremarkable remake markIII";
            
            uiView.resize(viewport);
            layout.clear(viewport);
            layout.divideV("", "tabs-|main:canvas.|foot----", 0, 0, 0);
            layout.divideH("tabs", "ship systems:tab.|cockpit:tab.|local system:tab.|cargo:tab.|map:tab.|wharf:tab.", 0, 0, 0);
            layout.divideH("foot", "a:frame..--|radar:empty##|s1:vBar-|s2:vBar-|c.|d:frame.", 0, 0, 0);
            layout.divideH("a", "info:label.", 10, 0, 0);
            layout.divideV("c", "s3:hBar-|s4:hBar-|engine:button.", 0,0,0);
            layout.divideV("d", "play:button-|stop:button-|volume:hSlider-|.", 0, 0, 0);
            layout.processSurface(input);

            // Overwritten every frame from the map before commander.update, so the dirty handling
            // below sees the current nearest system, which may be null.
            commander.system = this.monMap.nearest;
            
            bool actSound = false;
            for (int i = 0; i < layout.spots.Count; i++)
            {
                Hotspot hs = layout.spots[i];
                hs.enter = false;
                if (hs.over)
                {
                    
                    // lastOver is only updated while something is hovered, so leaving a hotspot
                    // and returning to the same one doesn't raise enter again.
                    if (hs.name != this.lastOver)
                    {
                        hs.enter = true;
                    }
                    this.lastOver = hs.name;
                }
                if (hs.type == "tab")
                { 
                    hs.textStyle = "b";
                    // option returns this tab's name when it is clicked, otherwise the current
                    // tab. The type then becomes "button" for drawing.
                    this.tab = hs.option(this.tab);
                    hs.type = "button";
                    hs.textAlign = "center";

                    // specials:
                    if (hs.name == "map" && hs.click)
                        this.monMap.dolly = true;
                }
                if (hs.name == "info")
                {
                    // Coordinates are floored, so 12.9 shows as 12 and -0.5 shows as -1.
                    string txt = "pos: " + Math.Floor(commander.spacePos.X).ToString()+"/"+ Math.Floor(commander.spacePos.Y).ToString() + "/" + Math.Floor(commander.spacePos.Z).ToString();
                    if (monMap.nearest != null)
                    {
                        txt += "\n" + monMap.nearest.getName() + " " + monMap.ndist.ToString();
                    }
                    hs.caption = txt;
                }
                if (hs.name == "s1")
                    hs.valueY = scene.boost;
                if (hs.name == "s2")
                    hs.valueY = scene.curSpeed.Z;
                if (hs.name == "s3")
                    hs.valueX = Math.Abs(scene.curSpeed.X)+Math.Abs(scene.curSpeed.Y);
                if (hs.name == "s4")
                    hs.valueX = Math.Abs(scene.curRoll.X) + Math.Abs(scene.curRoll.Y)+ Math.Abs(scene.curRoll.Z);
                if (hs.name == "engine") {
                    this.scene.engine = hs.checkbox(this.scene.engine);
                    hs.caption = "ENGINE IS "+ (this.scene.engine ? "ON": "OFF");
                    hs.textAlign = "center";
                }

                // Only set while the main canvas has focus; together with the cockpit tab this
                // decides the third argument of scene.update.
                if (hs.name == "main" && hs.focus)
                    actSound = true;

                if (hs.name == "radar") {
                    prvCam.mat = this.monMap.cam.mat;
                    // Keeps the map camera's orientation and puts the preview camera 3 units back
                    // from the origin along its direction; the preview sphere sits at the origin.
                    prvCam.mat.Row3 = new Vector4(prvCam.Dir * -3, 1);
                    this.prvView.resize(hs.rect, prvCam);
                }
            }

            // The bitwise & on two bools evaluates both sides and is true only on the cockpit tab
            // with main focused.
            scene.update(viewport, input, tab=="cockpit"&actSound);
            scene.gfxMapSky = this.monMap.gfxSky;
            
            // Reset every frame; the cockpit and cargo tabs leave it null, so no subsystem runs.
            this.activeApp = null;
            if (this.tab == "wharf")
            {
                this.activeApp = this.monWharf;
                // On the wharf tab the scene also takes the wharf's camera.
                scene.cam = this.monWharf.cam;
                
            }
            if (this.tab == "ship systems")
                this.activeApp = this.monShipSystems;
            if (this.tab == "local system")
                this.activeApp = this.monLocalSystem;
            if (this.tab == "map")
                this.activeApp = this.monMap;


            scene.cockpitActive = (this.tab == "cockpit");

            guiRenderer.clear();
            guiRenderer.drawSpots(layout.spots);
            guiRenderer.drawCaptions(layout.spots);
            this.commander.update((float)input.elapsed);
            // dirty starts true, so this runs on the first frame too; with no system yet, only the
            // light dome is passed on.
            if (this.commander.dirty)
            {
                if (this.commander.system != null)
                {
                    System.Console.WriteLine("arrived at " + this.commander.system.getName());
                    this.scene.createNewScene(this.commander.system.seed);
                }
                this.monWharf.lightDome = this.scene.lightDome;
                this.commander.dirty = false;
            }

            if (this.activeApp != null)
            {
                // The subsystem gets the "main" rectangle, and its hotspots are drawn after the
                // outer GUI's.
                this.activeApp.mainloop(layout.getRect("main"), input);
                guiRenderer.drawSpots(this.activeApp.layout.spots);
                guiRenderer.drawCaptions(this.activeApp.layout.spots);
            }
        }

        public override void render(HWRenderer renderer)
        {
            // The map path draws the outer GUI first and the map over it; the other path draws
            // scene and subsystem first and the GUI last.
            if (this.activeApp == this.monMap)
            {
                renderer.setViewport(guiView);
                renderer.clearScreen(0);
                guiRenderer.render(this.uiView, renderer);
                this.activeApp.render(renderer);
            }
            else
            {
                if (this.scene.cockpitActive)
                    this.scene.renderTo(renderer);
                if (this.activeApp != null)
                    this.activeApp.render(renderer);

                guiRenderer.render(this.uiView, renderer);
            }

            // The radar preview is drawn after everything else, into prvView, with the map sky's
            // cubelight colours.
            if (tab == "map")
            {
                renderer.setViewport(prvView, null);
                renderer.clearScreen(this.monMap.gfxSky.cubelight.mainCol()*0.5f, true);
                this.monMap.gfxSky.cubelight.writeToShader(this.gfxSphere.shader);
                renderer.drawLayer(this.gfxSphere);
            }
        }
    }

    // -----------------------------------------------
    class datCommander
    {
        public datSystem system, selTarget;
        public datShip ship = new datShip();
        public string name = "Jameson";
        public string state = "union citizen";
        public int credits = 1000;
        public bool dirty = true;
        public Vector4 startPos, spacePos, endPos;
        public float travelSequence = 0;
        public datCommander() 
        { 
            
        }
        /// <summary>
        /// The duration in seconds is the distance plus 1; a target 9 units away takes 10 seconds.
        /// </summary>
        public void travelTo(Vector4 pos)
        {
            this.startPos = this.spacePos;
            this.endPos = pos;
            this.travelSequence = (this.endPos - this.startPos).Length+1;
        }
        public void update(float elapsedSeconds)
        {
            // A value of exactly 0 means idle: it starts at 0 and is reset to 0 when a journey
            // ends.
            if (this.travelSequence == 0)
                return;

            this.travelSequence -= elapsedSeconds;
            if (travelSequence < 0)
            {
                this.travelSequence = 0;
                // Snaps to the exact target and sets dirty, which mainloop handles and then
                // clears.
                this.spacePos = this.endPos;
                this.dirty = true;
                return;
            }
            float range = (this.endPos.Xyz - this.startPos.Xyz).Length+1;
            // The ratio runs from 1 at the start to 0 at the end. For distance 9, the range is 10:
            // after 5 s the ratio is 0.5, gain gives 0.5, and the position is the midpoint. After
            // 8 s the ratio is 0.2, gain gives 0.032, and the position is 96.8% of the way to
            // endPos.
            float x = gain(this.travelSequence / range,3);
            this.spacePos.Xyz = x * this.startPos.Xyz + (1-x) * this.endPos.Xyz;
        }

        /// <summary>
        /// Symmetric S-curve on 0..1 that maps 0 to 0, 0.5 to 0.5 and 1 to 1. It is flat near both
        /// ends when k is greater than 1, and k=3 here.
        /// </summary>
        private float gain(float x, float k)//0..1
        {
            float a = 0.5f * (float)Math.Pow(2*(x < 0.5 ? x : 1-x), k);
            return (x < 0.5) ? a : 1 - a;
        }
    }
    class datMap
    {
        public datMap()
        { }
    }
}
