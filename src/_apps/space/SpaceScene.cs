/*
 * Holds an entity-component world with a player hull, wrecks and boulders, and advances it each
 * frame. buildScene resets the world and seeds it with the player, three wrecks and one boulder.
 * update steers the player, runs collision tests, removes wrecks the player touches, then moves
 * every hull by minus the player position so the player stays at the origin. It culls entities
 * beyond their group's range and lets two SpawnGroups add new ones. It returns a copy of the
 * player's system taken before the shift, which the app uses as its camera.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.logics;
using OTK3.math;
using OTK3.mesh;
using OTK3.move;
using OTK3.sdf;

namespace OTK3._apps.space
{
	class SpaceScene
	{

		public ECSWorld world;
		public uint player;
		sdfTriangleSoup boulder;

		public ECSPhysLoop physLoop = new ECSPhysLoop();
		public ComponentList<string> names = new ComponentList<string>("");
		public ComponentList<int> players = new ComponentList<int>("");
		public ComponentList<HWLayer> graphics = new ComponentList<HWLayer>("");
		public ComponentList<int> radarIDs = new ComponentList<int>(""); // 1 = wreck, 2 = boulder

		public StateMachine logics = new StateMachine();

		// graphics cache of components
		public HWLayer gfx1 = new HWLayer(FillMode.Lines, BlendFunc.Normal);
		/// <summary>
		/// Each wreck shares gfx1 and each boulder shares gfx2; one layer is drawn at every owning
		/// hull's system.
		/// </summary>
		public HWLayer gfx2 = new HWLayer(FillMode.Lines, BlendFunc.Normal);

		TriMesh boulderMesh = new TriMesh();

		Steer steer = new Steer(InputType.SIXDOF);

		Noise rnd = new Noise(123);
		/// <summary>
		/// Arguments are spawn period, range and cap: wrecks every 5 elapsed units, range 300, at
		/// most 30. Boulders spawn every 1 unit, range 1000, at most 10.
		/// </summary>
		SpawnGroup wrecks = new SpawnGroup(5, 300, 30);
		SpawnGroup boulders = new SpawnGroup(1, 1000, 10);


		public SpaceScene()
		{
			world = new ECSWorld(
				physLoop.hulls,
				names,
				players,
				graphics,
				radarIDs
		 );

			// gfx1 is attached to wrecks in spawnWreckFor; the player entity gets no graphics
			// entry.
			gfx1.drawBox(new System3D(0, 0, 0), 0.2f, 0.2f, 0.2f,new Vector4(1,1,1,1)); // player
			
			// A 10-unit box is subdivided and shrunk onto a union of three spheres. The same mesh
			// becomes the drawn layer and the triangle-soup shape for detailed collision.
			boulderMesh.addBox(new System3D(0,0,0),10,10,10,1);
			boulderMesh.splitSteps(3);
			sdfUnion u = new sdfUnion();
			u.members.Add(new sdfSphere(new Vector4(-3, 0,0,1), 3));
			u.members.Add(new sdfSphere(new Vector4(3, 0,0,1), 4));
			u.members.Add(new sdfSphere(new Vector4(0, 2,-2,1), 2));

			boulderMesh.shrinkTo(u,1, true);
			gfx2.drawMesh(boulderMesh);
				gfx2.cullFace = -1;
			boulder = new sdfTriangleSoup(boulderMesh);

			buildScene();
		}

		void buildScene()
		{
			// Logic states and all entities are cleared first, so the rebuild starts empty.
			logics.states.Clear();
			world.clear();

			uint e = world.newEntity();
			player = e;

			var h = new PhysComponent(new System3D(0, 0, 0), 0.3f, true);
			h.report = true;
			physLoop.hulls.addFor(e, h);
			names.addFor(e, "player");
			players.addFor(e, 1);


			// Three wrecks 5 units apart at z = 10, and one boulder further out at z = 50.
			spawnWreckFor(world.newEntity(), new Vector4(0,0,10,1));
			spawnWreckFor(world.newEntity(), new Vector4(5,0,10,1));
			spawnWreckFor(world.newEntity(), new Vector4(10,0,10,1));
		

			spawnBoulderFor(world.newEntity(), new Vector4(0,0,50,1));

			logics.exec("message:hello");
		}

		void spawnWreckFor(uint e, Vector4 pos)
		{

			Vector3 rot = rnd.nextVector3(false) * 360;
			var h = new PhysComponent(new System3D(pos, rot), 0.3f, true);
			// The 0.2 box matches the size of the gfx1 box drawn for wrecks.
			h.sdfStatic = new sdfBox(h.sys, new Vector3(0.2f, 0.2f, 0.2f));
			physLoop.hulls.addFor(e, h);
			names.addFor(e, "wreck");
			graphics.addFor(e, gfx1);
			radarIDs.addFor(e, 1);
		}

		void spawnBoulderFor(uint e, Vector4 pos)
		{
			Vector3 rot = rnd.nextVector3(false) * 360;
			var h = new PhysComponent(new System3D(pos, rot), 8, true);
			// A coarse 8-unit box is paired with the detailed boulder shape.
			h.sdfStatic = new sdfBox(h.sys, new Vector3(8, 8, 8));
			h.sdfDetail = boulder;

			physLoop.hulls.addFor(e, h);
			names.addFor(e, "boulder");
			graphics.addFor(e, gfx2);
			radarIDs.addFor(e, 2);
		}


		public System3D update(InputData input,bool focus)
		{
			world.update();


			PhysComponent ph;
			if (physLoop.hulls.tryGetFor(player, out ph)) {
				// Input is read only while the canvas has focus. The stored rotations and moves
				// are still applied every frame, and dim then damps them.
				if (focus) steer.update(input, 1, 1);
				ph.sys.steer(steer.rotations);
				ph.sys.move(steer.moves * 0.1f);
				steer.dim(0.5f, 0.5f, 1);
			}

			physLoop.testAll(physLoop.hulls);

			// Only pairs with the player as candidate and a wreck as opponent are acted on; the
			// reverse order is ignored.
			foreach (var kvp in physLoop.collisions) {
				CollisionEvent c = kvp.Value;
				string n0, n1;

				if (names.tryGetFor(c.eCandidate, out n0) &&
					 names.tryGetFor(c.eOpponent, out n1) &&
					 n0 == "player" && n1 == "wreck") {

					world.killEntity(c.eOpponent);
					// Counts the pickup and posts the "wreck" message that SpaceApp later moves
					// into its log.
					logics.exec("collect:wreck;message:wreck");
				}
			}

			System3D camSys;
			// The camera copy is taken before the shift below, so it keeps the player's old world
			// position.
			if (ph != null)
				camSys = ph.sys.clone();
			else
				camSys = new System3D(0, 0, 0);

			// move them out of way

			wrecks.numItems = 0;
			// The counts are rebuilt from the surviving entities in the loop below.
			boulders.numItems = 0;

			foreach (uint e in physLoop.hulls.entities) {
				PhysComponent c = physLoop.hulls.getFor(e);

				// Every hull, the player included, is moved by minus the player position, so the
				// player lands at the origin.
				c.sys.mat.Row3.Xyz -= camSys.Pos.Xyz;


				float mod = c.sys.Pos.Xyz.Length;

				string n;
				if (names.tryGetFor(e, out n)) {
					// The player ID is found again by name on every pass.
					if (n == "player") player = e;

					if (n == "wreck") {
						// Entities are culled past 1.1× range (wrecks 330, boulders 1100). Spawns
						// appear at 0.9× range (270, 900), so a new entity is not culled at once.
						if (mod > wrecks.visRad*1.1f) world.killEntity(e);
						else wrecks.numItems++;
					}

					if (n == "boulder") {
						if (mod > boulders.visRad*1.1f) world.killEntity(e);
						else boulders.numItems++;
					}
				}
			}


			// spawn
			Vector4 offs;
			// Spawn points are player-relative, because the player is now at the origin.
			if (wrecks.update((float)input.elapsed, out offs)) {
				uint e = world.newEntity();
				spawnWreckFor(e, offs);
			}

			if (boulders.update((float)input.elapsed, out offs)) {
				uint e = world.newEntity();
				spawnBoulderFor(e, offs);
			}



			return camSys;

		}

	}
}
