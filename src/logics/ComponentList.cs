/*
 * Keeps per-entity state. StateMachine evaluates string commands that test and set named string
 * states. ComponentList stores one component per entity id in two parallel dense lists, with a
 * dictionary from id to index. Removals arrive as id lists and are applied by moving the last
 * entry into the freed slot, so the lists stay packed but their order is not kept. Removed
 * components go to a capped pool that tryPool hands back for reuse.
 */
using System;
using System.Collections.Generic;

namespace OTK3.logics
{
	class StateMachine
	{
		public Dictionary<string, string> states = new Dictionary<string, string>();

		public string readState(string name)
		{
			if (states.ContainsKey(name))
			{
				return states[name];
			}
			return "";
		}
			
		/// <summary>
		/// Splits the command on ';' into entries of the form 'name?test:set', where '*' or an
		/// absent part means no test or no set. Every test reads the states as they were before
		/// this call, and the sets are applied only if all tests passed. For example,
		/// 'door?shut:open;lamp:on' sets door=open and lamp=on only when door is shut. A test on a
		/// missing state fails.
		/// </summary>
		public bool exec(string cmd)
		{
			string[] a3 = cmd.Split(new char[] { ';' });

			List<string> newStates = new List<string>();
			bool res = true;

			for (int i=0; i < a3.Length; i++)
			{				
				string[] a2 = a3[i].Split(new char[] { ':' });

				string[] a1 = a2[0].Split(new char[] { '?' });
				string stateName = a1[0];
				string testValue = a1.Length > 1 ? a1[1] : "*";
				string setValue = a2.Length > 1 ? a2[1] : "*";

				if (setValue != "*")
				{
					newStates.Add(stateName);
					newStates.Add(setValue);
				}

				if (testValue!="*")
				{
					if (!states.ContainsKey(stateName) || states[stateName]!=testValue)
					{
						res = false;
					}
				}
			}

			if (res)
			{
				for (int i = 0; i < newStates.Count; i += 2)
				{
					string stateName = newStates[i];
					string newValue = newStates[i + 1];

					if (!states.ContainsKey(stateName))
					{
						states.Add(stateName, newValue);
					}
					else
					{
						states[stateName] = newValue;
					}
				}
			}
			return res;
		}
	}
	
	//	------------------------------------------------------------------------

	class ComponentList<T> : cList
	{
		public static Random rnd = new Random();
		public string name = "";
		public List<T> components = new List<T>();
		public List<uint> entities = new List<uint>();
		public Dictionary<uint, int> arrayPosFor = new Dictionary<uint, int>();

		public ComponentList(string name="")
		{
			this.name = name;
		}

		List<uint> garbage = new List<uint>();
		List<T> pool = new List<T>();
		
		// -------------------------------------------

		public bool tryPool(out T newItem)
		{
			if (pool.Count == 0)
			{
				newItem = default(T);
				return false;
			}

			newItem = pool[0];
			pool.RemoveAt(0);
			return true;
		}

		// -------------------------------------------
		public int length()
		{
			return components.Count;
		}

		// -------------------------------------------
		public string dump()
		{
			string s = name + " ";

			int n = components.Count;
			for (int i = 0; i < n; i++)
			{
				uint e = entities[i];
				var component = components[i];
				s += e + " " + component + "\n";
			}
			return s;
		}

		public string dump2()
		{
			return name + " - e:"+ components.Count + " p:"+pool.Count;
		}

		// -------------------------------------------
		public void clear()
		{
			components.Clear();
			entities.Clear();
			arrayPosFor.Clear();
			garbage.Clear();
			pool.Clear();
			Console.WriteLine("list cleared.");
		}

		// -------------------------------------------
		public void addFor(uint e, T component)
		{
			// The new index is the current count, so arrayPosFor matches the position in both
			// lists. Dictionary.Add throws if the entity already has a component.
			int ix = components.Count;
			arrayPosFor.Add(e, ix);
			entities.Add(e);
			components.Add(component);
		}

