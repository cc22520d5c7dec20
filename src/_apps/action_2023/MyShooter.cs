using System;
using System.Collections.Generic;
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.math;
using OTK3.move;
using OTK3.sdf;

namespace OTK3._apps.action_2023
{
	/// <summary>
	/// The game of AppBasicShooter: a maze level with caskets (vases, statuettes) to find in its dead
	/// ends, mummies that hunt the player once they see him and hurt him on contact, and crates. Shots
	/// break mummies and crates. All caskets found sets won; a life of 0 is the app's "died".
	/// </summary>
	class MyShooter : BasicShooter
	{
		public AudioRenderer audio;
		public LevelBuilder builder = new LevelBuilder();
		public MazeLevel maze;
		public LevelGfx lvlRenderer = new LevelGfx();
		/// HUD text: status line, then lines (the app keeps the last 10)
		public string data = "";
		public List<string> lines = new List<string>();
		public float playerLife = 1;
		/// white (casket found) and red (hurt) flash alphas, faded by the app
		public float wht, red;
		public bool won;

		bool sandbox;
		float time;
		int numCaskets;
		Noise rnd = new Noise(1);
		/// casket models by key; their trigger zones in triggers are keyed "casket#key"
		Dictionary<string, sdfPrimitive> caskets = new Dictionary<string, sdfPrimitive>();
		HWLayer gfxMap = new HWLayer(FillMode.Faces, BlendFunc.Normal);
		HWLayer gfxMapDyn = new HWLayer(FillMode.Faces, BlendFunc.Normal);

		/// <summary>
		/// Builds the game from maze (already reset) and builder: numEnemies mummies, minCrates crates,
		/// light from 0 (night) to 1 (day). A sandbox level (testbed) has no end states.
		/// </summary>
		public void buildMazeLevel(int numEnemies, int minCrates, float daylight, bool sandbox)
		{
			init();
			this.sandbox = sandbox;
			playerLife = 1;
			won = false;
			wht = red = 0;
			lines.Clear();
			caskets.Clear();
			rnd = new Noise(maze.seed + 1);

			builder.buildLevel2(maze, sdfSolids, numEnemies, minCrates);
			sdfSolids.Add(builder.tempSolids.members.ToArray());
			sdfSolids.Add(new sdfPrimitive(sdfType.PLANE, new System3D(), new Vector3(1000, 0, 1000)) { key = "sand" });
			lvlRenderer.clear();
			lvlRenderer.drawSdfAsset(sdfSolids);
			lvlRenderer.day = lvlRenderer.tgLight = daylight;
			lvlRenderer.addMesh("enemy", "matEnemy").gfx.drawBox(new System3D(), 0.7f, 1.6f, 0.5f, Vector4.One);
			lvlRenderer.addMesh("crate", "matCrate").gfx.drawBox(new System3D(), 1.2f, 1.2f, 1.2f, Vector4.One);

			MazeRoom start = maze.getAnyRoom();
			playerSys.setTo(spot(start, 1.5f));
			physLoop.hulls.getFor(playerId).last = playerSys.Pos;
			cam.copyFrom(playerSys);

			// caskets lie in the dead ends: rooms with one open wall, and one portal before doors opened
			foreach (MazeRoom r in maze.rooms)
				if (r != start && r.numOpenWalls == 1 && r.numPortals <= 1) addCasket(r);
			if (caskets.Count == 0) addCasket(maze.rooms.Count > 1 && maze.rooms[0] == start ? maze.rooms[1] : maze.rooms[0]);
			numCaskets = caskets.Count;
			drawCaskets();

			for (int i = 0; i < numEnemies + minCrates; i++)
			{
				MazeRoom r = maze.getAnyRoom();
				if (r == start && maze.rooms.Count > 1) { i--; continue; }
				bool enemy = i < numEnemies;
				float h = enemy ? 0.8f : 0.6f;
				System3D sys = new System3D(spot(r, h));
				sdfPrimitive sdf = new sdfPrimitive(sdfType.BOX, sys, enemy ? new Vector3(0.35f, 0.8f, 0.25f) : new Vector3(0.6f, 0.6f, 0.6f));
				sdf.key = enemy ? "enemy" : "crate";
				sdfDynamics.Add(sdf);
				DynObject o = addDynamic(sdf.key, sys, h, sdf, false, enemy);
				o.life = 1;
				o.basePos = o.targetPos = sys.Pos.Xyz;
			}
			lines.Add("find the " + numCaskets + " caskets - W/S/A/D: walk, drag: look, click/Space: shoot");

			gfxMap.clear();
			gfxMap.depthTest = gfxMapDyn.depthTest = false;
			foreach (MazeRoom r in maze.rooms)
			{
				gfxMap.color(0.2f + 0.04f * r.floorLevel, 0.2f + 0.03f * r.floorLevel, 0.15f);
				gfxMap.drawRect(mapRect(r));
			}
			foreach (MazeRoom w in maze.walls)
			{
				gfxMap.color(w.type == "wallH" || w.type == "wallV" ? 0.45f : 0.8f);
				gfxMap.drawRect(mapRect(w));
			}
		}

