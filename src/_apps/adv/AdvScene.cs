using System;
using System.Collections.Generic;
using OTK3.basic;

namespace OTK3._apps.adv
{
	/// <summary>
	/// One screen of an AdvGame as its handler builds it: picture layers (each a whole 1920x1080
	/// frame, drawn in order) and click areas in frame units (origin at the centre, y up).
	/// </summary>
	class AdvScene
	{
		public class Area
		{
			public string name;
			public int sub, layer;
			public string[] verbs;
			public float x0, y0, x1, y1;

			/// the name rules use: "name", or "name/sub" when sub is not 0
			public string spot { get { return sub == 0 ? name : name + "/" + sub; } }
		}

		public AdvGame game;
		public List<HWTexture> layers = new List<HWTexture>();
		public List<Area> areas = new List<Area>();

		public AdvScene(AdvGame game)
		{
			this.game = game;
		}

		/// image relative to game.path, read from the pack; an image the pack lacks adds nothing
		public void addLayer(string image)
		{
			HWTexture t = game.getAsset(image);
			if (t != null) layers.Add(t);
		}

		/// <summary>
		/// Area from (x, y) by w and h, either sign, with '|'-separated verbs. A higher layer lies
		/// above the lower ones; an area without verbs only takes clicks away from those below it.
		/// </summary>
		public void defArea(string name, int sub, string verbs, float x, float y, float w, float h, int layer = 0)
		{
			areas.Add(new Area { name = name, sub = sub, layer = layer, verbs = verbs == "" ? new string[0] : verbs.Split('|'),
				x0 = Math.Min(x, x + w), x1 = Math.Max(x, x + w), y0 = Math.Min(y, y + h), y1 = Math.Max(y, y + h) });
		}

		/// the area at frame point (x, y): the highest layer, of one layer the last defined; null if none
		public Area areaAt(float x, float y)
		{
			Area hit = null;
			foreach (Area a in areas)
				if (x >= a.x0 && x <= a.x1 && y >= a.y0 && y <= a.y1 && (hit == null || a.layer >= hit.layer)) hit = a;
			return hit;
		}
	}
}
