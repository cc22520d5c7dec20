/*
 * Builds a 512 by 512 minimap by sampling the swamp's depth, salt and city functions, registers
 * named regions of a vegetation atlas and a set of spawn layers in a grid world, then runs the
 * game one frame at a time. In mainloop, the tabbed panel is laid out and processed first. Then
 * either the boat physics (physSteer) or a free camera moves cam, the buoy markers are rebuilt,
 * and the grid world is updated. handleInteraction then turns the world's messages into alert
 * text. Because the layout runs before handleInteraction, the alert strip shows the previous
 * frame's alert. render then draws sky, ground, vegetation, buoys, optional water, markers and the
 * GUI in that order.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Input;
using OTK3._apps.swamp.gfx;
using OTK3._main;
using OTK3.basic;
using OTK3.math;
using OTK3.move;
using OTK3.mesh;
using OTK3.shader;

//An action game on a watery swamp planet

namespace OTK3._apps.swamp
{
	class App71_Swamp2 : basic.App
	{
		//sets resource folder
		static readonly string path = paths.ress + "assets/";

		//frame data
		double ti = 0;
		uint frame = 0;

		// ---physics ---------------------------------

		//actual speed in km/h
		float kmh = 0;
		//effective speed for calculating in game ressources / time
		float effSpeed = 0;

		//boat flags
		bool motor = false;
		/// <summary>
		/// When true, the tabbed panel is open, and physSteer ignores the motor toggle, the signal
		/// key and steering input.
		/// </summary>
		bool ui = false;
		bool setWater = false;
		bool setWind = false;

		/// <summary>
		/// Eased toward 1 while setWind is on and toward 0 while it is off, 1% per render call;
		/// from 0 it reaches about 0.63 after 100 frames.
		/// </summary>
		float windFac = 0.0f;



		// ---lights handling
		RessourceGrid3<GridItem3> rgLights;



		// ---environment & surface ---------------------------------

		GridPlane grid = new GridPlane();
		System3D pln = new System3D(0, 0, 0, 90, 0, 0);

		// ---view & camera ------------------------------------------

		System3D cam = new System3D(500, 0, 1055);
		/// <summary>
		/// Shared by both movement modes: SIXDOF for the free camera, XZWASDSTEER for the boat.
		/// </summary>
		Steer steer = new Steer(InputType.SIXDOF);
		View3D view = new View3D(90, 0.1f, 10000);

		// ---layers for different elements--------------------------
		HWLayer gfxPlayer = new HWLayer(FillMode.Faces, BlendFunc.Normal);
		/// <summary>
		/// Marker layer rebuilt every frame and drawn with depth testing off, so markers stay
		/// visible through geometry.
		/// </summary>
		HWLayer gfxSignals = new HWLayer(FillMode.Lines, BlendFunc.Normal);
		HWLayer gfxBuoys = new HWLayer(FillMode.Faces, BlendFunc.Normal);
		/// <summary>
		/// Toggled with U: true runs boat physics and world updates, false gives a free camera
		/// where the world only refreshes on R.
		/// </summary>
		bool update = true;

		// ---objects in the scene ---------------------------------

		GridWorld gWorld = new GridWorld();
		Atmo atmo = new Atmo();
			
		uint seed = 0;

		// ---layout -----------------------------------------------

		layout.Layout layout = new layout.Layout(24);
		/// <summary>
		/// Lowered in physSteer by collisions scaled with speed; at or below 0 the motor is forced
		/// off every frame.
		/// </summary>
		float integrity = 1.0f;
		string tab = "messages";
		/// <summary>
		/// Emptied at the start of each handleInteraction call, so it only stays set while a
		/// matching touch message keeps arriving.
		/// </summary>
		string alert = "";

		public App71_Swamp2()
		{
			//minimap generation
			mapTex.fill(Colors.black);
			// Each pixel samples the world every 3 units, so 512 pixels cover 1536 units; pixel
			// (100, 50) samples world (300, 0, 150).
			float scale = 3;
			Console.WriteLine(cam.Pos);

			for (int x = 0; x < 512; x++)
			{
				for (int z = 0; z < 512; z++)
				{
					OpenTK.Vector4 w = new OpenTK.Vector4(x * scale, 0, z * scale, 1);
					uint cityId;
					float city = SwampBase.wCity(w, out cityId);
					// Shifted by 0.6 so that a positive value means the salt sample is above 0.6.
					float salt = SwampBase.wSalt(w) - 0.6f;
					// Seeded only by cityId, so every pixel of one city gets the same rnd and the
					// same tint.
					float rnd = Noise.fNoise1D(cityId * 10 + 123);
					float depth = SwampBase.wDepth(w);

					float red = 0;
					float green = 0;
					float blue = 0;

					if (depth > 0.6f) { green = 1; } else { blue = 1; }

					// Salty land overrides green with brown; water pixels are left blue.
					if (salt > 0 && depth > 0.6f)
					{
						red = 0.7f;
						green = 0.5f;
						blue = 0.1f;
					}

					// City pixels override the colors above: grey at the city value, or with red
					// and green forced to 1 when the city's rnd is below 0.5.
					if (city > 0)
					{
						red = green = blue = city;
						if (rnd < 0.5f) { red = green = 1; }
					}

					mapTex.setPixel(x, z, new OpenTK.Vector4(red, green, blue, 0));
				}
			}

			//player position on minimap
			Console.WriteLine((int)(cam.Pos.X / scale));
			// With cam at (500, 0, 1055) this gives pixel (166, 351); the 10 by 10 red square then
			// starts at (161, 346).
			int camX = (int)(cam.Pos.X / scale);
			int camZ = (int)(cam.Pos.Z / scale);
			mapTex.setPixel(camX, camZ, Colors.red);
			mapTex.fillRect(new _main.Rect(camX - 5, camZ - 5, 10, 10), Colors.red);
			mapGfx.drawTexQuad(1024, 1024);
			mapGfx.shader.setSampler("diffuse", mapTex);

			title = "some prototype";
			guiRenderer.style = new GuiStyle(2, 1, "", 20);
			guiRenderer.style.col = new OpenTK.Vector4(0.9f, 1, 0.9f, 1);

			signals.Add(new Vector4(0, 0, 0, 1));

			//math checks
			double root = Math.Pow(0.9, 1 / 3f);
			Console.WriteLine(Math.Pow(2, 5));
			Console.WriteLine(Math.Pow(root, 3));
			float product = 1;
			for (int i = 0; i < 3; i++)
			{
				product *= (float)root;
			}
			Console.WriteLine(product);
			Console.WriteLine(root);

			//vegetation texture atlas
			gWorld.tex = new HWTexture(path + "veg01.png", 4, false);
			gWorld.tex.filter = "linear";

			// Each call names a region of the atlas by its pixel x, y, width and height.
			SwampBase.defSprite("aura", 3586, 2, 252, 252);
			SwampBase.defSprite("light", 3842, 2, 252, 252);
			SwampBase.defSprite("lightreflection", 3842, 258, 252, 252);
			SwampBase.defSprite("junglebush1", 2560, 1024, 512, 256);
			SwampBase.defSprite("junglebush2", 2560, 1280, 512, 256);
			SwampBase.defSprite("mangroves", 603, 5, 336, 506);
			SwampBase.defSprite("tree0", 142, 50, 224, 460);
			SwampBase.defSprite("tree1", 120, 692, 264, 327);
			SwampBase.defSprite("tree2", 109, 1033, 310, 505);
			SwampBase.defSprite("wall0", 1024, 0, 512, 512);
			SwampBase.defSprite("grass0", 1536, 0, 512, 512);
			SwampBase.defSprite("leaves0", 1024, 512, 512, 512);
			SwampBase.defSprite("leaves1", 1536, 512, 512, 512);
			SwampBase.defSprite("leafroof", 1024, 1024, 512, 512);
			SwampBase.defSprite("leafroof2", 2048, 1024, 512, 512);
			SwampBase.defSprite("leafroof3", 3072, 1024, 512, 512);
			SwampBase.defSprite("leafroof4", 3584, 1024, 512, 256);
			SwampBase.defSprite("largetree", 1536, 1065, 512, 467);
			SwampBase.defSprite("blossom1", 512, 1024, 256, 256);
			SwampBase.defSprite("blossom2", 768, 1024, 256, 256);
			SwampBase.defSprite("blossom3", 512, 1280, 256, 256);
			SwampBase.defSprite("blossom4", 768, 1280, 256, 256);
			SwampBase.defSprite("tech1", 2058, 14, 144, 233);
			SwampBase.defSprite("tech2", 2216, 14, 158, 232);
			SwampBase.defSprite("buoy", 2560, 0, 256, 512);
			SwampBase.defSprite("wood", 512, 1536, 512, 512);
			SwampBase.defSprite("tower", 0, 1536, 512, 512);
			SwampBase.defSprite("ruins01", 0, 3072, 512, 512);
			SwampBase.defSprite("ruins02", 512, 3072, 512, 512);
			SwampBase.defSprite("ruins03", 1024, 3072, 512, 512);
			SwampBase.defSprite("ruins04", 1536, 3072, 512, 512);
			SwampBase.defSprite("ruins05", 2048, 3072, 512, 512);
			SwampBase.defSprite("ruins06", 2560, 3072, 512, 512);
			SwampBase.defSprite("ruins07", 3072, 3072, 512, 512);
			SwampBase.defSprite("hut01", 0, 2048, 512, 512);
			SwampBase.defSprite("hut02", 512, 2048, 512, 512);
			SwampBase.defSprite("darkwood", 1024, 2048, 512, 512);
			SwampBase.defSprite("store01", 1536, 2048, 512, 512);
			SwampBase.defSprite("hut04", 2048, 2048, 512, 512);
			SwampBase.defSprite("hut05", 2560, 2048, 512, 512);
			SwampBase.defSprite("hut06", 3072, 2048, 512, 512);
			SwampBase.defSprite("hut07", 3584, 2048, 512, 512);
			SwampBase.defSprite("bridge01", 0, 2560, 512, 512);
			SwampBase.defSprite("bridge02", 512, 2560, 512, 512);
			SwampBase.defSprite("char01", 0, 3584, 256, 512);

			//resource grid layers
			gWorld.Add(1233, 42.1f, 8, 0, 1, "huts0", SwampBuildings.spawnBuilding);
			gWorld.Add(1234, 16.7f, 10, 0, 1, "huts1", SwampBuildings.spawnBuilding);
			gWorld.Add(1235, 10.6f, 8, 0, 1, "huts2", SwampBuildings.spawnBuilding);
			gWorld.Add(113, 72, 12, 0, 0.8f, "largetrees", SwampVegetation.spawnLargeTree);
			gWorld.Add(120, 16.5f, 7, 0, 1, "mangroves1", SwampVegetation.spawnMangrove);
			gWorld.Add(121, 30.3f, 7, 0, 1, "mangroves2", SwampVegetation.spawnMangrove);
			gWorld.Add(123, 81.3f, 7, 0, 1, "mangroves3", SwampVegetation.spawnMangrove);
			gWorld.Add(125, 5.6f, 10, 0, 1, "grass1", SwampVegetation.spawnGrass);
			gWorld.Add(128, 7.2f, 10, 0, 1, "grass2", SwampVegetation.spawnGrass);
			gWorld.Add(223, 7.2f, 5, 0, 0.2f, "flowers", SwampVegetation.spawnBlossomGroup);
			gWorld.Add(456, 50, 5, 0, 0.8f, "deadtrees", SwampVegetation.spawnDeadTree);
			gWorld.Add(334, 30, 3, 0, 0.3f, "grasswall", SwampVegetation.spawnGrassWall);
			gWorld.Add(1804, 1004.1f, 3, 0, 0.3f, "towers", SwampBuildings.spawnTower);
			gWorld.Add(56, 18.859f, 2, 0, 1, "boxes01", SwampSpecials.spawnBox);
			gWorld.Add(1221, 73.7f, 2, 0, 0.5f, "tech01", SwampSpecials.spawnTech);
			gWorld.Add(4548, 1000, 2, 0, 1, "POI", SwampSpecials.spawnPOI).scatter = 0;
			gWorld.Add(443, 6, 7, 0, 1, "duckweed", SwampVegetation.spawnDuckweed);
			gWorld.Add(442, 6, 7, 0, 1, "leaves", SwampVegetation.spawnLeaves);

			//lights
			rgLights = gWorld.Add(123, 100, 4, 300, 1, "lights", SwampSpecials.spawnLight);
			rgLights.gfx.shader = ExampleShaders.getTexShader(false);
			rgLights.gfx.blend = BlendFunc.Add;
			rgLights.gfx.depthWrite = false;

			// Takes the shader object gWorld holds at construction; render later assigns
			// atmo.shader to gWorld.shader.
			gfxBuoys.shader = gWorld.shader;
		}

		/// <summary>
		/// Called by layout.processSurface for each hotspot; every widget call gets the current
		/// value and writes back the returned value, so state persists across frames.
		/// </summary>
		void handler(layout.Hotspot spot)
		{
			if (spot.type == "tab")
			{
				tab = spot.option(tab, "button");
			}

			if (spot.name == "close" && spot.click) { ui = false; }

			if (spot.name == "gamma") { atmo.gamma = spot.hSlider(atmo.gamma, 0.1f, 1f); }
			if (spot.name == "water") { setWater = spot.checkbox(setWater, "button");  }
			if (spot.name == "wind") { setWind = spot.checkbox(setWind, "button"); }

			if (spot.name == "collider") { gWorld.showCollider = spot.checkbox(gWorld.showCollider, "button"); }

			//ui strip / dialog messsages
			if (spot.name == "alert")
			{
				spot.caption = alert;
			}


		}		

		void testRun()
		{
			// Uses seed and seed + 1 as two noise inputs for one white pixel; seed then advances
			// by 2 so the next call uses fresh inputs.
			double x = Noise.fNoise1D(seed) * 512;
			double y = Noise.fNoise1D(seed + 1) * 512;
			mapTex.setPixel((int)x, (int)y, Colors.white);
			seed += 2;
		}

		// ---the mainloop ------------------------
			
		public override void mainloop(_main.Rect viewport, _main.InputData input)
		{
			// ---the board user interface -----------------

			layout.clear(viewport);
			layout.divideH("", "main.", 0, 0, 0);

			if (input.keyFire == "Space")
			{
				// With no alert, Space only toggles the panel. With an alert, Space opens the
				// panel or switches it to inventory, and it closes the panel only if inventory is
				// already shown. handleInteraction may also use the same Space press to pick or
				// open an item.
				if (alert == "") { ui = !ui; } else { if (ui && tab != "inventory") { tab = "inventory"; ui = true; } else if(!ui){ tab = "inventory"; ui = true; } else { ui = !ui; } }
			}

			if (ui)
			{
				layout.divideV("main", "select--|content:frame.", 150, 0, 0);
				layout.divideH("select", "messages:tab.|inventory:tab.|story:tab.|settings:tab.|.|close:button----", 0, 0, 0);

				if (tab == "settings")
				{
					layout.divideH("content", "a.|b.|c.|d.", 0, 0, 0);
					layout.divideV("a", "eyes:label--|gamma:hSlider--|water:button--|wind:button--|.", 40, 0, 0);
					layout.divideV("b", "ears:label--|music:hSlider--|sound:hSlider--|.", 40, 0, 0);
					layout.divideV("d", "dev:label--|collider:button--|.", 40, 0, 0);
				}

				if (tab == "inventory")
				{
					layout.divideV("content", "a.|b.", 0, 0, 0);
					layout.divideV("a", "gas:label--|tech parts:label--|.", 0, 0, 0);
				}
			}

			//dialogue section
			if (alert != "")
			{
				// An alert adds a strip at the bottom of the root area, whether or not the panel
				// is open.
				layout.divideV("main", ".|alert:button--", 0, 0, 0);
			}
			//process input and draw layout
			layout.processSurface(input, handler, true);
			guiRenderer.draw(layout.spots, true);

			// ---the game view ----------------------

			//toggle movement / physics simulation
			update = input.toggle(update, "U");

			if (update)
			{
				//physics version
				physSteer(input);
			}
			else
			{
				//camera version
				steer.update(input, InputType.SIXDOF, 1, 1);
				// Applies the steered rotation and a tenth of the steered move, then damps the
				// steer state so motion fades out after input stops.
				cam.steer(steer.rotations);
				cam.move(steer.moves * 0.1f);
				steer.dim(0.5f, 0.5f, 1);
			}

			gfxSignals.clear();
			gfxBuoys.clear();
			gfxSignals.depthTest = false;
			// Camera position projected onto the y = 0 plane, used as the centre of the grid world
			// update.
			OpenTK.Vector4 sPos = cam.Pos;
			sPos.Y = 0;

			OpenTK.Vector4 sDir = new OpenTK.Vector4(cam.Dir, 0);
			// Horizontal heading only; it is multiplied by 0 before being passed to gWorld.update.
			sDir.Y = 0;
			sDir.Normalize();

			//signal / buoys
			float S = .7f;
			foreach (Vector4 pos in signals) {
				Vector3 v = pos.Xyz - cam.Pos.Xyz;
				float dist = v.Length;
				// f is at least 1, so str is at most 0.5. Within 10000 units, str is 0.5; at 20000
				// units, f = 2 and str = 0.
				float f = Math.Max(1, dist / 10000);
				float str = ((1-f) * 0.5f + 0.5f);

				v = v * (1 / dist);
				// The marker sits 10 units from the camera in the signal's direction, so it
				// appears at the same size however far away the signal is.
				OpenTK.Vector4 p = new OpenTK.Vector4(cam.Pos.Xyz + v * 10, 1);

				float K = .05f;
				
				System3D ls = new System3D(pos);
				// Sets the buoy's height to 0.175, a quarter of S.
				ls.mat.Row3.Y = S * .25f;
				gfxSignals.drawBox(new System3D(p), K,K,K, Colors.orange * str, 0, 0, 0, -1);
				gfxSignals.drawLine(p, p + new Vector4(0, f, 0, 1));
				SwampBase.drawCross("buoy", gfxBuoys, ls, S * .5f, S, 1);
			}

			if (update)
			{
				//update grid world
				foreach (var l in gWorld.layers) l.updateKeyRegeneration(input.elapsed);
				gWorld.update(sPos, sDir * 0);
				//simple proximity tests
				handleInteraction(input);
			}
			if (!update && input.keyFire == "R")
			{
				gWorld.update(sPos, sDir * 0);
			}
			view.resize(viewport, cam);
			frame++;
		}

		//signal / buoys
		List<Vector4> signals = new List<Vector4>();

		//minimap
		HWTexture mapTex = new HWTexture(512, 512, 4);
		HWLayer mapGfx = new HWLayer(FillMode.Faces);
		

		/// <summary>
		/// Stores the frame time used by the vegetation and atmosphere shaders in render. Number1
		/// toggles the motor, and B drops a signal 2 units ahead of the camera.
		/// </summary>
		void physSteer(_main.InputData input)
		{
			ti = input.time;

			if (!ui)
			{
				motor = input.toggle(motor, "Number1");
				//testing signal
				if (input.keyFire == "B")
				{
					signals.Add(new Vector4(cam.Pos.Xyz + cam.Dir * 2f,1));
				}
			}


			PhysComponent ph;

			//user input to physics

			const float motorForce = 0.0025f;
			const float dragForce = 0.0002f;
			const float waterForce = 0.000375f;

			if (integrity <= 0) { motor = false; }

			// With the motor off, WASD still pushes the hull, but with 0.0002 instead of 0.0025.
			float engineForce = motor ? motorForce : dragForce;

			float boost = 1;

			//player boat
			if (gWorld.physLoop.hulls.tryGetFor(gWorld.playerId, out ph))
			{
				if (!ui)
				{
					// While the panel is open, steer is not updated but is still applied and
					// damped, so the boat keeps coasting.
					steer.update(input, InputType.XZWASDSTEER, 0.5f, 0.9f);
				}
				//turning
				ph.sys.steer(steer.rotations * (motor ? 0.07f : 0.1f) * boost * .1f);

				//move
				ph.velocity += ph.sys.deltaTransform(steer.moves.Xyz) * engineForce * boost;

				//boost
				if (motor)
				{
					// With the motor on, a constant forward push of 0.00075 per frame is added
					// along the hull's direction.
					ph.velocity += ph.sys.Dir * waterForce * 2 * boost;
				}

				ph.update(input.elapsed);
				// velocity is a displacement per 1/60 s frame: units/s times 3.6, smoothed 90/10
				kmh = kmh * 0.9f + 0.1f * ph.velocity.Length * 60 * 3.6f;

				// Holds the hull at height 1.2 every frame, so vertical motion from the physics
				// step is discarded.
				ph.sys.mat.Row3.Y = 1.2f;

				//camera / view angle update
				cam = ph.sys;
				steer.dim(0.5f, 0.99f, 1);

				// While the panel is open over an alert, the boat is slowed by 10% per frame.
				if (ui && alert != "") { ph.velocity *= 0.9f; }
				
			}
			// The damage factor grows with the square of speed: (kmh * 0.002)^2 is 0.01 at 50 km/h
			// and 0.04 at 100 km/h. It is multiplied by the value returned from gWorld.run, which
			// runs even when no player hull is found.
			integrity -= (gWorld.run()) * (float)Math.Pow((kmh * 0.002f), 2);
				
		}

		void handleInteraction(_main.InputData input)
		{
			alert = "";

			// Both flags equal !motor, so every interaction below needs the motor off.
			bool onLand = !motor;
			bool onWater = !motor;



			//scooter coll / alerts
			foreach (Message message in gWorld.messages)
			{
				if (message.type == "enter" && message.item == "light")
				{
					rgLights.killKey(message.key);
				}
				if (message.type == "touching")
				{
					// The Length > 4 check keeps Substring in range and excludes an item named
					// exactly "tech".
					bool isTech = message.item.Length > 4 && message.item.Substring(0, 4) == "tech";

					if (onWater && isTech && inView("tech01", message.key)) {
						alert = message.item + "   press space to pick";
						if (input.keyFire == "Space") { gWorld.killItem("tech01", message.key); }
					}

					if (onWater && message.item == "box" && inView("boxes01", message.key))
					{
						alert = message.item + "   press space to open";
						// Opening a box removes it and switches to the open inventory tab in the
						// same frame.
						if (input.keyFire == "Space") { gWorld.killItem("boxes01", message.key);
							tab = "inventory";
							ui = true;
						}
					}

					if (onLand && message.item == "dock")
					{
						alert = "dry platform";
						// The hint is shown unless the inventory tab is already open.
						if (!ui || tab != "inventory")
						{
							alert = "dry platform   press space to interact";
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true only if the item exists and the unit offset to it has a dot product above
		/// 0.6 with cam.Dir. For a unit Dir, that means within about 53 degrees of the view
		/// direction.
		/// </summary>
		bool inView(string layerName, string key)
		{
			RessourceGrid3<GridItem3> layer;
			GridItem3 item;
			if (gWorld.tryGetItem(layerName, key, out layer, out item))
			{

				Vector3 dif = item.sys.Pos.Xyz - cam.Pos.Xyz;
				float dot = Vector3.Dot(dif.Normalized(), cam.Dir);

				if (dot > 0.6)
				{
					return true;
				}
			}
			return false;
		}

		// ---rendering --------------------------

		public override void render(HWRenderer renderer)
		{

			renderer.setViewport(view);
			// The order below matters: ground and sky first, then vegetation and buoys, then
			// water, with markers and GUI drawn last on top.
			renderer.clearScreen(atmo.skyCol, true);

			//rendering

			//ground
			grid.renderTo(cam, renderer, pln);

			//sets wind and motion for vegetation shader
			gWorld.shader.setVector("time", new Vector4((float)ti, 0, 0, 0));

			//cloud generator
			OpenTK.Vector4 noiseVal = SwampBase.getAtmo(cam.Pos + new Vector4(cam.Dir * 5, 0), atmo.skyCol.Xyz);
			atmo.renderTo(cam, renderer, noiseVal, (float)ti);

			// From here on, world objects use the atmosphere shader. The time vector set above
			// goes to whichever shader gWorld held before this assignment.
			gWorld.shader = atmo.shader;
				
			//all objects except boats
			if (setWind) { windFac = windFac * 0.99f + 0.01f; } else { windFac = windFac * 0.99f + 0; }
			gWorld.renderTo(renderer, windFac);

				
			//buoys
			renderer.drawLayer(gfxBuoys);

			// Resets rise on the shared shader after the world and buoys are drawn, before the
			// water pass.
			gWorld.shader.setVector("rise", new Vector4(0, 0, 0, 0));

			//Water
			if (setWater) atmo.renderWater(cam, renderer, noiseVal, (float)ti);

			//signal / buoys						
			renderer.drawLayer(gfxSignals);

			//gameplay / UI
			guiRenderer.render(guiView, renderer);
		}


	}
}