		// minimap: world x, z at map x, -z (north up)
		Rect mapRect(MazeRoom r)
		{
			return new Rect(r.rect.X, -r.rect.Y - r.rect.Height, r.rect.Width, r.rect.Height);
		}

		// a random floor point in the room, 1 unit off its sides, lifted by h
		Vector3 spot(MazeRoom r, float h)
		{
			Vector3 p = r.getFloorCenter() + r.getEdgePos(0.3f);
			p.X = MathHelper.Clamp(p.X, r.rect.X + 1, r.rect.X + r.rect.Width - 1);
			p.Z = MathHelper.Clamp(p.Z, r.rect.Y + 1, r.rect.Y + r.rect.Height - 1);
			p.Y = Math.Max(r.floorLevel, 0) + h;
			return p;
		}

		void addCasket(MazeRoom r)
		{
			Vector3 c = r.getFloorCenter();
			c.Y = Math.Max(c.Y, 0);
			string k = "" + caskets.Count;
			caskets.Add(k, new sdfPrimitive(sdfType.BOX, new System3D(c + Vector3.UnitY * 0.3f), new Vector3(0.3f, 0.3f, 0.3f)) { key = new[] { "vase1", "vase2", "statuette" }[caskets.Count % 3] });
			triggers.Add(new sdfPrimitive(sdfType.BOX, new System3D(c + Vector3.UnitY), Vector3.One) { key = "casket#" + k });
		}

		// the casket models are the only content of their materials
		void drawCaskets()
		{
			HWLayer m;
			foreach (string name in new[] { "vase1", "vase2", "statuette" })
				if (lvlRenderer.materials.TryGetValue(name, out m)) m.clear();
			foreach (sdfPrimitive c in caskets.Values)
				lvlRenderer.drawQdsAsset(c, 1, c.key);
		}

		/// <summary>
		/// One game step: steers the player (a shot on click or Space), runs the mummies, moves the hulls
		/// and runs physics (BasicShooter.run).
		/// </summary>
		public void handleDynamicInstances(InputData input, bool mouseLock)
		{
			float dt = (float)Math.Min(input.elapsed, 0.1);
			time += dt;
			PhysComponent ph = physLoop.hulls.getFor(playerId);
			physSteer(ph, input, mouseLock);
			// physSteer gives units per second, hulls move by velocity per 1/60 s
			ph.velocity.Xz /= 60;

			Vector3 hit;
			uint e;
			if ((input.mClick || input.keyFire == "Space") && tryShoot(ph, out hit, out e) != "air")
				bullets.addFor(world.newEntity(), new Bullet(hit, 2));

			for (int i = 0; i < dynamics.components.Count; i++)
			{
				DynObject o = dynamics.components[i];
				if (o.name == "enemy" && o.life > 0) enemy(o, physLoop.hulls.getFor(dynamics.entities[i]), dt);
			}
			// physics in steps of at most 1/30 s, so slow frames neither sink nor tunnel
			for (float s = dt; s > 0; s -= 1 / 30f)
			{
				foreach (PhysComponent h in physLoop.hulls.components)
					if (h.dynamic && h.rad >= 0) h.update(Math.Min(s, 1 / 30f));
				run();
			}
		}

		// a mummy wanders around its base until it sees the player, then walks to where it saw him last
		void enemy(DynObject o, PhysComponent h, float dt)
		{
			Vector3 pos = h.sys.Pos.Xyz;
			o.reload -= dt;
			o.color = Vector3.Lerp(o.color, Vector3.One, 0.1f);
			o.stateTime += dt;
			if (o.stateTime > 0.5f)
			{
				o.stateTime = 0;
				float t;
				if ((playerSys.Pos.Xyz - pos).Length < 25 && testVisLine(cam.Pos, h.sys.Pos, out t) == h.sdfStatic)
					hunt(o, 4);
				else if (o.state == "hunt" && time > o.endSearch)
					o.state = "idle";
				if (o.state == "idle" && time > o.stateTimeout)
				{
					Vector3 r = rnd.nextVector3(true) * 5;
					r.Y = 0;
					o.targetPos = o.basePos + r;
					o.stateTimeout = time + 3 + rnd.NextFloat() * 3;
				}
			}
			Vector3 way = o.targetPos - pos;
			way.Y = 0;
			h.velocity.Xz = Vector2.Zero;
			if (way.Length > 0.85f)
			{
				h.sys.lookAt2(way);
				h.velocity.Xz = way.Normalized().Xz * (o.state == "hunt" ? 0.05f : 0.015f);
			}
		}

