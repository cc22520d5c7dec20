/*
 * Draws paint strokes as chains of brush stamps into HWLayer geometry. xxPaintTarget and Brush
 * both keep pen state between calls. The first update with positive pressure stamps once at the
 * pen. Later updates add evenly spaced stamps along the path, and zero pressure lifts the pen.
 * Brush adds presets, a snapped heading, roll and flip rotation, random jitter, and box, quad or
 * line shapes.
 */
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;

using System.Drawing;

using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.shader;
using OTK3.mesh;


using System.Windows.Forms;

namespace OTK3._apps.paint
{
	class xxPaintTarget {
		public HWLayer layer = new HWLayer(FillMode.Faces, BlendFunc.Normal);
		HWLayer brush = new HWLayer(FillMode.Lines, BlendFunc.Normal);
		public HWTexture devTex = new HWTexture(@"C: \Users\devuser\Documents\CSharp\_ressources\devtex.png", 4, false);
		public HWTexture brushTex = new HWTexture(@"C: \Users\devuser\Documents\CSharp\_ressources\brushes\brushHex.png", 4, false);
		View3D texView = new View3D(90, 0.01f, 10000);

		Vector4 col = new Vector4(1, 1, 1, 1);
		public float hue = 1;
		public float opacity = 1;
		public float size =	10;
		public float spacing = 1;
	    /// <summary>
	    /// Pen state carried across update calls: pendown marks an open stroke, lastPos is the
	    /// previous pen position, and dist is path length not yet used up by stamps.
	    /// </summary>
	    bool pendown;
	    Vector4 lastPos;
	    float dist;

	    /// <summary>
	    /// Clears this frame's stamps and ends the stroke, so the next pressed update starts a new
	    /// one with a single stamp.
	    /// </summary>
	    public void update() {
	        brush.clear();
	        pendown = false;
	    }
	    public void update(Rect viewport, Vector4 pos, double pressure) {
	        texView.resize(viewport);

	        brush.clear();

	        if(pressure > 0) {
				if(!pendown) {
					pendown = true;
					stamp(pos, pressure);
					lastPos = pos;
					dist = 0;
	           } else {
	                // dif points from the current position back to the last one. Leftover dist
	                // plus this move is spent in steps of spacing. With spacing 1, leftover 0 and
	                // a move of 2.5, stamps land 1.5 and 0.5 units back from pos, and 0.5 is
	                // carried to the next call.
	                Vector4 dif = lastPos-pos;
	                dist += dif.Length;

	                float next = dist-spacing;
					while(next > 0) {
	                    dif.Normalize();
	                    dif *= next;
	                    stamp(pos+dif, pressure);
	   				 	dist = next;
	                    next = dist-spacing;
	                }
	                lastPos = pos;
	            }
	        } else {
	            pendown = false;
	        }
	    }
	    Vector4 drawNext(Vector4 a, Vector4 e, double pressure) {
	        Vector4 d = e-a;
	        float len = d.Length;
	        len = Math.Min(len, spacing);
	        d *= len;
	        Vector4 p = a+d;
	        stamp(p, pressure);
	        return p;
	    }

		public void stamp(Vector4 pos, double p) {
	        // Pressure to the fourth power makes light strokes much fainter: pressure 0.5 gives
	        // 0.0625, times opacity, as alpha.
	        float pr = (float)Math.Pow(p,4)*1;
	        float sz = size*1;
	        col.X = hue;
	        col.Y = hue;
	        col.Z = hue;
	        col.W = pr*opacity;
	        // Each stamp is a box of size sz in all three dimensions, placed by a frame built at
	        // pos, in gray with that alpha.
	        System3D sys = new System3D(pos);
	        brush.drawBox(sys, sz, sz, sz, col, 0,0,0, -1);
	    }
	    public void renderBrush(HWRenderer renderer) {
	    }

