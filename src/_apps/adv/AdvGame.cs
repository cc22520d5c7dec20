using System;
using System.Collections.Generic;
using System.IO;
using OpenTK;

using OTK3._main;
using OTK3.basic;
using OTK3.io;
using OTK3.logics;
using OTK3.sound;

namespace OTK3._apps.adv
{
	/// <summary>
	/// Point-and-click game run as an App. A scene is a handler that fills an AdvScene (layers,
	/// areas) and answers the pending command with exec rules; it runs again after every command.
	/// Clicks: a verb icon picks comm, an item icon picks item for "use with", an area then sets
	/// state "command" to "comm spot" or "use item with spot" (go, take, look and use only on areas
	/// listing the verb, use with on any area that has verbs). Rules set it to "done"; a "go" to an
	/// area named after a scene enters it, an "exit" area closes the game.
	/// </summary>
	class AdvGame : App
	{
		static string[] verbs = { "use", "use with", "go", "take", "look" };
		static Random rnd = new Random();
		static HWTexture white = new HWTexture(1, 1, Vector4.One);

		/// prefix of the pack entry names
		public string path = "";
		public string playingMusic = "", sndKlick = "";
		public AssetPack pack = new AssetPack();
		/// icon sheet: iconTiles square tiles per row, tile i is the i-th name given to setIcons
		public HWTexture texIcons;
		public int iconTiles = 8;
		/// replies to commands no rule handled, by command ("look door"); '#' and '|' as in addMessage
		public Dictionary<string, string> stdComments = new Dictionary<string, string>();
		public Dictionary<string, Action<AdvScene>> scenes = new Dictionary<string, Action<AdvScene>>();
		/// pages still to show, the first on screen; a click turns the page
		public List<string> messages = new List<string>();
		/// verb, item and area (spot) of the last command
		public string comm = "", item = "", spot = "";
		public string sceneName = "";
		public AdvScene current;

		StateMachine sm = new StateMachine();
		List<string> icons = new List<string>(), bar = new List<string>();
		Dictionary<string, HWTexture> assets = new Dictionary<string, HWTexture>();
		string nextScene, music, status = "";
		MciPlayer sfx = new MciPlayer();
		HWLayer quad = new HWLayer(FillMode.Faces, BlendFunc.Alpha);
		/// the 1920x1080 frame in window pixels
		Rect frame = new Rect(0, 0, 1920, 1080);
		const float icon = 48;

		public AdvGame()
		{
			quad.depthTest = quad.depthWrite = false;
		}

		public Dictionary<string, string> states { get { return sm.states; } }

		public virtual void initStory() {}
		/// called after every command, to reply to what no rule handled
		public virtual void checkFails() {}

		public void addScene(string name, Action<AdvScene> handler, int n)
		{
			// n is taken as the game gives it; it does not change how the scene runs
			scenes[name] = handler;
		}

		public void setIcons(string names)
		{
			icons = new List<string>(names.Split(';'));
		}

		/// texture of path + name from the pack, loaded once; null when the pack lacks it
		public HWTexture getAsset(string name)
		{
			HWTexture t;
			if (!assets.TryGetValue(name, out t))
			{
				MemoryStream s = pack.tryRead(path + name);
				assets[name] = t = s == null ? null : new HWTexture(s.ToArray());
			}
			return t;
		}

		/// queues one of the '#'-separated replies, split into pages at '|'
		public void addMessage(string m)
		{
			if (m == "") return;
			string[] alt = m.Split('#');
			messages.AddRange(alt[rnd.Next(alt.Length)].Split('|'));
		}

		/// <summary>
		/// StateMachine.exec (all tests before any set); when it applies, a "msg" set is queued with
		/// addMessage and a "nextScene" set is entered after the current handler.
		/// </summary>
		public bool exec(string rules)
		{
			if (!sm.exec(rules)) return false;
			string s;
			if (states.TryGetValue("msg", out s)) { states.Remove("msg"); addMessage(s); }
			if (states.TryGetValue("nextScene", out s)) { states.Remove("nextScene"); nextScene = s; }
			return true;
		}

		/// answers verb on the area spot ("name" or "name/sub") as a click does
		public void command(string verb, string item, string spot)
		{
			comm = verb;
			this.item = item;
			this.spot = spot;
			string cmd = verb == "use with" ? "use " + item + " with " + spot : verb + " " + spot, s;
			messages.Clear();
			exec("command:" + cmd);
			build();
			if (verb == "go" && nextScene == null && scenes.ContainsKey(spot)) nextScene = spot;
			if (sm.readState("command") != "done" && stdComments.TryGetValue(cmd, out s)) addMessage(s);
			checkFails();
			update();
		}

