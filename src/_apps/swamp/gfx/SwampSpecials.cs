/*
 * Holds spawn callbacks for a grid layer. Each takes the layer, a grid item and a collider flag.
 * It draws into layer.gfx through SwampBase, may register a collider named with the item key, and
 * returns whether something was placed. Random values come from Noise.fNoise1D on item.seed plus
 * fixed offsets, so an item looks the same on every rebuild.
 */
using System;
using OpenTK;
using OTK3.basic;
using OTK3.mesh;
using OTK3.math;


namespace OTK3._apps.swamp.gfx
{
	class SwampSpecials
	{

		public static bool spawnLight(RessourceGrid3<GridItem3> layer, GridItem3 item, bool collider, System3D cam)
		{
			float size = 1;
			SwampBase.drawFlat("aura", layer.gfx, item.sys.moved(0, 0.01f, 0), size * 3, size * 3);
			// item.sys is changed here, so the sprite and the collider both use the lifted
			// position.
			item.sys = item.sys.moved(0, size * 0.5f, 0);
			SwampBase.drawSprite("light", layer.gfx, item.sys, size, size);
			if (collider) layer.addCollider(item.sys, size * 2, size * 2, size * 2, "light#" + item.key, Colors.green, false);
			return true;
		}

		public static bool spawnBox(RessourceGrid3<GridItem3> layer, GridItem3 item, bool collider, System3D cam)
		{
			float chance = 0.01f;
			uint cityId;
			// A cube keeps the sign, so this only tests wCity > 0. Chance is 0.01 by default, 0.8
			// inside a city, and 1 within 50 units of the origin.
			if ((float)Math.Pow(SwampBase.wCity(item.sys.Pos, out cityId), 3) > 0) chance = 0.8f;
			if (item.sys.Pos.Length < 50) chance = 1;

			// A larger chance lowers the threshold 1 - chance; for example, 0.8 gives a threshold
			// of 0.2.
			bool spawn = Noise.fNoise1D(item.seed) > 1 - chance;
			if (spawn) {
				float size = 0.8f;
				float varL = Noise.fNoise1D(item.seed + 3) * 1 + 0.5f;
				float rAlt = Noise.fNoise1D(item.seed + 1) * 3600;
				float rot = Noise.fNoise1D(item.seed + 2) * 360;

				System3D s = item.sys.moved(0, 0, 0).rotated(rot, rAlt, rAlt);
				SwampBase.drawBox("wood", "wood", "wood", layer.gfx, s, size * varL, size, size, 0.8f, 0);
				// The collider is 3 units larger per axis than the box and uses the unrotated
				// item.sys.
				if (collider) layer.addCollider(item.sys, size * varL + 3, size + 3, size + 3, "box#" + item.key, Colors.yellow, false);
			}
			return spawn;
		}

		public static bool spawnTech(RessourceGrid3<GridItem3> layer, GridItem3 item, bool collider, System3D cam)
		{
			float size = 0.5f;
			float rAlt = Noise.fNoise1D(item.seed + 1) * 3600;
			float rot = Noise.fNoise1D(item.seed + 2) * 10;
			float varType = Noise.fNoise1D(item.seed + 3);

			System3D s = item.sys.moved(0, 0, 0).rotated(rot, rAlt, rAlt);
			string type = SwampBase.select(varType, new string[] { "tech1", "tech2" });
			SwampBase.drawCross(type, layer.gfx, s, size, size, 1);
			if (collider) layer.addCollider(item.sys, size + 4, size + 4, size + 4, type + "#" + item.key, Colors.blue, false);
			return true;
		}

		public static bool spawnPOI(RessourceGrid3<GridItem3> layer, GridItem3 item, bool collider, System3D cam)
		{
			// Only the cell keyed "0|0" draws a tall marker; the method always returns false.
			if (item.key == "0|0") {
				Console.WriteLine(item.sys.Pos);
				SwampBase.drawCross("wood", layer.gfx, item.sys.moved(-layer.cellSize / 2, 80, -layer.cellSize / 2), 20, 200, 1);
			}
			return false;
		}
	}
}
