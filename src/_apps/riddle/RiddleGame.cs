/*
 * Point-and-click adventure screen: a map of named locations joined by exits, and a scene showing
 * the current location's picture. The constructor registers locations and exits, then starts
 * moving to the first location. Each frame, mainloop lays out the GUI, whose handle callback
 * rebuilds the scene layers and turns clicks on exit points into changeLoc. The move tween slides
 * the red map marker from pos0 to nextLoc and, once stopped, makes the target current and requests
 * its image, while the fade tween crossfades to that image. render then draws the scene and map
 * layers, each with its own view.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.mesh;
using OTK3.sdf;
using OTK3.shader;
using System;
using System.Collections.Generic;

namespace OTK3._apps.riddle {
    class RiddleGame : App {
        string path = paths.ress + "riddle/";

        /// <summary>
        /// currImg is the picture drawn now and nextImg the one requested; currImg takes nextImg's
        /// value at the midpoint of the fade.
        /// </summary>
        string currImg = "";
        string nextImg = "";
        /// <summary>
        /// Textures cached by location name, loaded on first use by changeImg.
        /// </summary>
        Dictionary<string, HWTexture> images = new Dictionary<string, HWTexture>();
        HWTexture img, chr;

        Dictionary<string, Location> locations = new Dictionary<string, Location>();
        /// <summary>
        /// currLoc stays null until the first move stops; nextLoc is the target of the move.
        /// </summary>
        Location currLoc;
        Location nextLoc;

        /// <summary>
        /// pos is the marker on the map, and pos0 is where the current move started.
        /// </summary>
        Vector4 pos = new Vector4(0, 0, 0, 1);
        Vector4 pos0 = new Vector4(0, 0, 0, 1);
        Vector4 testPos;
        /// <summary>
        /// Map zoom, used both for the map view and as the last argument of every map circle.
        /// </summary>
        float mapZoom = 4;

        OTK3.layout.Layout layout = new layout.Layout(24);
        HWLayer gfx = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxChars = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxMap = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxWays = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        HWLayer gfxExits = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        bool showWays = false;

        View3D viewMap = new View3D(-1, 0.01f, 10000f);
        View3D viewScene = new View3D(90, 0.01f, 10000f);

        System3D mapCam = new System3D(0, 0, 0);
        System3D sceneCam = new System3D(0, 0, 0);

        Vector4 white = new Vector4(1, 1, 1, 1);
        Vector4 red = new Vector4(1, 0, 0, 1);

        /// <summary>
        /// move drives the map marker between locations, and fade drives the picture change.
        /// </summary>
        Tween move = new Tween();
        Tween fade = new Tween();

        MiniPuzzle puzzle = new MiniPuzzle();
        GfxStage stage = new GfxStage(paths.ress);

        public RiddleGame() {

            title = "Kopfdampfpunk";
            guiRenderer.style = new GuiStyle(2, 8, "", 12);

            gfx.shader = ExampleShaders.getTexShader();
            gfxChars.shader = ExampleShaders.getTexShader();
            gfxChars.blend = BlendFunc.Alpha;
            
            chr = new HWTexture(path + "char0.png", 4, false);

            // locations
            addLocation("img0", 0, 0, -27);
            addLocation("img2", 20, -30, -70);
            addLocation("img3", 25, -30);
            addLocation("img1", -15, 20, -70);
            // img4 becomes the start, so changeLoc moves the marker from the origin to (-20, 10).
            nextLoc = addLocation("img4", -20, 10, -60);
            addLocation("img5", -32, -20, -50);

            // exits
            addExit("img0", 30 , -50, "img2");
            addExit("img0", -30, -120, "img4");
            addExit("img2", 0, -170, "img0");
            addExit("img2", 70, -70, "img3");
            addExit("img3", 0, -100, "img2");
            addExit("img4", 50, -90, "img0");
            addExit("img4", 40, -160, "img1");
            addExit("img1", -95, -130, "img4");

            changeLoc(nextLoc);
        }
            
        /// <summary>
        /// Registers a location at (x, y) on the map; a repeated name makes Dictionary.Add throw.
        /// </summary>
        Location addLocation(string name, float x, float y, float horizon = 0f, float ang = 0) {
            var loc = new Location(name);
            loc.pos = new Vector4(x, y, 0, 1);
            loc.horizon = 0f;
            loc.ang = ang;
            locations.Add(name, loc);
            return loc;
        }

        /// <summary>
        /// Adds an exit from name to target at scene point (scx, scy, 99), 1 unit from the click
        /// plane at z = 100, so the 10-unit click radius still covers it. If either name is
        /// unknown, nothing is added.
        /// </summary>
        void addExit(string name, float scx, float scy, string target) {
            if (locations.TryGetValue(name, out var s)) {
                if (locations.TryGetValue(target, out var t)) {
                    var e = new Exit(new Vector4(scx, scy, 99, 1), t);
                    if (!s.exits.Contains(e)) s.exits.Add(e);
                }
            }
        }
        public override void mainloop(Rect viewport, InputData input) {

            stage.update(viewport, input);

            var move2 = move.busy() || fade.busy();

            // interface
            layout.clear(viewport);
            // the map beside a 1:2 scene (its picture fills the view) and a column with the buttons
            layout.divideH("", "map:canvas.|stage#", 0, 0, 0);
            layout.divideH("stage", "scene:canvas.|side.", 0, 0, 0);
            layout.divideV("side", "ways:button-|exit:button-|.", 0, 0, 0);
            // processSurface calls handle for each hotspot, and that is where the scene layers are
            // refilled, so render sees this frame's geometry.
            layout.processSurface(input, handle, true);
            guiRenderer.draw(layout.spots, true);

            guiRenderer.draw(puzzle.layout.spots, false);

            // make location transition
            move.update(input.elapsed);
            // Arrival: the target becomes current and its picture is requested; changeImg restarts
            // the fade only when the picture differs.
            if (move.stopped) {
                Console.WriteLine("reached "+ nextLoc);
                currLoc = nextLoc;
                changeImg(currLoc.imgName);
            }

            // change picture
            fade.update(input.elapsed);
            // With v = fade.value(), the picture's alpha is |2v − 1|, which is zero at v = 0.5. At
            // or below 0.5 the new picture and its camera are already current, so at v = 0.75 the
            // old picture shows at alpha 0.5 and at v = 0.25 the new one does.
            if (fade.value() * 2 - 1 <= 0) {
                
                currImg = nextImg;

                if (currLoc != null) {
                    sceneCam = new System3D(0, currLoc.horizon, 0, currLoc.ang);
                }
            }

            // draw 2d map
            gfxMap.clear();
            gfxWays.clear();

            gfxMap.color(white * 0.5f);
            gfxWays.color(white * 0.4f);

            // Ordinary locations get circles of size 2; the target of the move gets one of size 3.
            var mapSize = 2;
            var mapBigger = 3;
            foreach (var l in locations) {
                var sp = l.Value.pos;
                gfxMap.drawCircleAligned(new System3D(sp), mapSize, mapSize, mapZoom);

                // draw exits
                foreach (var e in l.Value.exits) {
                    // Each exit is drawn as a three-segment elbow that bends at the midpoint of
                    // the longer axis. Example: from (0, 0) to (20, -30) the vertical gap is
                    // larger, so the path runs (0, 0) → (0, -15) → (20, -15) → (20, -30). With a
                    // larger or equal horizontal gap it splits at the middle X instead.
                    var tp = e.target.pos;
                    var mp0 = new Vector4(sp.X * 0.5f + tp.X * 0.5f, sp.Y, 0, 1);
                    var mp1 = new Vector4(sp.X * 0.5f + tp.X * 0.5f, tp.Y, 0, 1);
                    if (Math.Abs(sp.X - tp.X) < Math.Abs(sp.Y-tp.Y)) {
                        mp0 = new Vector4(sp.X , sp.Y * 0.5f + tp.Y * 0.5f, 0, 1);
                        mp1 = new Vector4(tp.X , sp.Y * 0.5f + tp.Y * 0.5f, 0, 1);
                    }
                    
                    gfxWays.drawLine(sp, mp0);
                    gfxWays.drawLine(mp0, mp1);
                    gfxWays.drawLine(mp1, tp);
                }
            }

            if (nextLoc != null) {
                gfxMap.color(white);
                // The target is highlighted only while it differs from the current location.
                if (nextLoc != currLoc) gfxMap.drawCircleAligned(new System3D(nextLoc.pos), mapBigger, mapBigger, mapZoom);
                var prog = move.value();
                // prog 1 puts the marker at pos0 and prog 0 at nextLoc.pos; values in between
                // blend linearly.
                pos = pos0 * prog + nextLoc.pos * (1 - prog);
            }

            gfxMap.color(red);
            gfxMap.drawCircleAligned(new System3D(pos), mapSize, mapSize, mapZoom);
        }

        void handle2(Hotspot spot) {
            switch (spot.name) {
                case "canvas":
                    break;
            }
        }

        /// <summary>
        /// Loads "test" + name + ".png" from the riddle folder once per name; an empty name is
        /// never loaded.
        /// </summary>
        void changeImg(string name) {
            nextImg = name;
            if (!images.ContainsKey(name) && name != "") {
                images.Add(name, new HWTexture(path + "test" + name + ".png", 4, false));
            }
            if (currImg != nextImg) fade.reset(1);
        }

        /// <summary>
        /// Starts a move from wherever the marker is now, so a click mid-move begins there. The
        /// duration is distance / 10 + 0.1: from (-20, 10) to (0, 0) the distance is about 22.4,
        /// which gives about 2.34. Choosing the current location starts no move.
        /// </summary>
        void changeLoc(Location target) {
            pos0 = pos;
            nextLoc = target;
            showWays = false;
            if (currLoc != nextLoc) {
                float dist = Vector3.Distance(pos0.Xyz, nextLoc.pos.Xyz);
                move.reset(dist / 10 + 0.1f);
            }
        }

        void handle(Hotspot spot) {
            if (spot.name == "map") {
                viewMap.resize(spot.rect, mapCam, -mapZoom);
                if (spot.click) {
                    var ray = viewMap.screenRay(spot.input.mpos);
                    foreach(var l in locations) {
                        float dist = Vector3.Distance(ray.pos.Xyz, l.Value.pos.Xyz);
                    }
                }
            }

            // Toggles the exit circles drawn by drawImage.
            if (spot.name == "ways") {
                spot.caption = "Wege";
                showWays = spot.checkbox(showWays, "button");
            }

            // Rebuilt each frame the scene hotspot is handled: first the picture at alpha
            // |fadeVal|, then the character at the same alpha once a picture is loaded.
            if (spot.name == "scene") {
                var fadeVal = fade.value() * 2 - 1;
                viewScene.resize(spot.rect, sceneCam);

                gfx.clear();
                images.TryGetValue(currImg, out img);
                drawImage(spot.rect, img, Math.Abs(fadeVal), currLoc != null ? currLoc.ang : 0);

                gfxExits.clear();
                gfxExits.color(white);

                gfxChars.clear();
                gfxChars.color(white);
                if (img != null) {
                    drawChar("char0", 45, -140, Math.Abs(fadeVal));
                }

                if (spot.click) {
                    showWays = false;

                    Ray3D ray = viewScene.screenRay(spot.input.mpos);
                    // Clicks are resolved on the plane z = 100, and any exit within 10 units of
                    // the hit moves there; if several qualify, the last one checked wins. Example:
                    // a hit at (32, -48, 100) is 3 units from an exit at (30, -50, 99).
                    Plane3D back = new Plane3D(new Vector4(0, 0, 100, 1), new Vector3(0, 0, -1));
                    float t = back.rayHit(ray);
                    Vector4 hitPos = ray.rayAt(t);
                    Console.WriteLine("img " + hitPos);

                    if (currLoc != null) {
                        foreach (var e in currLoc.exits) {
                            if (Vector3.Distance(hitPos.Xyz, e.scenePos.Xyz) < 10) {
                                changeLoc(e.target);
                            }
                        }
                    }
                }
            }

            if (spot.name == "exit") {
                if (spot.click) close();
            }
        }

        /// <summary>
        /// Places the character with its bottom edge at y. Scale 0.025 turns a 400 × 800 bitmap
        /// into half-extents of 10 × 20, so the quad is 20 wide and 40 tall, centred at y + 20 and
        /// z = 99.
        /// </summary>
        void drawChar(string name, float x, float y, float fade) {
            var scale = 0.025f;
            var px = chr.bitmap.Width * scale;
            var py = chr.bitmap.Height * scale;
            Vector3 xr = new Vector3(px, 0, 0);
            Vector3 yr = new Vector3(0, py, 0);
            gfxChars.drawTexQuad(new System3D(x, y + py, 99), 
                new Vector4(-xr + yr, 1), 
                new Vector4(xr + yr, 1),
                new Vector4(xr - yr, 1),
                new Vector4(-xr - yr, 1),
                white * fade);
        }
        /// <summary>
        /// Draws the location picture as a 200 × 400 quad (f = 100, yr = 2f) centred at (0, 6.5,
        /// 100) with ang as its angle; the texture itself is bound in render from the img field.
        /// With showWays set, each exit of the current location gets a circle of size 10 at its
        /// scene point.
        /// </summary>
        void drawImage(Rect rect, HWTexture img, float fade, float ang) {
            var ratioW = 100;
            var ratioH = 1;
            var f = ratioW * ratioH;

            Vector3 xr = new Vector3(f, 0, 0);
            Vector3 yr = new Vector3(0, f * 2 * ratioH, 0);

            gfx.color(white);
            gfx.drawTexQuad(new System3D(0, 6.5f, ratioW, ang), 
                new Vector4(-xr + yr, 1), 
                new Vector4(xr + yr, 1),
                new Vector4(xr - yr, 1),
                new Vector4(-xr - yr, 1),
                white * fade);

            if (currLoc != null) {
                if (showWays) {
                    foreach (var w in currLoc.exits) {
                        gfx.drawCircleAligned(new System3D(w.scenePos), 10, 10*1, 1);
                    }
                }
            }
        }
        void xdrawImage(Rect rect, HWTexture img, float fade) {
            Vector4 p0 = new Vector4(rect.X, rect.Y, 0, 0);
            Vector4 xr = new Vector4(rect.Width, 0, 0, 0);
            Vector4 yr = new Vector4(0, rect.Height, 0, 0);

            if (img != null) {
                float ratioW = img.bitmap.Width;
                float ratioH = img.bitmap.Height;

                var f = rect.Width / ratioW;
                var w = ratioW * f;
                var h = ratioH * f;
                var x = (rect.Width - w) / 2f;
                var y = (rect.Height - h) / 2f;

                var h2 = 1.7f;
                p0 = new Vector4(rect.X, rect.Y + y * h2, 0, 0);
                xr = new Vector4(w, 0, 0, 0);
                yr = new Vector4(0, h, 0, 0);
            }

            gfx.color(white);
            gfx.drawTexQuad(new System3D(0, 0, 0), p0, p0 + xr, p0 + xr + yr, p0 + yr, white * fade);
        }
        /// <summary>
        /// Drawing order: the stage first, then the picture, exit and character layers in the scene
        /// view, then ways under the map circles in the map view, and the GUI last on top.
        /// </summary>
        public override void render(HWRenderer renderer) {
            renderer.clearScreen(new Vector4(0.32f, 0.30f, 0.28f, 1f), true);
            stage.renderTo(renderer);
            renderer.setViewport(viewScene);
            gfx.setSampler("diffuse", img);
            renderer.drawLayer(gfx);
            renderer.drawLayer(gfxExits);
            gfxChars.setSampler("diffuse", chr);
            renderer.drawLayer(gfxChars);
            renderer.setViewport(viewMap);
            renderer.drawLayer(gfxWays);
            renderer.drawLayer(gfxMap);
            guiRenderer.render(guiView, renderer);
        }
    }
}
