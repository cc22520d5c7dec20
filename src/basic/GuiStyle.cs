using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using OpenTK;

namespace OTK3.basic
{
	/// <summary>
	/// Look of the GUI. Each widget part is a Vector3 (tile, theme, border): tile names the part,
	/// theme picks one of five palettes, a border of 100 or more draws the part flat without outline.
	/// There is no skin atlas: parts are flat rects in the theme colours, times col, adjusted by tint.
	/// </summary>
	class GuiStyle
	{
		public int font = 4; // size step 0..11, 4 = fontSize
		public Vector4 col = Vector4.One; // multiplies widget colours
		public Vector4 tint = new Vector4(0.5f, 0.5f, 0.5f, 1); // temperature, saturation, value; 0.5 = neutral
		public Vector3 frameStyle, titleStyle, buttonStyle, barStyle1, barStyle2, knobStyle, fillStyle;
		public string fontFile;
		public int fontSize;

		// per theme: base, accent, text
		static Vector3[] pal = {
			new Vector3(0.17f, 0.19f, 0.22f), new Vector3(0.26f, 0.52f, 0.85f), new Vector3(0.93f, 0.94f, 0.96f),
			new Vector3(0.80f, 0.80f, 0.78f), new Vector3(0.95f, 0.62f, 0.25f), new Vector3(0.08f, 0.08f, 0.10f),
			new Vector3(0.12f, 0.18f, 0.13f), new Vector3(0.35f, 0.65f, 0.30f), new Vector3(0.90f, 1.00f, 0.88f),
			new Vector3(0.05f, 0.06f, 0.12f), new Vector3(0.10f, 0.55f, 0.60f), new Vector3(1.00f, 0.82f, 0.45f),
			new Vector3(0.22f, 0.14f, 0.20f), new Vector3(0.75f, 0.30f, 0.50f), new Vector3(0.98f, 0.92f, 0.95f),
		};

		/// <summary>b is the border of every part, fontFile a 16x16 glyph sheet ("" = system font), fontSize in pixels.</summary>
		public GuiStyle(int theme, int b, string fontFile, int fontSize)
		{
			frameStyle = new Vector3(12, theme, b);
			titleStyle = new Vector3(3, theme, b);
			buttonStyle = new Vector3(0, theme, b);
			barStyle1 = new Vector3(4, theme, b);
			barStyle2 = new Vector3(13, theme, b);
			knobStyle = new Vector3(6, theme, b);
			fillStyle = new Vector3(5, theme, b);
			this.fontFile = fontFile;
			this.fontSize = fontSize;
		}

		static Vector3 palette(Vector3 st, int i)
		{
			int t = ((int)st.Y % 5 + 5) % 5;
			return pal[t * 3 + i];
		}

		Vector4 adjust(Vector3 c, float a, bool widget)
		{
			float t = (tint.X - 0.5f) * 0.3f;
			c += new Vector3(t, 0, -t);
			Vector3 g = new Vector3((c.X + c.Y + c.Z) / 3);
			c = (g + (c - g) * tint.Y * 2) * (0.5f + tint.Z);
			return widget ? new Vector4(c.X * col.X, c.Y * col.Y, c.Z * col.Z, a * col.W) : new Vector4(c, a);
		}

		/// <summary>theme base mixed towards the text colour by k (k &lt; 0: towards black)</summary>
		public Vector4 shade(Vector3 st, float k, float a = 1)
		{
			Vector3 b = palette(st, 0);
			return adjust(k < 0 ? b * (1 + k) : b + (palette(st, 2) - b) * k, a, true);
		}

		public Vector4 accent(Vector3 st, float k, float a = 1)
		{
			return adjust(palette(st, 1) * k, a, true);
		}

		public Vector4 textColor(float a = 1)
		{
			return adjust(palette(frameStyle, 2), a, false);
		}

		/// <summary>font for a text style: "" and "h1" regular, "b", "h3", "h2", "h1b" bold; h3/h2/h1 larger</summary>
		public GuiFont getFont(string textStyle)
		{
			float k = textStyle.StartsWith("h1") ? 1.6f : textStyle == "h2" ? 1.3f : textStyle == "h3" ? 1.15f : 1;
			int px = (int)Math.Round(fontSize * (0.7f + 0.075f * font) * k);
			return GuiFont.get(fontFile, Math.Max(6, Math.Min(96, px)), textStyle != "" && textStyle != "h1");
		}
	}

