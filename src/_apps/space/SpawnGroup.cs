/*
 * Spawns on a timer. The caller sets numItems to the live count, and update counts timer down by
 * elapsed. Once the timer is below zero and the group is under maxItems, update returns true with
 * a random point at 0.9 × visRad from the origin.
 */
using System;
using OpenTK;
using OTK3.basic;
using OTK3.logics;
using OTK3.math;
using OTK3.mesh;
using OTK3.move;
using OTK3.sdf;

namespace OTK3._apps.space
{
	class SpawnGroup
	{
		float spawnTime;
		public float visRad;

		float timer;
		int maxItems;
		public int numItems;
		
		Noise rnd = new Noise(456);

		public SpawnGroup(float spawnTime, float visRad, int maxItems)
		{
			this.spawnTime = spawnTime;
			this.visRad = visRad;
			this.maxItems = maxItems;
		}

		public bool update(float elapsed, out Vector4 p)
		{
			p = new Vector4(0,0,0,1);
			bool spw = false;
			timer -= elapsed;
			// While at the cap the timer is held at spawnTime, so the first spawn after dropping
			// below the cap waits a full period.
			if (numItems >= maxItems) {
				timer = spawnTime;
			} else
			if (timer < 0) {
				Vector3 offs = rnd.nextVector3(true);
				offs.Normalize();
				offs *= visRad * 0.9f;

				p.Xyz = offs;
				spw = true;
				timer = spawnTime;
			}

			return spw;
		}
	}
}
