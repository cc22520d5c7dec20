using System.Linq;
using OpenTK;
using Xunit;
using OTK3._apps.action_2023;
using OTK3._main;
using OTK3.move;

namespace OTK3.Tests
{
	public class MyShooterTests
	{
		// Level 1 of AppBasicShooter: 2 mummies, 3 crates, night
		static MyShooter level1()
		{
			MyShooter s = new MyShooter();
			s.builder = new LevelBuilder();
			// A fixed seed makes the maze and placements repeat every run.
			s.maze = new MazeLevel(0, 0, 0, 0) { seed = 123, subdiv = 20, Width = 15, Height = 15 };
			s.maze.reset();
			s.buildMazeLevel(2, 3, 0, false);
			return s;
		}

		[Fact]
		public void levelBuildPlacesMazePlayerMummiesCratesAndCaskets()
		{
			MyShooter s = level1();
			Assert.True(s.sdfSolids.members.Count > 50);
			Assert.True(s.lvlRenderer.materials["wall"].vertices.Count > 0);
			Assert.Equal(2, s.dynamics.components.Count(d => d.name == "enemy"));
			Assert.Equal(3, s.dynamics.components.Count(d => d.name == "crate"));
			// 2 mummies plus 3 crates.
			Assert.Equal(5, s.sdfDynamics.members.Count);
			Assert.InRange(s.playerSys.Pos.X, -15, 15);
			Assert.InRange(s.playerSys.Pos.Z, -15, 15);
			Assert.NotEmpty(s.triggers.members);
			Assert.Equal(1, s.playerLife);
			Assert.False(s.won);
			s.handleMessages();
			Assert.StartsWith("life 100%   caskets 0/" + s.triggers.members.Count + "   mummies 2", s.data);
		}

		[Fact]
		public void shotsHitAndDestroyAMummy()
		{
			MyShooter s = level1();
			// player on the open ground outside the maze looking along +Z, a mummy 5 ahead
			PhysComponent player = s.physLoop.hulls.getFor(s.playerId);
			player.sys.setTo(500, 0.6f, 500);
			player.last = player.sys.Pos;
			int i = s.dynamics.components.FindIndex(d => d.name == "enemy");
			DynObject mummy = s.dynamics.components[i];
			uint id = s.dynamics.entities[i];
			PhysComponent hull = s.physLoop.hulls.getFor(id);
			hull.sys.setTo(500, 0.8f, 505);
			hull.last = hull.sys.Pos;
			// The hull was moved, so its shape is marked to follow the new position.
			hull.sdfStatic.dirty = true;
			s.cam.copyFrom(player.sys);
			// The camera starts at the player frame and is raised 0.5 above it.
			s.cam.mat.Row3.Y += 0.5f;

			for (int shot = 1; shot <= 3; shot++)
			{
				s.handleDynamicInstances(new InputData { mClick = true, elapsed = 1 / 60.0 }, false);
				s.handleMessages();
				s.handleBulletList(1 / 60.0);
				Assert.Equal(shot, s.bullets.components.Count);
				// Each hit takes 0.34: 1 → 0.66 → 0.32 → -0.02.
				Assert.Equal(1 - shot * 0.34f, mummy.life, 3);
			}
			Assert.Equal("hunt", mummy.state);
			Assert.DoesNotContain(hull.sdfStatic, s.sdfDynamics.members);
			Assert.Equal("mummy destroyed", s.lines.Last());
			// The destroyed mummy is removed on the next step, not on the hit frame.
			s.handleDynamicInstances(new InputData { elapsed = 1 / 60.0 }, false);
			Assert.False(s.dynamics.arrayPosFor.ContainsKey(id));
		}
	}
}
