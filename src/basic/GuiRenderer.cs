using System;
using System.Collections.Generic;
using OpenTK;

using OTK3._main;
using OTK3.layout;

namespace OTK3.basic
{
	/// <summary>
	/// Queues GUI quads (widgets and text) in window pixels and draws them in a pixel view. Quads
	/// keep their order: each run of quads on one texture is a layer of its own.
	/// </summary>
	class GuiRenderer
	{
		public GuiStyle style = new GuiStyle(0, 8, "", 12);

		const float pad = 4;
		static HWTexture white = new HWTexture(1, 1, Vector4.One);
		static string[] tags = { "h1b", "h1", "h2", "h3", "b" };
		List<HWLayer> layers = new List<HWLayer>();
		List<HWTexture> texs = new List<HWTexture>();
		int used = 0;

		struct Glyph
		{
			public char c;
			public GuiFont f;
			public float x;
		}

		public void clear()
		{
			used = 0;
		}

		/// <summary>drawSpots and drawCaptions, after clear() unless clearFirst is false</summary>
		public void draw(List<Hotspot> spots, bool clearFirst = true)
		{
			if (clearFirst) clear();
			drawSpots(spots);
			drawCaptions(spots);
		}

		/// <summary>widget backgrounds, knobs and bars by renderType; unknown types draw nothing</summary>
		public void drawSpots(List<Hotspot> spots)
		{
			GuiStyle st = style;
			foreach (Hotspot s in spots)
			{
				Rect r = s.rect, c = s.clippedBy;
				float a = s.greyed ? 0.45f : 1, x = r.X, y = r.Y, w = r.Width, h = r.Height;
				switch (s.renderType)
				{
					case "frame":
						box(r, c, st.frameStyle, st.shade(st.frameStyle, 0, 0.94f * a));
						break;
					case "title":
						box(r, c, st.titleStyle, st.shade(st.titleStyle, 0.12f, a));
						break;
					case "button":
					case "entry":
						Vector3 b = st.buttonStyle;
						box(r, c, b, s.down ? st.accent(b, 0.7f, a) : s.check ? st.accent(b, 1, a) : st.shade(b, s.over ? 0.34f : 0.22f, a));
						break;
					case "edit":
						box(r, c, st.buttonStyle, st.shade(st.buttonStyle, -0.4f, a));
						if (s.focus) frame(r, c, st.accent(st.buttonStyle, 1.2f, a));
						break;
					case "hSlider":
						box(r, c, st.barStyle1, st.shade(st.barStyle1, -0.4f, a));
						float kx = x + clamp(s.valueX) * (w - h);
						solid(x, y, kx - x + h / 2, h, st.accent(st.fillStyle, 0.6f, a), c);
						solid(kx + 1, y + 1, h - 2, h - 2, st.accent(st.knobStyle, s.down || s.over ? 1.25f : 1, a), c);
						break;
					case "vSlider":
						box(r, c, st.barStyle1, st.shade(st.barStyle1, -0.4f, a));
						float ky = y + clamp(s.valueY) * (h - w);
						solid(x, y, w, ky - y + w / 2, st.accent(st.fillStyle, 0.6f, a), c);
						solid(x + 1, ky + 1, w - 2, w - 2, st.accent(st.knobStyle, s.down || s.over ? 1.25f : 1, a), c);
						break;
					case "hBar":
						box(r, c, st.barStyle1, st.shade(st.barStyle1, -0.4f, a));
						solid(x + 1, y + 1, clamp(s.valueX) * (w - 2), h - 2, st.accent(st.barStyle2, 1, a), c);
						break;
					case "vBar":
						box(r, c, st.barStyle1, st.shade(st.barStyle1, -0.4f, a));
						float fh = clamp(s.valueY) * (h - 2);
						solid(x + 1, y + h - 1 - fh, w - 2, fh, st.accent(st.barStyle2, 1, a), c);
						break;
					case "vScroll":
						box(r, c, st.barStyle1, st.shade(st.barStyle1, -0.4f, a));
						float kh = (s.knobHeight > 0 ? s.knobHeight : 1) * h;
						solid(x + 1, y + clamp(s.valueY) * (h - kh) + 1, w - 2, kh - 2, st.shade(st.knobStyle, s.down || s.over ? 0.6f : 0.45f, a), c);
						break;
				}
				if (s.customRender != null) s.customRender(this, s);
			}
		}

