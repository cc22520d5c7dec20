/*
 * Holds vegetation spawn callbacks with the same signature as the specials. Each sets the layer's
 * wind vector and reads SwampBase weights (depth, reed, salt) at the item position to decide
 * whether to spawn. A placed plant gets size, height and rotation from seeded noise. Its height
 * goes into item.sys.mat.Row3.Y, and item.sys is then rebuilt from Pos with new angles, which
 * drops the old rotation. spawnMangrove branches on layer.name, and spawnBlossomGroup scatters
 * several spawnBlossom calls around one item.
 */
using OpenTK;
using OTK3.basic;
using OTK3.mesh;
using OTK3.sdf;
using OTK3.math;


namespace OTK3._apps.swamp.gfx
{
	class SwampVegetation
	{

		// -- Vegetation Stuff

		public static bool spawnLeaves(RessourceGrid3<GridItem3> layer, GridItem3 item, bool collider, System3D cam)
		{
			// Wind and depthWrite belong to the whole layer; each call sets them again.
			layer.wind = new Vector4(0.1f, 0.8f, 2.5f, -1);
			layer.gfx.depthWrite = false;

			float wReed = SwampBase.wReed(item.sys.Pos);
			float wSalt = SwampBase.wSalt(item.sys.Pos);
			float wDepth = SwampBase.wDepth(item.sys.Pos);

			// Leaves are placed on every item, whatever the weights above.
			bool spawn = true;
			if (true) {
				float size = Noise.fNoise1D(item.seed) * 2 + 3;
				float rAlt = Noise.fNoise1D(item.seed + 1) * 360;
				// The lift grows with size, for example size 4 gives 0.014. It is written before
				// the rebuild so the new system keeps it.
				item.sys.mat.Row3.Y = 0.01f + size/1000;
				item.sys = new System3D(item.sys.Pos, 0, rAlt, 0);
				SwampBase.drawFlat("leaves0", layer.gfx, item.sys, size, size);
			}
			return spawn;
		}

		public static bool spawnDuckweed(RessourceGrid3<GridItem3> layer, GridItem3 item, bool collider, System3D cam)
		{
			layer.wind = new Vector4(0.2f, 0.8f, 2.5f, -1);
			layer.gfx.depthWrite = false;

			float wReed = SwampBase.wReed(item.sys.Pos);
			float wDepth = SwampBase.wDepth(item.sys.Pos);

			// Same test as spawnLargeTree, so duckweed and large trees use the same cells: low
			// reed and depth above 0.57.
			bool spawn = wReed < 0.7f && wDepth > 0.57f;

			if (spawn) {
				float size = Noise.fNoise1D(item.seed) * 5 + 3;
				float rAlt = Noise.fNoise1D(item.seed + 1) * 360;
				item.sys.mat.Row3.Y = 0.01f;
				item.sys = new System3D(item.sys.Pos, 0, rAlt, 0);
				SwampBase.drawFlat("leaves1", layer.gfx, item.sys, size, size);
			}
			return spawn;
		}


		public static bool spawnLargeTree(RessourceGrid3<GridItem3> layer, GridItem3 item, bool collider, System3D cam)
		{
			layer.wind = new Vector4(0.05f, 0.8f, 2.5f, 5);

			float wReed = SwampBase.wReed(item.sys.Pos);
			float wDepth = SwampBase.wDepth(item.sys.Pos);

			bool spawn = wReed < 0.7f && wDepth > 0.57f;

			if (spawn) {
				float size = Noise.fNoise1D(item.seed) * 15 + 15;
				float rAlt = Noise.fNoise1D(item.seed + 1) * 360;
				// The sprite centre sits at 0.4 × size, for example size 20 gives height 8.
				item.sys.mat.Row3.Y = size * 0.4f;
				item.sys = new System3D(item.sys.Pos, 0, rAlt, 0);
				SwampBase.drawCross("largetree", layer.gfx, item.sys, size, size, 1);
				SwampBase.drawFlat("leafroof", layer.gfx, item.sys.moved(0, 0, 0), size, size);
				// The collider is a thin trunk, 0.15 of the sprite width on X and Z.
				if (collider) layer.addCollider(item.sys, size * 0.15f, size, size * 0.15f,"largeTree", Colors.grey,true);
			}
			return spawn;
		}