		// -------------------------------------------
		public bool tryGetFor(uint e, out T component)
		{
			int i;
			bool res = arrayPosFor.TryGetValue(e, out i);
			component = res ? components[i] : default(T);
			return res;
		}

		// -------------------------------------------
		public T getFor(uint e)
		{
			int i;
			bool res = arrayPosFor.TryGetValue(e, out i);
			return res ? components[i] : default(T);
		}

		// -------------------------------------------
		public uint getAnyE()
		{
			// Picks a uniform random index. The list must not be empty, because index 0 would then
			// be out of range.
			int ri = (int)(rnd.NextDouble() * components.Count);
			return entities[ri];
		}

		// -------------------------------------------
		public void removeFor(uint e, bool lockAccess)
		{
			// Only queues the id. Removal happens in garbageCollector or in the next kill call.
			garbage.Add(e);
		}

		// -------------------------------------------
		public delegate void Del(uint e, T component);

		public void forAll(Del callback)
		{
			int alen = components.Count;
			for (int i = 0; i < alen; i++)
			{
				callback(entities[i], components[i]);
			}
		}

		// -------------------------------------------
		public void garbageCollector()
		{
			if (garbage.Count > 0)
			{
				kill(garbage);
				garbage.Clear();
			}
		}

		// -------------------------------------------
		public void kill(List<uint> kills)
		{
			// Ids queued by removeFor are flushed first, and then the given list is processed.
			if (garbage.Count > 0)
			{
				killList(garbage);
				garbage.Clear();
				Console.WriteLine("GC " + name);
			}
			killList(kills);
		}

		// -------------------------------------------
		private void killList(List<uint> kills)
		{
			// newCount is the index of the last live entry. Trace: components [A,B,C,D] belong to
			// ids 1..4, and id 2 is killed. D moves to slot 1, id 4 maps to 1, newCount drops to
			// 2, and the tail cut leaves [A,D,C]. Ids with no component, including repeats, are
			// skipped.
			int newCount = components.Count - 1;
			int klen = kills.Count;
			for (int i = 0; i < klen; i++)
			{
				uint e = kills[i];
				int poi;

				if (arrayPosFor.TryGetValue(e, out poi))
				{
					T removeMe = components[poi];
					pool.Add(removeMe);

					if (poi != newCount)
					{
						components[poi] = components[newCount];
						entities[poi] = entities[newCount];
						arrayPosFor[entities[newCount]] = poi;
					}
					newCount--;
					arrayPosFor.Remove(e);
				}
			}

			int rem = components.Count - (newCount + 1);
			if (rem > 0)
			{
				components.RemoveRange(newCount + 1, rem);
				entities.RemoveRange(newCount + 1, rem);
			}


			// Keeps the 50 oldest pooled components and drops any newer ones beyond that.
			int poolExcess = pool.Count - 50;
			if (poolExcess > 0)
			{
				pool.RemoveRange(50, poolExcess);
			}
		}

		// -------------------------------------------
		public void killOld(List<uint> kills)
		{
			int klen = kills.Count;
			int newCount = components.Count;

			for (int i = 0; i < klen; i++)
			{
				uint e = kills[i];
				int poi;

				if (arrayPosFor.TryGetValue(e, out poi))
				{
					Console.WriteLine("component killed for " + e);
					newCount--;

					if (poi != newCount)
					{
						components[poi] = components[newCount];
						entities[poi] = entities[newCount];
						arrayPosFor[entities[newCount]] = poi;
					}
					arrayPosFor.Remove(e);
				}
				else
				{
					Console.WriteLine("n.a.: " + e);
				}
			}

			int rem = components.Count - newCount;
			if (rem > 0)
			{
				components.RemoveRange(newCount, rem);
				entities.RemoveRange(newCount, rem);
			}
		}
	}
}