		/// <summary>captions of text-bearing types, with markup, textStyle, textAlign and textWrap</summary>
		public void drawCaptions(List<Hotspot> spots)
		{
			foreach (Hotspot s in spots)
			{
				switch (s.renderType)
				{
					case "button": case "entry": case "label": case "title": case "edit":
					case "hSlider": case "vSlider": case "hBar": case "vBar":
						writeText(s.caption, s.rect, s.clippedBy, s.textStyle, s.textAlign, s.textWrap, style.textColor(s.greyed ? 0.45f : 1), true);
						break;
				}
			}
		}

		/// <summary>draws the queued GUI in view (a pixel view) into target, null = window</summary>
		public void render(View3D view, HWRenderer renderer, HWFrameBuffer target = null)
		{
			renderer.setViewport(view, target);
			for (int i = 0; i < used; i++)
				renderer.drawLayer(layers[i]);
		}

		/// <summary>text block at the top left of rect, wrapped and clipped to it</summary>
		public void writeLine(string text, Vector4 color, Rect rect)
		{
			writeText(text, rect, rect, "", "top", true, color, true);
		}

		/// <summary>text next to worldPos as view3d projects it into viewport (window pixels)</summary>
		public void writeText3D(View3D view3d, Vector4 worldPos, string text, Rect viewport, string style)
		{
			Vector4 p = Vector4.Transform(worldPos, view3d.view * view3d.projection);
			if (p.W <= 0) return;
			float x = viewport.X + (p.X / p.W * 0.5f + 0.5f) * viewport.Width;
			float y = viewport.Y + (0.5f - p.Y / p.W * 0.5f) * viewport.Height;
			writeText(text, new Rect(x, y - pad, 4096, 4096), viewport, style, "top", false, this.style.textColor(), true);
		}

		/// <summary>
		/// Wraps (or cuts) each line to width characters and keeps at most height lines; "center"
		/// pads lines with spaces to the middle.
		/// </summary>
		public string trimText(string text, int width, int height, string align, bool wrap)
		{
			List<string> lines = new List<string>();
			foreach (string l in text.Split('\n'))
			{
				string s = l;
				while (wrap && s.Length > width)
				{
					int i = s.LastIndexOf(' ', width);
					if (i <= 0) i = width;
					lines.Add(s.Substring(0, i));
					s = s.Substring(i).TrimStart(' ');
				}
				lines.Add(s.Length > width ? s.Substring(0, width) : s);
			}
			if (lines.Count > height) lines.RemoveRange(height, lines.Count - height);
			if (align.StartsWith("center"))
				for (int i = 0; i < lines.Count; i++)
					lines[i] = new string(' ', (width - lines[i].Length) / 2) + lines[i];
			return string.Join("\n", lines);
		}

		/// <summary>
		/// Queues text in rect, clipped to clip. With markup, [h1b] [h1] [h2] [h3] [b] switch the
		/// style and [] goes back to textStyle. align "center"/"centered" centres lines and block,
		/// "top" is top left, others are left (a single line centred vertically).
		/// </summary>
		internal void writeText(string text, Rect rect, Rect clip, string textStyle, string align, bool wrap, Vector4 color, bool markup)
		{
			if (string.IsNullOrEmpty(text)) return;
			GuiFont f0 = style.getFont(textStyle ?? ""), f = f0;
			List<List<Glyph>> lines = new List<List<Glyph>> { new List<Glyph>() };
			float x = 0, maxW = rect.Width - 2 * pad;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (markup && c == '[')
				{
					int e = text.IndexOf(']', i);
					string tag = e > i ? text.Substring(i + 1, e - i - 1) : null;
					if (tag == "" || Array.IndexOf(tags, tag) >= 0)
					{
						f = tag == "" ? f0 : style.getFont(tag);
						i = e;
						continue;
					}
				}
				List<Glyph> line = lines[lines.Count - 1];
				if (c == '\n') { lines.Add(new List<Glyph>()); x = 0; continue; }
				if (c > 255) c = '?';
				if (c < 32) continue;
				if (wrap && c != ' ' && x + f.adv[c] > maxW && line.Count > 0)
				{
					// move the word under way to a new line
					int sp = line.FindLastIndex(g => g.c == ' ');
					List<Glyph> next = new List<Glyph>();
					if (sp >= 0)
					{
						next = line.GetRange(sp + 1, line.Count - sp - 1);
						line.RemoveRange(sp, line.Count - sp);
					}
					x = 0;
					for (int k = 0; k < next.Count; k++)
					{
						Glyph g = next[k];
						g.x = x;
						x += g.f.adv[g.c];
						next[k] = g;
					}
					lines.Add(next);
					line = next;
				}
				line.Add(new Glyph { c = c, f = f, x = x });
				x += f.adv[c];
			}

