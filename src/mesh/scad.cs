using OpenTK;
using OTK3.basic;
using OTK3.math;
using System.Collections.Generic;

//a turtle mesh builder.
//it exists to make it a little less painful to programatically construct a trim-sheet mesh.
//you can defined shapes into a set of "parts" made from an atlas.
//then use move, rotate, pop, to move the turtle around while drawing these parts that
//hopefully end up lining up with the edges.

//issues with this approach so far is that you really need textures that are divisible by
//2048/cellsize of the textie, otherwise it acts really mcgooky.

namespace OTK3.mesh
{
	/// <summary>
	/// The turtle state is the top of turtles. move and rotate push a new copy, and pop goes back
	/// to the previous one.
	/// </summary>
	class SCad
	{
		public HWLayer target = new HWLayer(FillMode.Faces, BlendFunc.Normal);
		public HWTexture tex;

		public HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
		public bool debug = false;

		System3D turtle = new System3D(0, 0, 0);
		Stack<System3D> turtles = new Stack<System3D>();

		Vector4 wht = new Vector4(1, 1, 1, 1);
		float tile = .25f;

		Dictionary<string, Vector4> parts = new Dictionary<string, Vector4>();
		Noise noise = new Noise(123);
		public SCad()
		{
			// Placeholder texture to draw with until a real one is assigned.
			tex = new HWTexture(8, 8, 4);
			clr();
		}
		public void clr()
		{
			turtles.Clear();
			turtles.Push(new System3D(0, 0, 0));
		}
		/// <summary>
		/// Sets turtle but leaves the stack top unchanged, and it throws on an empty stack after
		/// clr.
		/// </summary>
		public void pop()
		{
			turtle = turtles.Pop();
		}

		public virtual void renderTo(_main.HWRenderer renderer)
		{
			renderer.drawLayer(target);
			if(debug)
				renderer.drawLayer(gfxLines);
		}

		/// <summary>
		/// Pixel rectangle on a 2048-pixel atlas stored as min and max UV. Each key can be defined
		/// only once, since Dictionary.Add throws on a duplicate.
		/// </summary>
		public void defPart(string key, float px, float py, float pw, float ph)
		{
			float modX = px / 2048;
			float modY = py / 2048;
			float modZ = (px + pw) / 2048;
			float modW = (py + ph) / 2048;
			parts.Add(key, new Vector4(modX, modY, modZ, modW));
		}
		public void drawPart(string key, float height, float stretch = 1)
		{
			if (!parts.ContainsKey(key))
				return;

			Vector4 uvs = parts[key];

			float uvx = uvs.X;
			float uvy = uvs.Y;
			float uvz = uvs.Z;
			float uvw = uvs.W;
			// Width keeps the part's aspect ratio. For example, UVs 0.25 wide and 0.5 tall at
			// height 2 give width 1, times stretch.
			float width = (height / (uvw - uvy)) * (uvz - uvx);
			width *= stretch;

			System3D sys = turtles.Peek().clone();
			// Lifted by half the height so the quad stands on the turtle instead of being centred
			// on it.
			sys.move(0, height * .5f, 0);

			target.drawTexQuad(sys, width, height, wht, uvs);
			gfxLines.drawTexQuad(sys, width, height, wht, uvs);
		}
		/// <summary>
		/// It pushes twice, once for rotate and once for move, so it pops twice to leave the stack
		/// as it found it.
		/// </summary>
		public void flatQuad(string part, float size, float rotation)
		{
			rotate(90, rotation, 0);
			move(0, -size * .5f, 0);
			drawPart(part, size);
			pop();
			pop();
		}

		public void quad(float w, float h, float u = 0, float v = 0)
		{
			//temporary wrapper for other stuff
			target.drawTexQuad(turtles.Peek(), w * 2, h * 2, wht, 0, 0, tile, tile);
		}
		public void baseQuad(float w, float h, float u = 0, float v = 0)
		{

			System3D tuft = turtles.Peek().clone();
			tuft.move(0, h / 2, 0);
			target.drawTexQuad(tuft, w * 2, h * 2, wht, u, v, tile, tile);
			gfxLines.drawTexQuad(tuft, w * 2, h * 2, wht, u, v, tile, tile);
		}
		public void box(float w, float h, float d, bool center = false)
		{
			if (center)
			{
				target.drawBox(turtles.Peek(), w, h, d, wht);
			}
			else
			{
				// Without center, the box grows from the turtle's corner in the positive
				// directions.
				System3D temp = turtles.Peek().clone();
				temp.move(w / 2, h / 2, d / 2);
				target.drawBox(temp, w, h, d, wht);
			}
		}

		public void move(float x, float y, float z)
		{
			System3D temp = turtles.Peek().clone();
			temp.move(x, y, z);
			turtles.Push(temp);
		}
		public void rotate(float rx, float ry, float rz)
		{
			System3D temp = turtles.Peek().clone();
			temp.steer(rx, ry, rz);
			turtles.Push(temp);
		}
	}
}