		public static bool spawnBush(RessourceGrid3<GridItem3> layer, GridItem3 item, bool collider, System3D cam)
		{
			// Multiplying by 0 makes wSalt 0, so only wDepth > 0.7 decides.
			float wSalt = 0 * SwampBase.wSalt(item.sys.Pos);
			float wDepth = SwampBase.wDepth(item.sys.Pos);
			bool spawn = wDepth > 0.7f && wSalt < 0.5f;

			if (spawn) {
				float varH= Noise.fNoise1D(item.seed + 3) * 1 + 0.5f;
				float size = Noise.fNoise1D(item.seed) * 4+2;
				float rAlt = Noise.fNoise1D(item.seed + 1) * 360;
				float rot = Noise.fNoise1D(item.seed + 2) * 5;

				item.sys.mat.Row3.Y = varH*0.05f;
				item.sys = new System3D(item.sys.Pos, rot, rAlt, 0);

				string type = SwampBase.select(Noise.fNoise1D(item.seed+18), new string[] { "junglebush1", "junglebush2"});
				SwampBase.drawTriCross(type , layer.gfx, item.sys, size, varH, size);
				if (collider) layer.addCollider(item.sys, 1, 1, 1, "bush", Colors.green, true);
			}
			return spawn;
		}

		public static bool spawnGrass(RessourceGrid3<GridItem3> layer, GridItem3 item, bool collider, System3D cam)
		{
			layer.wind  = new Vector4(0.35f, 1.5f, 0.1f, 0);

			float wDepth = SwampBase.wDepth(item.sys.Pos);
			float wReed = SwampBase.wReed(item.sys.Pos);

			// Grass takes a narrow depth band, 0.50 to 0.62, and needs reed above 0.7.
			bool spawn = wDepth > 0.50f && wDepth < 0.62f && wReed > 0.7f;
			if (spawn) {
				float varH= Noise.fNoise1D(item.seed+3)*4 + 1;
				// Width grows with varH, so taller grass is also wider.
				float size = Noise.fNoise1D(item.seed) * varH * 2 + 4;
				float rAlt = Noise.fNoise1D(item.seed + 1) * 360;
				float rot = Noise.fNoise1D(item.seed + 2) * 5; 

				item.sys.mat.Row3.Y = varH * 0.1f;
				item.sys = new System3D(item.sys.Pos, rot, rAlt, 0);
				SwampBase.drawCross("grass0", layer.gfx, item.sys, size, varH, 0.8f);
			}
			return spawn;
		}

		public static bool spawnDeadTree(RessourceGrid3<GridItem3> layer, GridItem3 item, bool collider, System3D cam)
		{
			layer.wind = new Vector4(0.04f, 0.8f, 2.5f, 5);

			float wDepth = SwampBase.wDepth(item.sys.Pos);

			// Dead trees and grass walls share the 0.3 to 0.6 depth band.
			bool spawn = wDepth > 0.3f && wDepth < 0.6f;
			if (spawn) {
				float varH = Noise.fNoise1D(item.seed + 3) * 8 + 6;
				float size = Noise.fNoise1D(item.seed) * 4 + 5;
				float rAlt = Noise.fNoise1D(item.seed + 1) * 360;
				float rot = Noise.fNoise1D(item.seed + 2) * 5;
				
				float varType = Noise.fNoise1D(item.seed + 4);
				item.sys.mat.Row3.Y = varH * 0.3f;
				item.sys = new System3D(item.sys.Pos, rot, rAlt, 0);

				string type = SwampBase.select(varType, new string[] { "tree0", "tree1","tree2" });
				SwampBase.drawCross(type, layer.gfx, item.sys, size, varH, 0.8f);
				if(collider) layer.addCollider(item.sys, size*0.3f, varH, size*0.3f,"deadTree", Colors.magenta,true);
			}
			return spawn;
		}

