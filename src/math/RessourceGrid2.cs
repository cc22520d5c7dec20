/*
 * Maintains procedurally placed items on a grid of cells around a moving position, keyed by
 * 'x|y|z' strings, with y fixed at 0 for generation. A collect call rebuilds only when the
 * position enters a new cell or after killKey. A rebuild drops items not refreshed during the
 * previous rebuild and clears all refresh flags. It then visits nearby cells, refreshing items it
 * finds and creating new ones where eval and the noise density check allow. Killed keys wait in
 * regenerating on a countdown that updateKeyRegeneration decreases, and findNearest2 skips them.
 */
using System;
using System.Collections.Generic;
using OpenTK;

namespace OTK3.math
{
	//	------------------------------------------------------------------------

	class RessourceGrid2<T> where T : GridItem, new()
	{
		public uint initialSeed;
		public float cellSize = 1f;
		public float scatter = 1f;
		public int viewRad = 3;
		public float regeneration = 10;
		public float density = 1;

		public Dictionary<string, T> items2 = new Dictionary<string, T>();
		public Dictionary<string, float> regenerating = new Dictionary<string, float>();

		List<string> kills = new List<string>();


		public int cx;
		public int cy;
		public int cz;
		private string lastKey = "";
		private bool dirty = true;

		public string name;
		public int statGenerated;
		public int statKilled;
		Random rnd = new Random();

		public bool rebuild = true;

		public RessourceGrid2(uint seed, float cellSize, int viewRad, float regeneration, float density, string name="")
		{
			this.name = name;
			this.initialSeed = seed;
			this.cellSize = cellSize;
			this.viewRad = viewRad;
			this.regeneration = regeneration;
			this.density = density;
		}
		//	-------------------------------------------------------------------
		public void killKey(string key)
		{
			if (!regenerating.ContainsKey(key))
			{
				// The timer is regeneration scaled by a random factor in [0.8, 1.2). Setting dirty
				// forces the next collect to rebuild even within the same cell.
				regenerating.Add(key, (float)(rnd.NextDouble() * 0.4f + 0.8f) * regeneration);
				Console.WriteLine("------------------- killing " + key);
				dirty = true;
			}
		}

		public void updateKeyRegeneration(double elapsed)
		{
			if (regeneration <= 0) return;

			List<string> lst = new List<string>(regenerating.Keys);
			foreach (string key in lst)
			{
				// Only keys without a live item in items2 count down. Once a timer drops below
				// zero, the key is forgotten.
				if (!items2.ContainsKey(key))
				{
					regenerating[key] -= (float)elapsed;
					if (regenerating[key] < 0)
					{
						regenerating.Remove(key);
						Console.WriteLine("--------------- regenerated: " + key);
					}
				}
			}
		}
		//	-------------------------------------------------------------------
		public float findNearest(Vector4 pos, float minD, T fnd, out T nearest)
		{
			foreach (var item in items2)
			{
				T c = item.Value;
				float d = (c.sys.Pos - pos).Xyz.Length;
				if (minD < 0f || d < minD)
				{
					minD = d;
					fnd = c;
				}
			}

			nearest = fnd;
			return minD;
		}
		//	-------------------------------------------------------------------
		public float findNearest2(Vector4 pos, float minD, out T nearest, out string key)
		{
			T fnd = default(T);
			string foundKey = "";


			foreach (var item in items2)
			{
				T c = item.Value;
				float d = (c.sys.Pos.Xyz - pos.Xyz).Length;

				// Cells still regenerating are skipped. If none qualifies, the method returns
				// default(T) and an empty key.
				if (!regenerating.ContainsKey(item.Key))
				{
					if (minD < 0f || d < minD)
					{
						minD = d;
						fnd = c;
						foundKey = item.Key;
					}
				}
			}

			nearest = fnd;
			key = foundKey;
			return minD;
		}

		//	-------------------------------------------------------------------
		public bool collect(Vector4 pos, Evaluation eval=null)
		{
			return collectSpiral(pos, eval, viewRad);
		}
		
