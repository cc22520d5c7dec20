/*
 * Issues entity ids and defers their deletion. killEntity queues an id, and update removes it from
 * every registered component list before marking the id free. New ids count up from 1, and freed
 * ids are handed out first, in dictionary enumeration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OTK3.logics
{
	class ECSWorld
	{
		//	------------------------------------
		public uint e = 0;
		public List<cList> components = new List<cList>();
		List<uint> kills = new List<uint>();
		Dictionary<uint, bool> free = new Dictionary<uint, bool>();

		//	------------------------------------
		public ECSWorld(params cList[] components)
		{
			this.components.AddRange(components);
		}

		// -------------------------------------------
		public uint newEntity()
		{
			if (free.Count > 0)
			{
				uint e = free.First().Key;
				free.Remove(e);
				return e;
			}

			e++;
			return e;
		}

		// -------------------------------------------
		public void killEntity(uint e)
		{
			kills.Add(e);
		}

		// -------------------------------------------
		public void clear()
		{
			int clen = components.Count;
			for (int i = 0; i < clen; i++)
			{
				cList cl = components[i];
				cl.clear();
			}
			kills.Clear();
			free.Clear();
			// Resetting the counter makes new ids start at 1 again.
			e = 0;
		}

		// -------------------------------------------
		public void update()
		{
			int clen = components.Count;
			for (int i = 0; i < clen; i++)
			{
				cList cl = components[i];
				cl.kill(kills);
			}

			// An id killed twice before reuse only logs a message and stays free once.
			if (kills.Count > 0)
			{
				int amt = kills.Count;
				for (int i = 0; i < amt; i++)
				{
					uint e = kills[i];

					if (free.ContainsKey(e))
					{
						Console.WriteLine("killed again: "+e);
						free[e] = true;
					}
					else
					{						
						free.Add(e, true);
					}
				}
				kills.Clear();
			}
		}
	}
}