	/// <summary>
	/// Glyph atlas of one size and weight for codes 32..255, white with alpha coverage. Made once
	/// with System.Drawing from the system sans font, or cut from a 16x16 font sheet when the file
	/// exists and is not blank. Shared by all renderers.
	/// </summary>
	class GuiFont
	{
		public HWTexture tex;
		public float height; // line height in pixels
		public float ch; // quad height: glyphs reach a little below the line
		public float[] adv = new float[256]; // advance per code
		public float[] cw = new float[256]; // quad width per code
		public float ox; // quad starts ox left of the pen
		public Vector4[] uv = new Vector4[256]; // u0,v0,u1,v1

		static Dictionary<string, GuiFont> cache = new Dictionary<string, GuiFont>();
		static Dictionary<string, Bitmap> sheets = new Dictionary<string, Bitmap>();

		public static GuiFont get(string sheet, int px, bool bold)
		{
			string key = sheet + "|" + px + "|" + bold;
			GuiFont f;
			if (!cache.TryGetValue(key, out f))
			{
				Bitmap bmp;
				if (!sheets.TryGetValue(sheet, out bmp)) sheets.Add(sheet, bmp = loadSheet(sheet));
				f = new GuiFont();
				if (bmp != null) f.fromSheet(bmp, px);
				else f.fromSystem(px, bold);
				cache.Add(key, f);
			}
			return f;
		}

		/// <summary>the sheet as white glyphs with coverage in alpha, or null when missing or blank</summary>
		static Bitmap loadSheet(string file)
		{
			if (string.IsNullOrEmpty(file) || !System.IO.File.Exists(file)) return null;
			Bitmap src;
			try { src = new Bitmap(file); } catch (Exception) { return null; }
			Bitmap bmp = new Bitmap(src.Width, src.Height, PixelFormat.Format32bppArgb);
			bool blank = true;
			for (int y = 0; y < src.Height; y++)
				for (int x = 0; x < src.Width; x++)
				{
					Color c = src.GetPixel(x, y);
					int a = Math.Min(c.A, Math.Max(c.R, Math.Max(c.G, c.B)));
					blank &= a == 0;
					bmp.SetPixel(x, y, Color.FromArgb(a, 255, 255, 255));
				}
			src.Dispose();
			return blank ? null : bmp;
		}

		void fromSheet(Bitmap bmp, int px)
		{
			float w = bmp.Width / 16f, h = bmp.Height / 16f, s = px / h;
			height = ch = px;
			for (int c = 32; c < 256; c++)
			{
				adv[c] = cw[c] = w * s;
				uv[c] = new Vector4(c % 16 * w / bmp.Width, c / 16 * h / bmp.Height, (c % 16 + 1) * w / bmp.Width, (c / 16 + 1) * h / bmp.Height);
			}
			tex = new HWTexture(bmp, 4);
		}

		void fromSystem(int px, bool bold)
		{
			Font fnt = new Font(FontFamily.GenericSansSerif, px, bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);
			StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
			sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
			int pad = px / 8 + 1, lh = (int)Math.Ceiling(fnt.GetHeight()), ch = lh + 3, W = px < 40 ? 512 : 1024;
			height = lh;
			this.ch = ch;
			ox = pad;
			// measure and pack the cells in rows
			int[] cx = new int[256], cy = new int[256];
			int x = 0, y = 0;
			using (Bitmap one = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(one))
				for (int c = 32; c < 256; c++)
				{
					adv[c] = g.MeasureString(((char)c).ToString(), fnt, PointF.Empty, sf).Width;
					cw[c] = (int)Math.Ceiling(adv[c]) + 2 * pad;
					if (x + cw[c] > W) { x = 0; y += ch; }
					cx[c] = x; cy[c] = y;
					x += (int)cw[c];
				}
			int H = y + ch;
			Bitmap bmp = new Bitmap(W, H, PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.Transparent);
				g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
				for (int c = 33; c < 256; c++)
				{
					g.SetClip(new Rectangle(cx[c], cy[c], (int)cw[c], ch));
					g.DrawString(((char)c).ToString(), fnt, Brushes.White, cx[c] + pad, cy[c], sf);
				}
			}
			// keep the coverage only, so edges are not darkened when blended
			for (int j = 0; j < H; j++)
				for (int i = 0; i < W; i++)
					bmp.SetPixel(i, j, Color.FromArgb(bmp.GetPixel(i, j).A, 255, 255, 255));
			for (int c = 32; c < 256; c++)
				uv[c] = new Vector4((float)cx[c] / W, (float)cy[c] / H, (cx[c] + cw[c]) / W, (float)(cy[c] + ch) / H);
			fnt.Dispose();
			tex = new HWTexture(bmp, 4);
		}
	}
}