		public bool collectSpiral(Vector4 pos, Evaluation eval, int r)
		{
			statGenerated = 0;
			statKilled = 0;

			cx = (int)Math.Floor(pos.X / cellSize);
			cy = 0;
			cz = (int)Math.Floor(pos.Z / cellSize);
			string key = cx + "|" + cy + "|" + cz;

			if (lastKey == key && !dirty) return false;
			rebuild = true;
			lastKey = key;

			//--------

			kills.Clear();
			// Removes items the previous rebuild did not refresh. As a result, a cell that leaves
			// the view survives one extra rebuild.
			foreach (var item in items2)
			{
				T c = item.Value;
				if (!c.refreshed)
				{
					statKilled++;
					kills.Add(item.Key);
				}
				c.refreshed = false;
			}
			foreach (string s in kills)
			{
				items2.Remove(s);
			}

			//--------
			int ring_size = r * 2 + 1;
			int area = ring_size * ring_size;
			var y = r;
			var x = r;
			var seg_len = 1;
			var dir = 0;
			var i = 0;
			while (i < area)
			{
				for (var j = 0; j < seg_len; ++i, ++j)
				{
					// The local spiral y becomes the world z offset.
					var dx = x - r + (int)Math.Floor(pos.X / cellSize);
					var dz = y - r + (int)Math.Floor(pos.Z / cellSize);
					getItem(dx, 0, dz, eval);

					switch (dir)
					{
						case 0: ++x; break;
						case 1: --y; break;
						case 2: --x; break;
						case 3: ++y; break;
					}
				}

				dir = (dir + 1) % 4;
				if (dir % 2 == 0)
				{
					++seg_len;
				}

			}
			
			dirty = false;
			return true;
		}
		
		
		//	-------------------------------------------------------------------

		private void getItem(int gx, int gy, int gz, Evaluation eval)
		{
			float value = 1;

			if (eval != null)
			{
				float fx = gx * cellSize;
				float fy = gy * cellSize;
				float fz = gz * cellSize;
				value = eval(new Vector4(fx, fy, fz, 1f));
			}
			string key = gx + "|" + gy + "|" + gz;


			
			if (regenerating.ContainsKey(key))
			{
				// A regenerating cell that is in view has its timer raised to at least 30% of
				// regeneration.
				regenerating[key] = Math.Max(regenerating[key], regeneration * 0.3f);
			}

			// Without eval, value stays 1, so every cell passes this 0.6 threshold.
			if (value > 0.6f)
			{
				T ressource;
				if (items2.TryGetValue(key, out ressource))
				{
					ressource.refreshed = true;
					return;
				}
				else
				{
					// The seed adds noise of the scaled cell coordinates to initialSeed. The item
					// is created only when the noise at that seed is below density.
					uint seed = initialSeed + Noise.uNoise3D((uint)(gx * 123), (uint)(gy * 456), (uint)(gz * 789));
					if (Noise.fNoise2D(seed, 0) < density)
					{
						statGenerated++;
						ressource = new T();
						ressource.init(key, seed, cellSize, scatter, gx, gy, gz);
						ressource.refreshed = true;
						items2.Add(key, ressource);
					}
				}
			}
		}

		//	-------------------------------------------------------------------
		public bool xcollectStd(Vector4 pos, Evaluation eval, int rx, int ry, int rz)
		{
			statGenerated = 0;
			statKilled = 0;
			
			// Rounds by adding 0.5 and then flooring, so negative coordinates round like positive
			// ones.
			int cx = (int)Math.Floor(pos.X / cellSize + 0.5);
			int cy = (int)Math.Floor(pos.Y / cellSize + 0.5);
			int cz = (int)Math.Floor(pos.Z / cellSize + 0.5);
			string key = cx + "|" + cy + "|" + cz;

			if (lastKey == key && !dirty) return false;
			rebuild = true;
			lastKey = key;

			//--------

			kills.Clear();
			foreach (var item in items2)
			{
				T c = item.Value;
				if (!c.refreshed)
				{
					statKilled++;
					kills.Add(item.Key);
				}
				c.refreshed = false;
			}
			foreach (string s in kills)
			{
				items2.Remove(s);
			}


			// Covers 2*rx by 2*rz cells, from -rx to rx-1, around the rounded cell. The key that
			// triggers a rebuild includes the rounded y, but generation always uses gy=0.
			for (var x = -rx; x < rx; x++)
				for (var z = -rz; z < rz; z++)
				{
					int gx = x + (int)Math.Floor(pos.X / cellSize + 0.5);
					int gy = 0;
					int gz = z + (int)Math.Floor(pos.Z / cellSize + 0.5);

					float value = 1;

					if (eval != null)
					{
						float fx = gx * cellSize;
						float fy = gy * cellSize;
						float fz = gz * cellSize;
						value = eval(new Vector4(fx, fy, fz, 1f));
					}
					key = gx + "|" + gy + "|" + gz;

					
					if (regenerating.ContainsKey(key))
					{
						regenerating[key] = Math.Max(regenerating[key], regeneration * 0.3f);
					}

					if (value > 0.6f)
					{
						T ressource;
						if (items2.TryGetValue(key, out ressource))
						{
							ressource.refreshed = true;
						}
						else
						{
							uint seed = initialSeed + Noise.uNoise3D((uint)(gx * 123), (uint)(gy * 456), (uint)(gz * 789));
							if (Noise.fNoise2D(seed, 0) < density)
							{
								statGenerated++;
								ressource = new T();
								ressource.init(key, seed, cellSize, scatter, gx, gy, gz);
								ressource.refreshed = true;
								items2.Add(key, ressource);
							}
						}
					}
				}
			dirty = false;
			return true;
		}
	}
}
