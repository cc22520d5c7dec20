using OpenTK;
using OTK3._apps.swamp.gfx;
using OTK3._main;
using OTK3.basic;
using OTK3.logics;
using OTK3.math;
using OTK3.mesh;
using OTK3.move;
using OTK3.sdf;

namespace OTK3._apps.swamp {
	/// <summary>
	/// The swamp of the older prototype: harvestable lights, loot boxes and tech parts on item grids
	/// within w by d units from the origin, kept rad cells around the camera, and the boat hull. cam
	/// is the hull's frame, so moving the hull moves the view and setting cam places the boat.
	/// </summary>
	class Swamp {
		public System3D cam = new System3D(0, 1.2f, 0);
		public HWShader shader = SwampShader.getItemShader();
		public ECSPhysLoop physLoop = new ECSPhysLoop();
		public uint playerId;
		public bool showCollider;
		public GfxLayer lights, lootBoxes1, lootBoxes2, techstuff1;

		Evaluation inside;

		public Swamp(int w, int d, int rad) {
			inside = p => p.X >= 0 && p.Z >= 0 && p.X < w && p.Z < d ? 1 : 0;
			lights = new GfxLayer(null, 123, 25, rad, 300);
			lights.gfx.blend = BlendFunc.Add;
			lights.gfx.depthWrite = false;
			lootBoxes1 = new GfxLayer(shader, 56, 40, rad, 300, 0.5f);
			lootBoxes2 = new GfxLayer(shader, 57, 60, rad, 300, 0.5f);
			techstuff1 = new GfxLayer(shader, 1221, 80, rad, 300, 0.5f);

			// the boat and one static hull made of the boxes' and tech parts' colliders
			ECSWorld world = new ECSWorld(physLoop.hulls);
			playerId = world.newEntity();
			physLoop.hulls.addFor(playerId, new PhysComponent(cam, 0.6f, true) { report = true });
			physLoop.hulls.addFor(world.newEntity(), new PhysComponent(new System3D(), -1, false) {
				sdfStatic = new sdfUnion(lootBoxes1.collider, lootBoxes2.collider, techstuff1.collider), rigidity = 0.7f });
		}

		/// <summary>
		/// Atmosphere (fog colour and density in W) at pos for the sky colour.
		/// </summary>
		public Vector4 getAtmo(Vector4 pos, Vector3 skyCol) {
			return SwampBase.getAtmo(pos, skyCol);
		}

		/// <summary>
		/// Collides the hulls (after the app moved them); returns 1 when the boat hit something this
		/// step, else 0.
		/// </summary>
		public float run() {
			physLoop.testAll(physLoop.hulls);
			foreach (CollisionEvent ev in physLoop.collisions.Values)
				if (ev.eCandidate == playerId && ev.state == CollisionState.Enter) return 1;
			return 0;
		}

		/// <summary>
		/// Refreshes the item grids around cam (harvested items regenerate over elapsed seconds) and
		/// draws the items, with their colliders when showCollider is set.
		/// </summary>
		public void renderTo(HWRenderer renderer, System3D cam, double elapsed) {
			lights.update(cam, elapsed, inside, (l, s, c, seed) => {
				l.gfx.drawBox(s.moved(0, 0.6f, 0), 0.25f, 0.25f, 0.25f, new Vector4(1, 0.9f, 0.5f, 1));
				l.gfx.drawBox(s.moved(0, 0.6f, 0), 0.8f, 0.8f, 0.8f, new Vector4(0.3f, 0.25f, 0.1f, 1));
			});
			lootBoxes1.update(cam, elapsed, inside, item(0.8f, new Vector4(0.45f, 0.3f, 0.15f, 1)));
			lootBoxes2.update(cam, elapsed, inside, item(0.6f, new Vector4(0.35f, 0.25f, 0.2f, 1)));
			techstuff1.update(cam, elapsed, inside, item(0.5f, new Vector4(0.4f, 0.5f, 0.6f, 1)));

			foreach (GfxLayer l in new[] { lootBoxes1, lootBoxes2, techstuff1, lights }) {
				if (l != lights) l.gfx.shader = shader;
				renderer.drawLayer(l.gfx);
				if (showCollider) renderer.drawLayer(l.gfxDebug);
			}
		}

		// a turned box of size s in colour col standing on the item's place, with a collider as high
		// as the boat
		static GfxLayer.DrawHandler item(float s, Vector4 col) {
			return (l, sys, c, seed) => {
				l.gfx.drawBox(sys.moved(0, s / 2, 0).rotated(0, seed % 90, 0), s, s, s, col);
				l.addCollBox(sys, s, 3, s, Colors.yellow);
			};
		}
	}
}