		void hunt(DynObject o, float seconds)
		{
			o.state = "hunt";
			o.targetPos = playerSys.Pos.Xyz;
			o.endSearch = time + seconds;
		}

		/// <summary>
		/// Shots hit mummies and crates, mummies touching the player hurt him, entering a casket zone
		/// finds the casket. Clears messages.
		/// </summary>
		public void handleMessages()
		{
			DynObject o;
			foreach (Message m in messages)
			{
				CollisionEvent ev = m.collision;
				if (ev == null || ev.eCandidate != playerId) continue;
				if (m.type == "shot" && dynamics.tryGetFor(ev.eOpponent, out o) && o.life > 0)
					shot(ev.eOpponent, o);
				bool contact = m.type == "enter" || m.type == "touching";
				if (contact && m.key == "enemy" && !sandbox && dynamics.tryGetFor(ev.eOpponent, out o) && o.reload <= 0)
				{
					o.reload = 1;
					playerLife = Math.Max(0, playerLife - 0.1f);
					red = 0.6f;
					lines.Add("a mummy hits you");
				}
				if (contact && m.item == "casket" && caskets.Remove(m.key))
				{
					triggers.members.RemoveAll(s => s.key == "casket#" + m.key);
					drawCaskets();
					wht = 0.8f;
					lines.Add("casket found");
					won = caskets.Count == 0 && !sandbox;
				}
			}
			messages.Clear();

			int mummies = 0;
			foreach (DynObject d in dynamics.components)
				if (d.name == "enemy" && d.life > 0) mummies++;
			data = "life " + Math.Round(playerLife * 100) + "%   caskets " + (numCaskets - caskets.Count) + "/" + numCaskets + "   mummies " + mummies + "\n" + string.Join("\n", lines);
		}

		void shot(uint e, DynObject o)
		{
			o.life -= o.name == "enemy" ? 0.34f : 0.5f;
			o.color = new Vector3(1, 0.3f, 0.3f);
			hunt(o, 4);
			if (o.life > 0) return;
			sdfDynamics.members.Remove(physLoop.hulls.getFor(e).sdfStatic);
			world.killEntity(e);
			lines.Add(o.name == "enemy" ? "mummy destroyed" : "crate smashed");
		}

		/// bullets are impact marks that fade after their life (seconds)
		public void handleBulletList(double elapsed)
		{
			for (int i = 0; i < bullets.components.Count; i++)
			{
				Bullet b = bullets.components[i];
				if (b.life > 0 && (b.life -= (float)elapsed) <= 0) world.killEntity(bullets.entities[i]);
			}
			lvlRenderer.drawBullets(bullets);
		}

		/// <summary>
		/// Minimap around the camera, north up: rooms shaded by floor height, doorway walls darker than
		/// solid ones, caskets yellow, mummies red, crates brown, the camera a white arrow.
		/// </summary>
		public void redrawMap(HWRenderer renderer)
		{
			renderer.clearScreen(0.05f, true);
			gfxMapDyn.clear();
			gfxMapDyn.color(1, 0.85f, 0.2f);
			foreach (sdfPrimitive c in caskets.Values)
				gfxMapDyn.drawCircle(c.sys.Pos.X, -c.sys.Pos.Z, 0.7f);
			for (int i = 0; i < dynamics.components.Count; i++)
			{
				DynObject o = dynamics.components[i];
				PhysComponent h;
				if (o.name == "player" || o.life <= 0 || !physLoop.hulls.tryGetFor(dynamics.entities[i], out h)) continue;
				gfxMapDyn.color(o.name == "enemy" ? new Vector3(1, 0.2f, 0.1f) : new Vector3(0.6f, 0.4f, 0.2f));
				gfxMapDyn.drawCircle(h.sys.Pos.X, -h.sys.Pos.Z, 0.6f);
			}
			Vector3 p = cam.Pos.Xyz, d = new Vector3(cam.Dir.X, -cam.Dir.Z, 0).Normalized(), s = new Vector3(-d.Y, d.X, 0);
			p.Y = -p.Z;
			p.Z = 0;
			gfxMapDyn.color(1);
			gfxMapDyn.drawTriangle(p + d * 1.5f, p - d + s, p - d - s, false);

			System3D at = new System3D(-p.X, -p.Y, 0);
			gfxMap.renderTo(renderer, at);
			gfxMapDyn.renderTo(renderer, at);
		}
	}
}
