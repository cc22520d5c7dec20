using System;
using System.Collections.Generic;
using OpenTK;
using OTK3.sdf;

namespace OTK3.math
{
	/// <summary>
	/// Uniform hash grid of primitives keyed "x|y|z" (floored cell coordinates). Each item sits in
	/// the cell of its centre and is accepted only if its bounding sphere is at most
	/// maxRad * gridSize, so queries look that far beyond their own reach.
	/// </summary>
	class SpatialHashGrid
	{
		public float gridSize;
		public Vector3 debugColor;
		public float maxRad = 0.5f;
		public Dictionary<string, sdfPrimitiveGroup> grid = new Dictionary<string, sdfPrimitiveGroup>();
		Dictionary<sdfPrimitive, string> cellOf = new Dictionary<sdfPrimitive, string>();

		public SpatialHashGrid(float gridSize, Vector3 debugColor)
		{
			this.gridSize = gridSize;
			this.debugColor = debugColor;
		}

		/// <summary>
		/// False when the item is too big for this grid. Adding it again moves it to the cell of its
		/// current position.
		/// </summary>
		public bool tryAddItem(sdfPrimitive sdf)
		{
			if (sdf.bSphereRad > maxRad * gridSize) return false;
			string key = cellKey(sdf.sys.Pos.Xyz), old;
			if (cellOf.TryGetValue(sdf, out old))
			{
				if (old == key) return true;
				tryRemoveItem(sdf);
			}
			sdfPrimitiveGroup cell;
			if (!grid.TryGetValue(key, out cell)) grid.Add(key, cell = new sdfPrimitiveGroup());
			cell.members.Add(sdf);
			cellOf.Add(sdf, key);
			return true;
		}

		public bool tryRemoveItem(sdfPrimitive sdf)
		{
			string key;
			if (!cellOf.TryGetValue(sdf, out key)) return false;
			cellOf.Remove(sdf);
			sdfPrimitiveGroup cell = grid[key];
			cell.members.Remove(sdf);
			if (cell.members.Count == 0) grid.Remove(key);
			return true;
		}

		/// <summary>
		/// Adds the keys of the filled cells that can hold an item touching the sphere (pos, rad).
		/// </summary>
		public void collect(Vector3 pos, List<string> keys, float rad)
		{
			addCells(pos, rad + maxRad * gridSize, keys, null);
		}

		/// <summary>
		/// Adds, once each, the keys of the filled cells that can hold an item touching the segment
		/// from-to: samples at most a cell apart, each reaching half the step further.
		/// </summary>
		public void gridCast(Vector3 from, Vector3 to, List<string> keys)
		{
			float len = (to - from).Length;
			int n = Math.Max(1, (int)Math.Ceiling(len / gridSize));
			HashSet<string> seen = new HashSet<string>(keys);
			for (int i = 0; i <= n; i++)
			{
				addCells(Vector3.Lerp(from, to, i / (float)n), len / n * 0.5f + maxRad * gridSize, keys, seen);
			}
		}

		void addCells(Vector3 p, float r, List<string> keys, HashSet<string> seen)
		{
			for (int x = cell(p.X - r); x <= cell(p.X + r); x++)
				for (int y = cell(p.Y - r); y <= cell(p.Y + r); y++)
					for (int z = cell(p.Z - r); z <= cell(p.Z + r); z++)
					{
						string key = x + "|" + y + "|" + z;
						if (grid.ContainsKey(key) && (seen == null || seen.Add(key))) keys.Add(key);
					}
		}

		int cell(float v)
		{
			return (int)Math.Floor(v / gridSize);
		}

		string cellKey(Vector3 p)
		{
			return cell(p.X) + "|" + cell(p.Y) + "|" + cell(p.Z);
		}
	}
}