	    /// <summary>
	    /// Builds a shader for position, color and texcoord vertices and assigns it to the brush
	    /// layer. The fragment stage keeps the vertex color but scales its alpha by the texture's
	    /// alpha channel.
	    /// </summary>
	    void initBrushShader()
	    {
	        HWShader sh = new HWShader();
	        sh = new HWShader();
	        sh.requireLayout("position", 3);
	        sh.requireLayout("vcolor", 4);
	        sh.requireLayout("vtexcoord", 2);
	        sh.VS("# version 330 core  ");
	        sh.VS("layout (location = 0) in vec3 position;    ");
	        sh.VS("layout (location = 1) in vec4 vcolor;    ");
	        sh.VS("layout (location = 2) in vec2 vtexcoord;    ");
	        sh.VS("uniform mat4 mvp;    ");
	        sh.VS("out vec4 color;    ");
	        sh.VS("out vec2 texcoord;    ");
	        sh.VS("void main(){    ");
	        sh.VS("    gl_Position = mvp * vec4(position, 1.0); ");
	        sh.VS("    color = vcolor; ");
	        sh.VS("    texcoord = vtexcoord; ");
	        sh.VS("}   ");

	        sh.FS("#version 330 core   ");
	        sh.FS("in vec4 color; ");
	        sh.FS("in vec2 texcoord; ");
	        sh.FS("uniform sampler2D diffuse;");
	        sh.FS("out vec4 FragColor; ");
	        sh.FS("void main(){    ");
	        sh.FS("    vec4 tex = texture(diffuse, texcoord);");
	        sh.FS("    vec4 col = vec4(1,1,1,tex.w)*color;");
	        sh.FS("    FragColor = col;");
	        sh.FS("}   ");

	        brush.shader = sh;
	    }
	}
	/// <summary>
	/// Settings of one brush; spacing is relative to size, since Brush.update multiplies the two.
	/// </summary>
	struct BrushPreset {
		public string name;
		public float opacity;
		public float size;
		public float spacing;
		public string brushType;
		public bool textured;
		public int texpos;
		public float randomRoll;
		public float randomSize;
		public BrushPreset(string name, float size = 100, float opacity = 0.5f, float spacing = 0.7f, string brushType = "quad", bool textured = false, int texpos = 2, float randomRoll = 0, float randomSize = 0) {
			this.name = name;
			this.size = size;
			this.opacity = opacity;
			this.spacing = spacing;
			this.brushType = brushType;
			this.textured = textured;
			this.texpos = texpos;
			this.randomRoll = randomRoll;
			this.randomSize = randomSize;
		}
		public void dump() {
			Console.WriteLine("opacity = " + opacity + "f;");
			Console.WriteLine("size = " + size + "f;");
			Console.WriteLine("spacing = " + spacing + "f;");
			Console.WriteLine("brushType = \"" + brushType + "\";");
			Console.WriteLine("textured = " + textured + ";");
			Console.WriteLine("texpos = " + texpos + ";");
			Console.WriteLine("randomRoll = " + randomRoll + "f;");
			Console.WriteLine("randomSize = " + randomSize + "f;");
		}
	}
	/// <summary>
	/// Stamps a brush preset along a stroke; heading, roll, flip and orientation set how every
	/// stamp is rotated.
	/// </summary>
	class Brush {
		public static HWShader brushShader;
		public BrushPreset prop;
		public float heading;
		public float roll;
		public Vector4 orientation;
		public int flip;
		public HWTexture brushTex = new HWTexture(paths.ress + "brushes/brushes01.png", 4, false);
		Random rnd = new Random();
		public float hue = 1;
		public float actualSize;
		public Brush() {
			prop.dump();
		}

		/// <summary>
		/// Runs the same rotation steps as drawAt, without random roll, and returns matrix row Row2
		/// of the result.
		/// </summary>
		public Vector4 getDir() {
			System3D sys = new System3D(0,0,0);
			// Heading snaps to 15-degree steps: 37 gives round(2.47) = 2, so 30.
			sys.steer(0, (float)Math.Round(heading/15)*15, roll);
			// Brings flip into 0..2 and writes it back, even when negative, since C# % keeps the
			// sign: -4 becomes -1, then 2.
			while(flip<0) {
				flip += 3;
			}
			flip %= 3;
			if(flip == 1) {
				sys.steer(0, 90, 0);
			}
			if(flip == 2) {
				sys.steer(90, 0, 0);
			}
			sys.steer(orientation);
			return sys.mat.Row2;
		}

