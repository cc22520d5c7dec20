using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using Xunit;
using OTK3.basic;
using OTK3.logics;
using OTK3.move;
using OTK3.sdf;

namespace OTK3.Tests
{
	public class PhysicsTests
	{
		/// a falling hull stops on a static box; its contact goes Enter, Touching, then Leave when lifted
		[Fact]
		public void hullFallsOntoAStaticShapeAndReportsEnterAndLeave()
		{
			ECSPhysLoop loop = new ECSPhysLoop();
			ECSWorld world = new ECSWorld(loop.hulls);
			uint player = world.newEntity(), wall = world.newEntity();
			// Radius 0.5; the floor box, centred at y -1 with half-height 1, has its top at 0, so
			// resting gives Y 0.5.
			PhysComponent ph = new PhysComponent(new System3D(0, 5, 0), 0.5f, true);
			ph.report = true;
			ph.gFac = 1;
			loop.hulls.addFor(player, ph);
			sdfUnion solids = new sdfUnion();
			sdfBox floor = new sdfBox(new System3D(0, -1, 0), new Vector3(10, 1, 10));
			floor.key = "floor#1";
			solids.Add(floor);
			PhysComponent wh = new PhysComponent(new System3D(), -1, false);
			wh.sdfStatic = solids;
			loop.hulls.addFor(wall, wh);

			List<CollisionState> states = new List<CollisionState>();
			Action step = () =>
			{
				ph.update(1 / 60.0);
				loop.testAll(loop.hulls);
				foreach (CollisionEvent ev in loop.collisions.Values)
					if (ev.eCandidate == player && ev.keyOpponent == "floor#1" && (states.Count == 0 || states.Last() != ev.state)) states.Add(ev.state);
				world.update();
			};
			// 300 steps of 1/60 s give 5 s to land and settle.
			for (int f = 0; f < 300; f++) step();
			Assert.Equal(0.5f, ph.sys.Pos.Y, 1);
			Assert.Equal(0, ph.velocity.Y, 2);
			// With gravity off and the hull lifted to 5, the next steps end the contact.
			ph.gFac = 0;
			ph.velocity = Vector3.Zero;
			ph.sys.Pos = new Vector4(0, 5, 0, 1);
			step();
			step();
			Assert.Equal(new[] { CollisionState.Enter, CollisionState.Touching, CollisionState.Leave }, states.ToArray());
		}
	}
}
