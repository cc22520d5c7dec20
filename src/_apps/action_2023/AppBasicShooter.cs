/*
 * Runs a maze shooter prototype as a small state machine kept in the state string: "menu", "game",
 * "won" and "died". mainloop applies song changes, pauses on focus loss, sizes the views, rebuilds
 * the GUI layout through menu, and in the game state drives MyShooter through gameLoop. Hotspot
 * events come back through handle, which builds levels and switches state. render then draws
 * either the game (3D level, GUI, HUD, vignettes, minimap) or the splash screen with the GUI.
 */
using OpenTK;
using System;

using OTK3._main;
using OTK3.basic;
using OTK3.layout;

using OTK3.math;

namespace OTK3._apps.action_2023
{
    class AppBasicShooter : App
    {
        View3D view3d = new View3D(110, 0.1f, 10000);
        View3D view2d = new View3D(-1, 0.01f, 10000);
        View3D viewMap = new View3D(-1, 0.01f, 10000);
        bool paused;
        float time;
        HWTexture splash;

        bool playing = true;

        MyShooter logics = new MyShooter();

        bool started;

        /// <summary>
        /// song is what is playing and switchSong is what is requested. Code sets only switchSong,
        /// and mainloop starts or stops music when the two differ, so a request repeated every
        /// frame restarts nothing; an empty request stops the music.
        /// </summary>
        string song = "";
        string switchSong = "";

        string song1 = paths.ress + "music1.wav";
        string song2 = paths.ress + "ambient2.wav";
        string song3 = paths.ress + "m2/sz1.wav";
        string song4 = paths.ress + "m2/sz2.wav";
        string song5 = paths.ress + "m2/sztomb.wav";

        string state = "menu";
        string level = "";
        uint testbedSeed = 122;

        Layout layout = new Layout(24);

        string path = paths.ress;

        public AppBasicShooter()
        {
            title = "zfx action 2023 - Grabräuber - Shooter Prototyp";
            switchSong = song1;

            splash = new HWTexture(path+"splash.png", 4);
        }

        HWLayer gfxSplash = new HWLayer(FillMode.Faces, BlendFunc.Normal);

        public override void mainloop(Rect viewport, InputData input)
        {
            if(switchSong != song)
            {
                song = switchSong;
                if (song == "")
                    window.audio.stopMusic();
                else
                    window.audio.playMusic(song);
            }

            if(!started)
            {
                started = true;
            }

            logics.audio = window.audio;
            input.focus = ((OpenTK.NativeWindow)window).Focused;
            // While playing, losing window focus stops the music and sets paused, which also
            // freezes the simulation in gameLoop. Regaining focus resumes the current song.
            if (playing)
            {
                //pause code
                if (!((OpenTK.NativeWindow)window).Focused)
                {
                    paused = true;
                    window.audio.stopMusic();
                }
                if (((OpenTK.NativeWindow)window).Focused && paused)
                {
                    paused = false;
                    if(song=="")
                        window.audio.stopMusic();
                    else
                        window.audio.playMusic(song);
                }
            }

            time = (float)input.time;

            // The minimap is a quarter of the window width wide and 0.6 of that tall, at the right
            // edge: a 1600-wide window gives 400 by 240 at x 1200, y 0.
            float ms = viewport.Width * 0.25f;
            float ms1 = ms * 0.6f;
            Rect rt = new Rect(viewport.Width - ms, 0, ms, ms1);
            viewMap.resize(rt, -5);

            guiRenderer.clear();

            if (input.mDown)
                mouseLock = false;
            else
                mouseLock = false;
            view2d.resize(viewport);
            view3d.resize(viewport, logics.cam);


            menu(viewport, input);
            if (state == "game")
            {
                gameLoop(viewport, input);
                // MyShooter's log text is written over the full viewport, and only the newest 10
                // entries of logics.lines are kept.
                guiRenderer.writeLine(logics.data ?? "", new Vector4(1, 1, 1, 1), viewport.inflated(0, 0));

                //limit line count
                while (logics.lines.Count > 10)
                    logics.lines.RemoveAt(0);
            }
            else
                switchSong = song1;

            guiRenderer.draw(layout.spots, false);
        }


