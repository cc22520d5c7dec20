using System;
using System.Linq;
using OpenTK;
using Xunit;
using OTK3.basic;
using OTK3.mesh;
using OTK3.sdf;

namespace OTK3.Tests
{
	/// the turtle script of CellLevel3D: cells, openings, spawns, labels, materials, mesh
	public class CellLevel3DTests
	{
		static CellLevel3D level(string script, params string[] recipe)
		{
			CellLevel3D l = new CellLevel3D();
			l.createWall(new System3D(0, 0, 0), 0.5f, 0.5f, 1);
			for (int i = 0; i < recipe.Length; i += 2) l.record(recipe[i], recipe[i + 1]);
			l.parse(script, 0.1f);
			return l;
		}

		static void near(Vector3 e, Vector4 v) { Assert.True((e - v.Xyz).Length < 1e-4f, e + " != " + v); }

		[Fact]
		public void recipeGivesOpenCellsSpawnsAndLabelsAcrossRecordedParts()
		{
			// the second part of "a" goes to a label set in the first; the group returns the turtle but keeps MT
			CellLevel3D l = level("MC a;", "a", "FD 10; [MT 2; LT 10; SP lit; SW desk;] LB end;", "a", "GO end; FD 10; SP player;");
			// three cells of six walls, two shared faces cut away on both sides
			Assert.Equal(14, l.walls.Count);
			Assert.Equal(4, l.walls.Count(w => w.matId == 1));
			Assert.Equal(10, l.walls.Count(w => w.matId == 2));
			Assert.Equal(new[] { "lit", "desk", "player" }, l.spawns.Select(s => s.name));
			near(new Vector3(-1, 0, 0.5f), l.spawns[0].sys.Pos);
			near(new Vector3(-1.5f, 0, 0.5f), l.spawns[1].sys.Pos);
			near(new Vector3(1, 0, 0), new Vector4(l.spawns[1].sys.Dir, 0));
			near(new Vector3(0, 0, 1.5f), l.spawns[2].sys.Pos);
			near(new Vector3(0, 0, -1), new Vector4(l.spawns[2].sys.Dir, 0));
			near(new Vector3(0, 1, 0), new Vector4(l.spawns[2].sys.Up, 0));
		}

		[Fact]
		public void movedEdgesLeaveOnlyTheUncoveredPartOfTheJoint()
		{
			// a step: the old front keeps its lower half, the new back its upper half
			CellLevel3D l = level("FD 10; BT 5; TP 5; FD 10;");
			Assert.Equal(12, l.walls.Count);
			var joint = l.walls.Where(w => Math.Abs(w.getCenter().Z - 1) < 1e-4f).ToList();
			Assert.Equal(2, joint.Count);
			Assert.Contains(joint, w => (w.getCenter().Xyz - new Vector3(0, -0.25f, 1)).Length < 1e-4f && w.getNormal().Z > 0.99f);
			Assert.Contains(joint, w => (w.getCenter().Xyz - new Vector3(0, 0.75f, 1)).Length < 1e-4f && w.getNormal().Z < -0.99f);
			// a door: a frame of four pieces around the 0.4 x 0.7 opening
			l = level("FD 10; IN 3 3 2 1 1;");
			joint = l.walls.Where(w => Math.Abs(w.getCenter().Z - 1) < 1e-4f).ToList();
			Assert.Equal(4, joint.Count);
			Assert.Equal(1 - 0.4f * 0.7f, joint.Sum(w => (w.b.pos - w.a.pos).Length * (w.a.pos - w.d.pos).Length), 4);
		}

		[Fact]
		public void meshFacesIntoRoomsOrOutOfSolidsAndDrawsOneBufferPerMaterial()
		{
			CellLevel3D l = level("MT 1; FD 10; MT 2; FD 10;");
			sdfTriangleSoup all = new sdfTriangleSoup();
			l.materials.Add(0, all);
			l.buildMesh(new System3D(0, 0, 0), 0, false);
			Assert.Equal(20, all.tris.Count);
			Assert.Equal(10, l.materials[1].tris.Count);
			sdfTriangle floor = l.materials[1].tris.First(t => t.a.Y < -0.49f && t.b.Y < -0.49f && t.c.Y < -0.49f);
			Assert.True(floor.getNormal().Y > 0.99f);
			HWLayer layer = new HWLayer(FillMode.Faces, BlendFunc.Normal);
			l.drawToBuffers(layer);
			Assert.Equal(new[] { 1, 2 }, layer.ibs.Keys.OrderBy(k => k));
			Assert.Equal(30, layer.ibs[2].Count);

			// a solid built at a place: outward faces, moved there
			CellLevel3D desk = level("MT 3; FD 4;");
			desk.materials = l.materials;
			desk.buildMesh(new System3D(0, 0, 5), 0, true);
			Assert.Equal(32, all.tris.Count);
			floor = l.materials[3].tris.First(t => t.a.Y < -0.49f && t.b.Y < -0.49f && t.c.Y < -0.49f);
			Assert.True(floor.getNormal().Y < -0.99f);
			Assert.All(l.materials[3].tris, t => Assert.InRange(t.a.Z, 5 - 1e-4f, 5.4f + 1e-4f));
		}
	}
}