		public static bool spawnGrassWall(RessourceGrid3<GridItem3> layer, GridItem3 item, bool collider, System3D cam)
		{
			layer.wind = new Vector4(0.06f, 1.8f, 1.5f, 2);

			float wDepth = SwampBase.wDepth(item.sys.Pos);

			bool spawn = wDepth > 0.3f && wDepth < 0.6f;
			if (spawn) {
				float varH = Noise.fNoise1D(item.seed + 3) * 2 + 3;
				float size = Noise.fNoise1D(item.seed) * 3 + 5;
				float rAlt = Noise.fNoise1D(item.seed + 1) * 360;
				float rot = Noise.fNoise1D(item.seed + 2) * 5;

				item.sys.mat.Row3.Y = varH * 0.4f;
				item.sys = new System3D(item.sys.Pos, rot, rAlt, 0);

				SwampBase.drawCross("wall0", layer.gfx, item.sys, size*4, varH, 1);
				if (collider) {
				// Two thin colliders cross at right angles along the two planes of the cross
				// sprite, each 3 × size long.
				layer.addCollider(item.sys, size*3, varH, 0.3f, "grassWall", Colors.red, true);
				layer.addCollider(item.sys, 0.3f, varH, size*3, "grassWall", Colors.red, true);
				}
			}
			return spawn;
		}

		public static bool spawnMangrove(RessourceGrid3<GridItem3> layer, GridItem3 item, bool collider, System3D cam)
		{
			Vector4 p = item.sys.Pos;
			float wDepth = SwampBase.wDepth(p);
			// Subtracting 0.6 turns the sign tests below into comparisons of raw salt with 0.6.
			float wSalt = SwampBase.wSalt(p) - 0.6f;
				
			bool spawn = wDepth > 0.6f;
			
			// mangroves3 places nothing on salty cells.
			if (layer.name=="mangroves3" && wSalt >0) spawn = false;// desert


			if (spawn) {
			bool spawnJetty = false;

				if (layer.name == "mangroves1") {
					layer.wind = new Vector4(0.08f, 1.2f, 2.5f, 2);
					// A jetty can appear only on mangroves1, on non-salty cells, and when the
					// extra noise is above 0.9.
					spawnJetty = wSalt < 0 && Noise.fNoise1D(item.seed + 100) > 0.9;
				} else {
					layer.wind = new Vector4(0.05f, 0.8f, 2.5f, 5);
				}

				float size = Noise.fNoise1D(item.seed + 10) * 9 + 9;
				// mangroves2 and mangroves3 scale the width by 1.5.
				if (layer.name == "mangroves2") size *= 1.5f;// waterfront
				if (layer.name == "mangroves3") size *= 1.5f;// prem water

				float hovWater = Noise.fNoise1D(item.seed + 1) + 0.5f;
				float varH = size *0.538f;

				float radY = Noise.fNoise1D(item.seed + 2) * 10;
				float radZ = Noise.fNoise1D(item.seed + 3) * 360;

				float varBase = 0.03f * size;

				if (layer.name == "mangroves3") {
					varH *= 2; 
					radY *= 0.5f;
				}

				// in swamp, -0.6 you have dead trees

				string type = "mangrove";
				// Salty cells give a smaller "dead tree" that sits lower. hovWater becomes 2h + 1
				// and is subtracted from the sprite height.
				if (wSalt > 0) {
					size *= 0.7f;
					hovWater = hovWater * 2 + 1;
					radY *= 2;
					// For mangroves2 on salt the net factor is 1.5 × 0.7 × 0.5 = 0.525 of the base
					// size.
					if (layer.name == "mangroves2") size *= 0.5f;
					type = "dead tree";
				}


				System3D s = item.sys.rotated(radY, radZ * 10, 0);
				if (collider) {
				// Two crossed thin colliders follow the trunk sprites; varBase is 3% of size.
				layer.addCollider(s.moved(0.02f * size, 0, -0.01f * size), size * 0.84f, varH, varBase, type, Colors.cyan, true);
				layer.addCollider(s.moved(0, 0, -0.01f * size), varBase, varH, size * 0.84f * 0.7f, type, Colors.cyan, true);
				}

				if (spawnJetty) {
					float sizeSpecial = size * 0.3f;
					System3D sJetty = item.sys.rotated(0, radZ *10, 0).moved(size * 0.1f, 0.3f, size * 0.1f );
					SwampBase.drawFlat("wood", layer.gfx, sJetty, sizeSpecial, sizeSpecial);
					if (collider) {
						layer.addCollider(sJetty, sizeSpecial, 3, sizeSpecial, "platform " + item.key, Colors.cyan, true);
						layer.addCollider(sJetty.moved(1,0,1), sizeSpecial, 3, sizeSpecial, "dock#" + item.key, Colors.white, false);
					}
				}

				// hovWater is subtracted so part of the sprite sits below the water plane.
				s.mat.Row3.Y = varH *0.5f - hovWater;

				SwampBase.drawSprite("mangroves", layer.gfx, s, size, varH);
				

				// The second sprite is turned 90° and drawn smaller and lower, so it crosses the
				// first.
				s.steer( 0, 90, 0);
				s.mat.Row3.Y = varH *0.2f - hovWater;
				SwampBase.drawSprite("mangroves", layer.gfx, s, size*0.7f, varH*0.9f);
				
				// The canopy is added only on non-salty cells. mangroves1 uses its own textures
				// and doubles the cross height through factor.
				if (wSalt < 0) {
					string leafroof = layer.name == "mangroves1" ? "leafroof":"leafroof2";
					string leafcross = layer.name == "mangroves1" ? "leafroof3" :"leafroof4";
					float factor = layer.name == "mangroves1" ? 2 : 1;

					float sizeRoof = size*1.8f;

					s.mat.Row3.Y = varH *0.6f-0.5f;
					s.steer( 0, 45, 0);
					SwampBase.drawSprite(leafcross, layer.gfx, s, sizeRoof, varH*0.5f*factor);
				
					s.steer( 0, 90, 0);
					SwampBase.drawSprite(leafcross, layer.gfx, s, sizeRoof, varH*0.5f*factor);

					s.mat.Row3.Y = varH *0.7f;
					s.steer( 0,0, 3);
					// Layers other than mangroves1 bring the flat roof down to 0.5 × varH.
					if (layer.name!= "mangroves1") s.mat.Row3.Y = varH *0.5f;
					SwampBase.drawFlat(leafroof, layer.gfx, s, sizeRoof, sizeRoof);
				}

			}
			return spawn;
		}