        /// <summary>
        /// Rebuilds the splash quad and the GUI layout every frame. layout.clear discards last
        /// frame's spots, the divide calls for the current state create new ones, and
        /// processSurface passes each spot to handle. The testbed panel is laid out on top of the
        /// running game.
        /// </summary>
        void menu(Rect viewport, InputData input)
        {
            gfxSplash.clear();

            // The splash quad keeps the texture's aspect: its width is twice the viewport height
            // times tw/th.
            float ar = ((float)splash.tw) / ((float)splash.th);

            gfxSplash.drawTexQuad(viewport.Height*2 * ar, -viewport.Height*2);
            gfxSplash.setSampler("diffuse", splash);

            layout.clear(viewport);

            if (state == "menu")
            {
                layout.divideV("", "....|a.....|...", 0, 0, 0);

                layout.divideH("a", ".|b...|.......", 0, 0, 0);
                layout.divideV("b", "Testbed:button.|-|Level 1:button.|Level 2:button.|Level 3:button.|Level 4:button.|-|quit:button.", 0, 0, 0);

                layout.processSurface(input, handle);
            }

            if (state == "won" || state == "died")
            {
                layout.divideV("", ".|a:frame.|.", 30, 0, 0);
                layout.divideH("a", ".|b.|.", 30, 0, 0);
                layout.divideV("b", "endmsg:label..|main menu:button", 0, 0, 0);

                layout.processSurface(input, handle);
            }

            if(state == "game" && level == "testbed")
            {
                layout.divideH("", ".....|rt:frame.", 10, 0, 0);
                layout.divideV("rt", "testbed:title-|id:edit-|info:label-|next:button-|prev:button-|-|NdotL:button-|fog:button-|cue:button-|.", 8, 0, 0);

                layout.processSurface(input, handle);
                // the minimap, drawn over the GUI, moves left of the panel
                viewMap.viewport.X = layout.getRect("rt").X - viewMap.viewport.Width;
            }
        }

        /// <summary>
        /// Builds a testbed maze from testbedSeed alone: a Noise seeded with it picks the size, and
        /// the other maze and builder settings are fixed. reset and then buildMazeLevel run only
        /// after all fields are set. Width and height are floor(x^3*55+15), so x = 0.5 gives
        /// floor(21.875) = 21; cubing pulls small x toward 15.
        /// </summary>
        void genTestBed()
        {
            logics.builder = new LevelBuilder();

            logics.maze = new MazeLevel(0, 0, 0, 0 );
            logics.maze.seed = testbedSeed;
            logics.maze.subdiv = 60;
            Noise n = new Noise(testbedSeed);
            logics.maze.Width = (float)Math.Floor((float)Math.Pow(n.NextFloat(),3) * 55 + 15);
            logics.maze.Height = (float)Math.Floor((float)Math.Pow(n.NextFloat(), 3) * 55 + 15);
            logics.maze.minRoomH = 5;
            logics.maze.maxRoomH = 15;
            logics.maze.outerWalls = false;
            logics.maze.optionalDoors = 0.5f;
            logics.maze.additionalStairs = 0.5f;
            logics.maze.roomDiff = 0.7f;
            logics.builder.closedRoofs = 0;
            logics.builder.minDoorWidth = 4;
            logics.builder.doorHeight = 5;
            logics.builder.maxPillarSpan = 10;
            logics.builder.pillarChance = 1f;
            logics.maze.reset();
            logics.buildMazeLevel(0, 0, 0.95f, true);
            level = "testbed";
            state = "game";
            switchSong = song3;

        }
        /// <summary>
        /// Called by layout.processSurface for each spot every frame. Checks without click (info,
        /// id, endmsg, credits) refresh captions or edits continuously, while clicked buttons act
        /// once. Each level button replaces builder and maze with fresh objects, sets their fields,
        /// calls reset and then buildMazeLevel, and switches to the game state with its own song.
        /// </summary>
        void handle(Hotspot spot)
        {
            if(spot.name=="NdotL" && spot.click)
            {
                logics.lvlRenderer.toggleLight();
                // Copies the renderer's new light state into the button's check mark.
                spot.check = logics.lvlRenderer.NdotL;
            }
            if (spot.name == "fog" && spot.click)
            {
                logics.lvlRenderer.toggleFog();
            }
            if (spot.name == "cue" && spot.click)
            {
                logics.lvlRenderer.toggleCue();
            }
            if (spot.name == "info")
            {
                spot.caption = "size: " + logics.maze.Width + " " + logics.maze.Height;
            }
            if (spot.name == "id")
            {
                uint parsedSeed;
                // edit shows the current seed; text that does not parse as a uint leaves
                // testbedSeed unchanged. The maze is rebuilt only on Enter while the field has
                // focus.
                if (uint.TryParse(spot.edit(testbedSeed+""), out parsedSeed))
                    testbedSeed = parsedSeed;

                if (spot.focus && spot.input.keyFire == "Enter")
                    genTestBed();
            }
            if (spot.name == "next" && spot.click)
            {
                testbedSeed += 1;
                genTestBed();
            }
            if (spot.name == "prev" && spot.click)
            {
                // Stops at 0, because decrementing a uint 0 would wrap to 4294967295.
                if (testbedSeed > 0)
                {
                    testbedSeed -= 1;
                    genTestBed();
                }
            }
            if (spot.name == "Testbed" && spot.click)
            {
                genTestBed();
            }
            if (spot.name == "Level 1" && spot.click)
            {
                logics.builder = new LevelBuilder();

                logics.maze = new MazeLevel(0, 0, 0, 0);
                logics.maze.seed = 123;
                logics.maze.subdiv = 20;
                logics.maze.Width = 15;
                logics.maze.Height = 15;
                logics.maze.reset();
                logics.buildMazeLevel(2, 3, 0.0f, false);
                level = "level1";
                state = "game";
                switchSong = song2;
            }
            if (spot.name == "Level 2" && spot.click)
            {
                logics.builder = new LevelBuilder();
                logics.maze = new MazeLevel(0, 0, 0, 0 ); 
                logics.maze.seed = 184;
                logics.maze.subdiv = 20;
                logics.maze.Width = 25;
                logics.maze.Height = 50;
                logics.maze.reset();
                logics.buildMazeLevel(10, 6, 0.5f, false);
                level = "level2";
                state = "game";
                switchSong = song4;
            }
            if (spot.name == "Level 3" && spot.click)
            {
                logics.builder = new LevelBuilder();
                logics.builder.closedRoofs = 0;
                logics.builder.doorHeight = 3;
                logics.maze = new MazeLevel(0, 0, 0, 0 );
                logics.maze.seed = 434;
                logics.maze.subdiv = 20;
                logics.maze.Width = 25;
                logics.maze.Height = 50;
                logics.maze.reset();
                logics.buildMazeLevel(10, 8, 1f, false);
                level = "level3";
                state = "game";
                switchSong = song3;

            }
            if (spot.name == "Level 4" && spot.click)
            {
                logics.builder = new LevelBuilder();
                logics.builder.closedRoofs = 1;
                logics.builder.doorHeight = 2;
                logics.maze = new MazeLevel(0, 0, 0, 0); 
                logics.maze.seed = 881;
                logics.maze.subdiv = 30;
                logics.maze.Width = 35;
                logics.maze.Height = 35;
                logics.maze.reset();
                logics.buildMazeLevel(10, 10, 0f, false);
                level = "level4";
                state = "game";
                switchSong = song5;
            }
            if (spot.name == "quit" && spot.click)
                window.Exit();


            if (spot.name == "endmsg")
            {
                if (state == "won")
                    spot.caption = "You have found all caskets!\n\nyour gamestats bla and such";
                if (state == "died")
                    spot.caption = "You died. Maybe try again.\n\nyour gamestats bla and such";
            }

            if (spot.name == "main menu" && spot.click)
            {
                state = "menu";
            }

            if (spot.name == "credits")
                spot.caption = "title music by SampleComposer\nambient loop by LoopArtist\nfreesound.org";
        }


