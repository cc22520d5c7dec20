/*
 * Base class for an app: subclasses override the empty mainloop and render hooks, while the fields
 * carry the window, viewport, title, scene path and GUI view state, and close shuts the window.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;

using OTK3._main;

namespace OTK3.basic {
	class App {
		public HWWindow window;
		public bool mouseLock = false;
		public string title="empty app";
		public Rect viewport = new Rect(0,0,100,100);
		public string pathscene = paths.ress;

		public View3D guiView=new View3D(0, 0.01f, 10000);
		public GuiRenderer guiRenderer=new GuiRenderer();

		public virtual void mainloop(Rect viewport, InputData input) {}
		public virtual void render(HWRenderer renderer) {}
		/// <summary>
		/// window must be assigned before this is called, or it throws.
		/// </summary>
		public virtual void close() {
			window.Close();
		}

		public static Vector4 v4(float x, float y, float z, float w) { return new Vector4(x, y, z, w); }
		public static Vector4 v4(Vector3 v, float w) { return new Vector4(v, w); }
	}
}