			float[] lh = new float[lines.Count];
			float bh = 0;
			for (int i = 0; i < lines.Count; i++)
			{
				lh[i] = f0.height;
				foreach (Glyph g in lines[i]) lh[i] = Math.Max(lh[i], g.f.height);
				bh += lh[i];
			}
			bool center = align == "center" || align == "centered";
			float y = align != "top" && (center || lines.Count == 1) ? Math.Max(rect.Y, rect.Y + (rect.Height - bh) / 2) : rect.Y + pad;
			for (int i = 0; i < lines.Count; i++)
			{
				List<Glyph> line = lines[i];
				float lw = 0;
				if (line.Count > 0) lw = line[line.Count - 1].x + line[line.Count - 1].f.adv[line[line.Count - 1].c];
				float lx = (float)Math.Round(center ? rect.X + (rect.Width - lw) / 2 : rect.X + pad);
				float ly = (float)Math.Round(y);
				foreach (Glyph g in line)
					if (g.c != ' ')
						quad(g.f.tex, (float)Math.Round(lx + g.x - g.f.ox), ly + lh[i] - g.f.height, g.f.cw[g.c], g.f.ch, g.f.uv[g.c], color, clip);
				y += lh[i];
			}
		}

		static float clamp(float v)
		{
			return Math.Max(0, Math.Min(1, v));
		}

		/// <summary>filled rect with a 1 pixel outline unless the part's border is 100 or more</summary>
		void box(Rect r, Rect clip, Vector3 part, Vector4 fill)
		{
			solid(r.X, r.Y, r.Width, r.Height, fill, clip);
			if (part.Z < 100)
				frame(r, clip, style.shade(part, 0.4f, fill.W));
		}

		void frame(Rect r, Rect clip, Vector4 c)
		{
			solid(r.X, r.Y, r.Width, 1, c, clip);
			solid(r.X, r.Y + r.Height - 1, r.Width, 1, c, clip);
			solid(r.X, r.Y + 1, 1, r.Height - 2, c, clip);
			solid(r.X + r.Width - 1, r.Y + 1, 1, r.Height - 2, c, clip);
		}

		void solid(float x, float y, float w, float h, Vector4 c, Rect clip)
		{
			quad(white, x, y, w, h, new Vector4(0, 0, 1, 1), c, clip);
		}

		/// <summary>textured quad, cut to clip with its uvs (u0,v0,u1,v1) cut alike</summary>
		void quad(HWTexture t, float x, float y, float w, float h, Vector4 uv, Vector4 c, Rect clip)
		{
			float x0 = Math.Max(x, clip.X), y0 = Math.Max(y, clip.Y);
			float x1 = Math.Min(x + w, clip.X + clip.Width), y1 = Math.Min(y + h, clip.Y + clip.Height);
			if (x1 <= x0 || y1 <= y0) return;
			float du = (uv.Z - uv.X) / w, dv = (uv.W - uv.Y) / h;
			float u0 = uv.X + (x0 - x) * du, u1 = uv.X + (x1 - x) * du, v0 = uv.Y + (y0 - y) * dv, v1 = uv.Y + (y1 - y) * dv;
			HWLayer l = batch(t);
			l.writeData("vcolor", c, c, c, c);
			l.writeData("vtexcoord", new Vector2(u0, v0), new Vector2(u1, v0), new Vector2(u1, v1), new Vector2(u0, v1));
			l.writeQuad(new Vector4(x0, y0, 0, 1), new Vector4(x1, y0, 0, 1), new Vector4(x1, y1, 0, 1), new Vector4(x0, y1, 0, 1));
		}

		/// <summary>the layer for quads on t: the last one if it uses t, else the next from the pool</summary>
		HWLayer batch(HWTexture t)
		{
			if (used > 0 && texs[used - 1] == t) return layers[used - 1];
			if (used == layers.Count)
			{
				HWLayer n = new HWLayer(FillMode.Faces, BlendFunc.Alpha);
				n.depthTest = n.depthWrite = false;
				layers.Add(n);
				texs.Add(null);
			}
			HWLayer l = layers[used];
			l.clear();
			l.setSampler("diffuse", t);
			texs[used++] = t;
			return l;
		}
	}
}