		public static bool spawnBlossomGroup(RessourceGrid3<GridItem3> layer, GridItem3 item, bool collider, System3D cam)
		{
			layer.wind = new Vector4(0.1f, 0.8f, 2.5f, -0.5f);

			Vector4 p = item.sys.Pos;
			float wDepth = SwampBase.wDepth(p);
			float wSalt = SwampBase.wSalt(p) - 0.6f;

			bool spawn = wDepth > 0.6f && wSalt < 0;

			if (spawn) {
				// The loop compares a uint with a float, so a non-whole count rounds up. For
				// example, howMany 3.2 gives 4 blossoms.
				float howMany = Noise.fNoise1D(item.seed + 100) * 10;
				System3D s = item.sys.clone();
				for (uint i = 0; i < howMany; i++) {
					uint seed = item.seed + i * 20;
					float ox = (Noise.fNoise1D(seed + 200) - 0.5f) * 4;
					float oz = (Noise.fNoise1D(seed + 300) - 0.5f) * 4;
					// Offsets are taken from the copy s, so each blossom sits within ±2 of the
					// group's original position. After the loop, item.sys holds the last blossom's
					// system.
					item.sys = s.moved(ox, 0, oz);
					spawnBlossom(layer, item, collider, cam, item.seed + i * 20);
				}
			}
			return spawn;
		}


		public static bool spawnBlossom(RessourceGrid3<GridItem3> layer, GridItem3 item, bool collider, System3D cam, uint seed)
		{

			float t1 = Noise.fNoise1D(seed) * 360;
			// t2 sets the size and t3 the lift, so the blossom height is t2 / 2 × t3.
			float t2 = Noise.fNoise1D(seed + 1) * 0.25f + 0.25f;
			float t3 = Noise.fNoise1D(seed + 2) * 0.5f + 0.1f;

			float t4 = Noise.fNoise1D(seed + 3);


			item.sys = new System3D(item.sys.Pos, 0, t1, 0); // y rot 0..360
			item.sys.mat.Row3.Y = t2 / 2 * t3;

			string type = SwampBase.select(t4, new string[] { "blossom1", "blossom2", "blossom3", "blossom4" });
			SwampBase.drawCross(type, layer.gfx, item.sys, t2 * 2, t2, 1);
			return true;
		}




	}
}