        /// <summary>
        /// Simulation steps run only while not paused; with playing off, freeCam moves the camera
        /// instead. The keys below are read even while paused.
        /// </summary>
        void gameLoop(Rect viewport, InputData input)
        {
            if (!paused)
            {
                if (playing)
                {
                    logics.handleDynamicInstances(input, mouseLock);
                    logics.handleMessages();
                    logics.handleBulletList(input.elapsed);
                }
                else
                    logics.freeCam(input);

            }

            if (input.keyFire == "L")
                logics.lvlRenderer.tgLight = (logics.lvlRenderer.tgLight == 1) ? 0 : 1;

            if (input.keyFire == "P")
            {
                // Turning play back on starts loop1.wav directly without changing song, so a later
                // focus regain plays song again.
                playing = !playing;
                if (!playing)
                    window.audio.stopMusic();
                else
                    window.audio.playMusic(paths.ress + "loop1.wav");
            }
            if (input.keyFire == "M")
                state = "menu";

            // won is checked after life, so winning in the same frame as dying ends in the won
            // state.
            if (logics.playerLife <= 0)
                state = "died";
            if (logics.won)
                state = "won";
        }

        public override void render(HWRenderer renderer)
        {
            if (state == "game")
                renderGame(renderer);
            else
            {
                renderer.clearScreen(0, true);
                gfxSplash.renderTo(renderer, null);
                guiRenderer.render(guiView, renderer);
            }
        }

        /// <summary>
        /// Draws in this order: clear with the level's background colour, the 3D level through
        /// view3d, the GUI, then the HUD and vignettes through view2d, and finally the minimap in
        /// its own viewport so it lands on top.
        /// </summary>
        void renderGame(HWRenderer renderer)
        {
            renderer.clearScreen(logics.lvlRenderer.bgCol, true);

            renderer.setViewport(view3d);

            logics.lvlRenderer.renderTo(renderer, logics);

            guiRenderer.render(guiView, renderer);

            renderer.setViewport(view2d);

            logics.lvlRenderer.renderHud(renderer);

            // While not playing, life is held at 1, which keeps the red pulse below at zero.
            if (!playing)
                logics.playerLife = 1;

            //damage color
            logics.wht *= 0.97f;
            logics.red *= 0.9f;

            // Low-life pulse: (1 - life)^3 scaled by a sine wave running between 0 and 1, so life
            // 0.2 gives 0.512 at the peak. Above half life the pulse is forced to 0.
            float redLight = (float)(Math.Pow(1 - logics.playerLife, 3));
            float fr = 1.5f + 6 * redLight;
            fr = 5.5f;
            float s = (float)Math.Sin(time * fr) * 0.5f + 0.5f;
            redLight *= s;

            if (logics.playerLife > 0.5f)
                redLight = 0;

            logics.lvlRenderer.renderVignettes(renderer, logics.wht, logics.red + redLight, view2d.viewport);

            //minimap
            renderer.setViewport(viewMap);
            logics.redrawMap(renderer);
        }
    }
}
