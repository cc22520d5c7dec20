/*
 * Runs a swap puzzle of sixteen colored squares on a textured map beside a text panel and buttons.
 * mainloop lays out the GUI and passes handle to processSurface. For the canvas, handle maps the
 * mouse into puzzle space, tracks a drag from one square to another and swaps their letters on
 * release. Highlights set there are drawn and then cleared.
 */
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;

using System.Runtime.InteropServices;

using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.shader;
using OTK3.mesh;

using System.Windows.Forms;
using System.Collections.Generic;

namespace OTK3._apps.riddle
{
	/// <summary>
	/// One puzzle square: content is its letter, highlight is an inset drawn for a single frame,
	/// fix marks it immovable, and inactive squares are not drawn.
	/// </summary>
	class Quad {
		public Rect rect;
		public string content;
		public float highlight;
		public bool fix;
		public bool active = true;

		public Quad(Rect rect, string content) {
			this.rect = rect;
			this.content = content;
		}
	}
	class MiniPuzzle : App {
		public Layout layout = new Layout(24);
		HWLayer gfxFields = new HWLayer(FillMode.Lines, BlendFunc.Normal);
		HWLayer gfxFaces = new HWLayer(FillMode.Faces, BlendFunc.Normal);
		HWLayer gfxMap = new HWLayer(FillMode.Faces, BlendFunc.Normal);
		View3D view = new View3D(90, 0.01f, 10000);
		HWTexture texMap;
		const float dist = 8;
		System3D cam = new System3D(0,0,-dist);
		int counter;
		string path = paths.ress + "riddle/";
		Quad actQuad;

		List<Quad> quads = new List<Quad>();
		Quad cursor = new Quad(new Rect(0,0,2,2), "A");
		Quad prevQuad = new Quad(new Rect(0,0,2,2), "A");

		public MiniPuzzle() {
			gfxFaces.blend = BlendFunc.Alpha;
			texMap = new HWTexture(path+"map01.png", 4, false);
			gfxMap.shader = ExampleShaders.getTexShader(false);
			gfxMap.clear();

			gfxMap.drawTexQuad(36,36);
			reset();
		}
		void reset() {
			cursor.active = false;
			prevQuad.active = false;
			counter = 0;
			quads.Clear();
			// Four rows of four at x and y of ±3 and ±5, listed top row first and left to right;
			// Solve reads them in this order. One square per letter is fixed.
			addQuad("A", -5,  5, true);
			addQuad("A", -3,  5, false);
			addQuad("B", 3,  5, false);
			addQuad("B", 5,  5, true);
			addQuad("A", -5,  3, false);
			addQuad("A", -3,  3, false);
			addQuad("B", 3,  3, false);
			addQuad("B", 5,  3, false);
			addQuad("C", -5,  -3, false);
			addQuad("C", -3,  -3, false);
			addQuad("D", 3,  -3, false);
			addQuad("D", 5,  -3, false);
			addQuad("C", -5,  -5, true);
			addQuad("C", -3,  -5, false);
			addQuad("D", 3,  -5, true);
			addQuad("D", 5,  -5, false);
		}
		void addQuad(string type, float x, float y, bool fix = false, float w = 2, float h = 2) {
			// x and y give the center only for the default 2x2 size, since the corner is always
			// offset by 1.
			Quad q = new Quad(new Rect(x-1, y-1, w, h), type);
			q.fix = fix;
			quads.Add(q);
		}
		void drawQuad(Quad quad) {
			float x = quad.rect.X;
			float y = quad.rect.Y;
			float w = quad.rect.Width;
			float h = quad.rect.Height;
			float highlight = quad.highlight;
			// highlight insets every side: 0.1 on a 2x2 square draws 1.8x1.8, starting 0.1 in.
			Vector4 p = new Vector4(x+highlight,y+highlight, 0, 1);
			Vector4 ax = new Vector4(w-highlight*2,0,0,0);
			Vector4 ay = new Vector4(0,h-highlight*2,0,0);

			if(quad.active && quad.content!="") {
				float alp = 0.5f;
				if(quad.content == "A") {
					gfxFaces.color(1,0,0.5f,alp);
				}
				if(quad.content == "B") {
					gfxFaces.color(0,0.5f,1, alp);
				}
				if(quad.content == "C") {
					gfxFaces.color(1f,0.7f,0, alp);
				}
				if(quad.content == "D") {
					gfxFaces.color(0, 0.7f, 0, alp);
				}
				if(quad.fix) {
					gfxFaces.col.Xyz *= 0.75f;
				}

				gfxFaces.drawQuad(p, p+ax, p+ax+ay, p+ay, true);
			}
		}

		public override void mainloop(Rect viewport, InputData input) {
			this.layout.clear(viewport);
			this.layout.divideH("", "text:label.---|right.", 10, 0, 0);
			this.layout.divideV("right", "canvas:canvas#|.|bottom--", 0, 0, 0);
			this.layout.divideH("bottom", "count:label#|reset:button.|solve:button.", 0, 0, 0);
			this.layout.processSurface(input, handle, true);
			guiRenderer.draw(layout.spots, true);

			gfxFields.clear();
			gfxFaces.clear();

			foreach(Quad q in quads) {
				drawQuad(q);
			}
			// Highlights were set by handle during processSurface above, so they show for this
			// frame only.
			foreach(Quad q in quads) {
				q.highlight = 0;
			}
			if(cursor.active) {
				drawQuad(cursor);
			}
			if(prevQuad.active) {
				drawQuad(prevQuad);
			}
		}

