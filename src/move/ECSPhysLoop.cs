using System.Collections.Generic;
using OpenTK;
using OTK3.logics;
using OTK3.sdf;

namespace OTK3.move
{
	/// <summary>
	/// Collides the dynamic sphere hulls against every other hull's sdfStatic shape and keeps the
	/// contacts as events. Each contact is stored twice, once seen from each side, keyed
	/// "candidate|opponent|opponent key". An event reads Enter on its first step, Touching while the
	/// contact lasts and Leave on the step after it ends; it is dropped on the next step.
	/// </summary>
	internal class ECSPhysLoop
	{
		public ComponentList<PhysComponent> hulls = new ComponentList<PhysComponent>("hulls");
		public Dictionary<string, CollisionEvent> collisions = new Dictionary<string, CollisionEvent>();
		HashSet<string> touched = new HashSet<string>();
		List<string> kills = new List<string>();

		/// <summary>
		/// Resolves the dynamic hulls of list (moved by PhysComponent.update or by the app) against
		/// the static shapes and refreshes collisions.
		/// </summary>
		public void testAll(ComponentList<PhysComponent> list)
		{
			kills.Clear();
			foreach (var c in collisions) if (c.Value.state == CollisionState.Leave) kills.Add(c.Key);
			foreach (var k in kills) collisions.Remove(k);
			touched.Clear();

			var comps = list.components;
			foreach (var h in comps) if (h.sdfStatic != null) h.sdfStatic.dirty = true;

			for (int i = 0; i < comps.Count; i++)
			{
				PhysComponent a = comps[i];
				if (!a.dynamic || a.rad < 0) continue;
				for (int j = 0; j < comps.Count; j++)
				{
					PhysComponent b = comps[j];
					if (i == j || b.sdfStatic == null || !b.sdfStatic.active) continue;
					bool block = a.solid && b.solid;
					Matrix4 inv = b.sys.mat.Inverted();

					if (block && a.sweepTest) sweep(a, b, inv);

					string key;
					Vector4 p = a.sys.Pos;
					float d = dist(b, b.sdfStatic, inv, p, out key, a.rad);
					SDF s = b.sdfStatic;
					if (d < 0 && b.sdfDetail != null)
					{
						s = b.sdfDetail;
						d = dist(b, s, inv, p, out key, a.rad);
					}
					if (d >= 1e-3f) continue;

					Vector3 n = -s.getGradient(s.sys == b.sys ? p : p * inv);
					if (s.sys != b.sys) n = (new Vector4(n, 0) * b.sys.mat).Xyz;
					if (block && d < 0)
					{
						a.sys.mat.Row3.Xyz -= n * d * b.rigidity;
						float vn = Vector3.Dot(a.velocity, n);
						if (vn < 0) a.velocity -= n * vn;
					}
					if (a.report || b.report)
					{
						uint ea = list.entities[i], eb = list.entities[j];
						string ka = a.sdfStatic != null ? a.sdfStatic.key : "";
						add(new CollisionEvent(ea, ka, eb, key, n));
						add(new CollisionEvent(eb, key, ea, ka, -n));
					}
				}
			}

			foreach (var h in comps) h.last = h.sys.Pos;
			foreach (var c in collisions)
			{
				CollisionEvent ev = c.Value;
				if (!touched.Contains(c.Key)) ev.state = CollisionState.Leave;
				else ev.state = ev.state == CollisionState.Create ? CollisionState.Enter : CollisionState.Touching;
			}
		}

		// distance of p to shape s of hull b, in world units
		static float dist(PhysComponent b, SDF s, Matrix4 inv, Vector4 p, out string key, float r)
		{
			return s.distance(s.sys == b.sys ? p : p * inv, out key, r);
		}

		// puts a back to where its path since the last step first touches b
		static void sweep(PhysComponent a, PhysComponent b, Matrix4 inv)
		{
			Vector4 p0 = a.last, p1 = a.sys.Pos;
			if ((p1 - p0).Length < 1e-4f) return;
			SDF s = b.sdfStatic;
			bool local = s.sys != b.sys;
			string k;
			if (dist(b, s, inv, p1, out k, a.rad) < 0) return;
			float t = s.castRay(local ? p0 * inv : p0, local ? p1 * inv : p1, a.rad);
			if (t > 0 && t < 1) a.sys.mat.Row3 = p0 * (1 - t) + p1 * t;
		}

		void add(CollisionEvent ev)
		{
			string k = ev.eCandidate + "|" + ev.eOpponent + "|" + ev.keyOpponent;
			touched.Add(k);
			CollisionEvent old;
			if (collisions.TryGetValue(k, out old)) old.dir = ev.dir;
			else collisions.Add(k, ev);
		}
	}
}