		/// enters the scenes rules asked for, then rebuilds the current one with no command pending
		internal void update()
		{
			while (nextScene != null)
			{
				sceneName = nextScene;
				nextScene = null;
				build();
			}
			exec("command:done");
			build();
		}

		void build()
		{
			current = new AdvScene(this);
			Action<AdvScene> h;
			if (scenes.TryGetValue(sceneName, out h)) h(current);
		}

		Rect iconRect(int i)
		{
			return new Rect(8 + i * (icon + 6), viewport.Height - icon - 4, icon, icon);
		}

		public override void mainloop(Rect viewport, InputData input)
		{
			if (current == null)
			{
				initStory();
				update();
			}
			if (playingMusic != music) window.audio.playMusic(music = playingMusic);
			bar = new List<string>(verbs);
			bar.AddRange(icons.FindAll(n => sm.readState(n) == "inv"));
			if (!bar.Contains(item)) item = "";
			float k = Math.Min(viewport.Width / 1920f, (viewport.Height - icon - 8) / 1080f);
			frame = new Rect((viewport.Width - 1920 * k) / 2, (viewport.Height - icon - 8 - 1080 * k) / 2, 1920 * k, 1080 * k);

			float mx = input.mpos.X, my = input.mpos.Y;
			int ic = -1;
			for (int i = 0; i < bar.Count; i++) if (iconRect(i).containsPoint(mx, my)) ic = i;
			AdvScene.Area a = current.areaAt((mx - frame.X) / k - 960, 540 - (my - frame.Y) / k);
			if (a != null && a.verbs.Length == 0) a = null;
			status = (comm == "use with" ? "use " + item + " with " : comm + " ") + (ic >= 0 ? bar[ic] : a != null ? a.name : "");
			if (!input.mClick) return;

			if (messages.Count > 0) messages.RemoveAt(0);
			else if (ic >= 0)
			{
				bool verb = ic < verbs.Length;
				comm = verb ? bar[ic] : "use with";
				item = verb ? "" : bar[ic];
			}
			else if (a != null && Array.IndexOf(a.verbs, "exit") >= 0) close();
			else if (a != null && (comm == "use with" ? item != "" : Array.IndexOf(a.verbs, comm) >= 0))
			{
				sfx.playSound(sndKlick, SoundType.WAV);
				command(comm, item, a.spot);
			}
		}

		public override void render(HWRenderer renderer)
		{
			renderer.clearScreen(0);
			renderer.setViewport(guiView);
			Vector4 all = new Vector4(0, 0, 1, 1);
			foreach (HWTexture t in current.layers) draw(renderer, t, frame, all, Vector4.One);
			float u = 1f / iconTiles, v = texIcons.tw * u / texIcons.th;
			for (int i = 0; i < bar.Count; i++)
			{
				Rect r = iconRect(i);
				if (bar[i] == comm || bar[i] == item) draw(renderer, white, r.inflated(3, 3), all, new Vector4(1, 0.8f, 0.2f, 1));
				int n = icons.IndexOf(bar[i]), x = n % iconTiles, y = n / iconTiles;
				draw(renderer, texIcons, r, new Vector4(x * u, y * v, x * u + u, y * v + v), Vector4.One);
			}
			guiRenderer.clear();
			if (messages.Count > 0)
			{
				Rect m = new Rect(frame.X + frame.Width / 8, frame.Y + 12, frame.Width * 3 / 4, 120);
				draw(renderer, white, m, all, new Vector4(0, 0, 0, 0.75f));
				guiRenderer.writeText(messages[0], m, m, "h1", "center", true, Vector4.One, false);
			}
			float sx = iconRect(bar.Count).X + 10;
			guiRenderer.writeText(status, new Rect(sx, viewport.Height - icon - 4, viewport.Width - sx, icon), viewport, "h1", "left", false, Vector4.One, false);
			guiRenderer.render(guiView, renderer);
		}

		/// texture t (uv = u0, v0, u1, v1) on window rect r, tinted by c
		void draw(HWRenderer renderer, HWTexture t, Rect r, Vector4 uv, Vector4 c)
		{
			quad.clear();
			quad.setSampler("diffuse", t);
			quad.writeData("vcolor", c, c, c, c);
			quad.writeData("vtexcoord", new Vector2(uv.X, uv.Y), new Vector2(uv.Z, uv.Y), new Vector2(uv.Z, uv.W), new Vector2(uv.X, uv.W));
			quad.writeQuad(new Vector4(r.X, r.Y, 0, 1), new Vector4(r.X + r.Width, r.Y, 0, 1), new Vector4(r.X + r.Width, r.Y + r.Height, 0, 1), new Vector4(r.X, r.Y + r.Height, 0, 1));
			renderer.drawLayer(quad);
		}
	}
}