		public void handle(Hotspot spot) {
			if(spot.name == "count") {
				spot.caption = counter.ToString();
			}
			if(spot.name == "reset" && spot.click) {
				reset();
			}
			if(spot.name == "solve" && spot.click) {
				string chain = "";
				foreach(Quad q in quads) {
					chain += q.content;
				}
				// Prints whether the letters, read in list order, match the target layout; nothing
				// else changes.
				Console.WriteLine(chain == "ADCBBCADDABCCBDA");
			}
			if(spot.name == "canvas") {
				view.resize(spot.rect, cam);
				Ray3D ray = view.screenRay(spot.input.mpos);
				// The mouse ray meets the z=0 plane, where the squares lie, giving the pointer in
				// puzzle units.
				Plane3D plane = new Plane3D(new Vector4(0, 0, 0, 1), new Vector3(0, 0, -1));
				float t = plane.rayHit(ray);
				Vector4 mp = ray.rayAt(t);

				// While dragging, the picked square is hidden and cursor shows its letter at the
				// pointer minus 0.5.
				if(actQuad!=null) {
					cursor.active = true;
					cursor.content = actQuad.content;
					actQuad.active = false;
					cursor.rect.X = mp.X - 0.5f;
					cursor.rect.Y = mp.Y - 0.5f;
				}
				Quad hitQuad = findQuad(mp);
				if(hitQuad!=null && hitQuad.fix) {
					hitQuad = null;
				}
				prevQuad.active = false;
				// Hovering a non-fixed square lights it. During a drag it is inset more, and
				// prevQuad previews, at the picked square's place, the letter that would move
				// there.
				if(hitQuad!=null && hitQuad.content!="" && hitQuad!=actQuad) {
					hitQuad.highlight = 0.1f;

					if(actQuad!=null) {
						hitQuad.highlight = 0.4f;
						prevQuad.rect = actQuad.rect;
						prevQuad.content = hitQuad.content;
						prevQuad.active = true;
						prevQuad.highlight = 0.1f;
					}
				}
				// A press picks the last listed square under the pointer; fixed squares and empty
				// space leave nothing picked.
				if(spot.click) {
					actQuad = findQuad(mp);
					if(actQuad!=null && actQuad.fix) {
						actQuad = null;
					}
				}
				if(spot.globalUp) {
					// On release over another square the letters swap, using cursor's copy of the
					// dragged letter. Equal letters, including a drop on the same square, change
					// nothing and don't count as a move.
					if(actQuad!=null && hitQuad!=null && hitQuad.content!="") {
						if(actQuad.content!=hitQuad.content) {
							counter++;
						}
						actQuad.content = hitQuad.content;
						hitQuad.content = cursor.content;
						actQuad = null;
					}
					if(hitQuad == null || hitQuad.content=="") {
						actQuad = null;
						Console.WriteLine("out");
					}
					// Every release unhides all squares and ends the cursor, whether or not a swap
					// happened.
					foreach(Quad q in quads) {
						q.active = true;
					}
					cursor.active = false;
				}
			}
			if(spot.name == "text") {
				spot.textAlign = "left";
				spot.textWrap = true;
				spot.textStyle = "h3";
				string str = "Erbstreit\n\n";
				str += "Vier Familien mit großen Grundstücken und je 3 Kindern haben sich intern zerstritten, weswegen sie ihre Grundstücke aufgeteilt haben.\n";
				str += "Die Erben möchten aber nicht mehr im gleichen Viertel, ja nicht einmal in denselben Straßen wie der Rest der Familie wohnen.\n\n";
				str += "Da die Familien sich gut kennen, würden sie sogar untereinander Grundstücke tauschen, wenn dadurch das Problem gelöst werden könnte.\n";
				str += "Die Eltern jeder Familie möchten allerdings jeweils in ihrem Haus wohnen bleiben.\n\n";
				str += "In derselben Straße meint jede angrenzende Straße an ein Grundstück. Das rote Elternhaus grenzt z.B.an die Canal St. und Lumber St.\n";
				str += "Am Ende darf z.B. kein weiteres rotes Grundstück mehr an die Canal- oder die Lumber St. grenzen.\n\n";
				str += "Kannst du die Grundstücke so neu verteilen, dass alle Familienmitglieder zufrieden sind?";
				spot.caption = (str);
			}
		}

		Quad findQuad(Vector4 hitpos) {
			Quad quad = null;
			foreach(Quad q in quads) {
				if(q.rect.containsPoint(hitpos.X, hitpos.Y)) {
					quad = q;
				}
			}
			return quad;
		}

		public override void render(HWRenderer renderer) {
			renderer.setViewport(view);
			// The map quad was built once in the constructor; only its sampler is set each frame,
			// and the GUI draws over the puzzle.
			gfxMap.shader.setSampler("diffuse", texMap);
			renderer.drawLayer(gfxMap);
			renderer.drawLayer(gfxFaces);
			guiRenderer.render(guiView, renderer);
		}
	}
}