		/// <summary>
		/// With positive pressure the size argument is replaced by actualSize from the last update,
		/// so it only matters at zero pressure.
		/// </summary>
		public void drawAt(HWLayer target, Vector4 position, float size, float pressure, bool tint = true)
		{
			if(pressure>0) {
				size = actualSize;
			}
			float pr = (float)Math.Pow(pressure,4)*1;
			float rmSize = 1;
			float rmRoll = 0;
			// Jitter only for tinted stamps: size is scaled by a value between 1-randomSize and 1,
			// and roll is offset by up to randomRoll either way.
			if(tint) {
				rmSize -= (float)rnd.NextDouble()*prop.randomSize;
				rmRoll = ((float)rnd.NextDouble()*2-1) * prop.randomRoll;
			}
			float sz = size*rmSize;
			Vector4 col;
			if(tint) {
				col = new Vector4(hue, hue, hue, prop.opacity*pr);
			}
			else {
				col = new Vector4(1, 0.5f, 0, 1);
			}

			System3D sys = new System3D(position);
			sys.steer(0, (float)Math.Round(heading/15)*15, roll+rmRoll);
			while(flip<0) {
				flip += 3;
			}
			flip %= 3;
			if(flip == 1) {
				sys.steer(0, 90, 0);
			}
			if(flip == 2) {
				sys.steer(90, 0, 0);
			}
			sys.steer(orientation);

			if(prop.textured) {
				target.fillMode = FillMode.Faces;
			}
			else {
				target.fillMode = FillMode.Lines;
			}
			if(prop.brushType == "box") {
				target.drawBox(sys, sz, sz, sz, col, 0,0,0, -1);
			}
			if(prop.brushType == "quad") {
				target.drawTexQuad(sys, sz, sz, col, prop.texpos, 0, 0.125f, 1);
				Console.WriteLine("draw");
			}
			if(prop.brushType == "line") {
				// A line of length sz along the frame's local z axis, centered on it, moved into
				// place by the frame matrix.
				Vector4 s = new Vector4(0,0,-sz*0.5f,1);
				Vector4 e = new Vector4(0,0,sz*0.5f,1);
				target.color(col);
				target.drawLine(s*sys.mat, e*sys.mat);
			}
		}

		bool pendown;
		Vector4 lastPos;
		float dist;

	    public void update(HWLayer target, Vector4 pos, float pressure) {
			actualSize = prop.size;

	        if(pressure > 0) {
				// Spacing is relative to size, so 0.7 times 100 gives 70 units. The 0.5 floor
				// keeps the stamping loop finishing when spacing is zero.
				float sp = Math.Max(prop.spacing*actualSize, 0.5f);
	            if(!pendown) {
	                pendown = true;
					drawAt(target, pos, actualSize, pressure);
					lastPos = pos;
					dist = 0;
	            }
	            // Also runs right after the first stamp, but then lastPos equals pos and dist is
	            // 0, so no extra stamp is drawn.
	            if(pendown) {
	                Vector4 dif = lastPos-pos;
	                dist += dif.Length;

	                float next = dist-sp;
					while(next > 0) {
	                    dif.Normalize();
	                    dif *= next;
	                    drawAt(target, pos+dif, actualSize, pressure);
	   				 	dist = next;
	                    next = dist-sp;
	                }
	                lastPos = pos;
	            }
	        } else {
	            pendown = false;
	        }
	    }
		/// <summary>
		/// Same vertex stage as the other brush shader, but fragment alpha is the texture's red
		/// channel plus the tint uniform's red, times vertex alpha. The result is stored in the
		/// static field shared by all brushes.
		/// </summary>
		public static void initBrushShader()
		{
	        HWShader sh = new HWShader();
	        sh.requireLayout("position", 3);
	        sh.requireLayout("vcolor", 4);
	        sh.requireLayout("vtexcoord", 2);
	        sh.VS("# version 330 core  ");
	        sh.VS("layout (location = 0) in vec3 position;    ");
	        sh.VS("layout (location = 1) in vec4 vcolor;    ");
	        sh.VS("layout (location = 2) in vec2 vtexcoord;    ");
	        sh.VS("uniform mat4 mvp;    ");
	        sh.VS("out vec4 color;    ");
	        sh.VS("out vec2 texcoord;    ");
	        sh.VS("void main(){    ");
	        sh.VS("    gl_Position = mvp * vec4(position, 1.0); ");
	        sh.VS("    color = vcolor; ");
	        sh.VS("    texcoord = vtexcoord; ");
	        sh.VS("}   ");

	        sh.FS("#version 330 core   ");
	        sh.FS("in vec4 color; ");
	        sh.FS("in vec2 texcoord; ");
	        sh.FS("uniform sampler2D diffuse;");
	        sh.FS("uniform vec4 tint;");
	        sh.FS("out vec4 FragColor; ");

	        sh.FS("void main(){    ");
	        sh.FS("    vec4 tex = texture(diffuse, texcoord);");
	        sh.FS("    vec4 col = vec4(1,1,1,tex.r+tint.r)*color;");
	        sh.FS("    FragColor = col;");
	        sh.FS("}   ");

	        brushShader = sh;
		}
	}
}
