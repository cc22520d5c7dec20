/*
 * Holds scene data for locations linked by exits, plus a countdown timer. Tween counts down from
 * the value given to reset, and value() reports the remaining fraction: 1 right after reset, 0
 * when done.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;


using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.shader;
using OTK3.mesh;

using System.Windows.Forms;
using System.Collections.Generic;

namespace OTK3._apps.riddle
{
	class Location {
		public string imgName;
		public List<Exit> exits = new List<Exit>();
		public Vector4 pos;
		public float horizon;
		public float ang;

		public Location(string imgName) {
			this.imgName = imgName;
		}
	}
	class Exit {
		public Vector4 scenePos;
		public Location target;

		public Exit(Vector4 scenePos, Location target) {
			this.scenePos = scenePos;
			this.target = target;
		}
	}
	class Tween {
		float val;
		float maxV;
		public bool stopped;

		public Tween() {
		}
		public float value() {
			if(maxV>0) {
				return val/maxV;
			}
			return 0;
		}
		public bool busy() {
			return val>0;
		}
		public void reset(float maxV) {
			this.maxV = maxV;
			this.val = maxV;
		}
		/// <summary>
		/// stopped is true only on the update that overshoots below zero; reset(2) then update(0.5)
		/// leaves value() at 0.75.
		/// </summary>
		public void update(double elapsed) {
			stopped = false;
			if(val>0) {
				val -= (float)elapsed;
			}
			if(val<0) {
				val = 0;
				stopped = true;
			}
		}
	}
}
