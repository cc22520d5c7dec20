using System.Drawing;
using OpenTK;
using OpenTK.Graphics;
using OTK3.basic;

namespace OTK3._main
{
	/// <summary>
	/// The application window. The constructor makes the GL context current, so Apps may build
	/// shaders and textures before run. Events feed input; step runs one frame.
	/// </summary>
	class HWWindow : GameWindow
	{
		public HWRenderer renderer;
		public AudioRenderer audio = new AudioRenderer();
		public InputData input = new InputData();

		public bool fullscreen
		{
			get { return WindowState == WindowState.Fullscreen; }
			set { WindowState = value ? WindowState.Fullscreen : WindowState.Normal; }
		}

		public HWWindow(int width, int height, string title) : base(width, height, GraphicsMode.Default, title)
		{
			renderer = new HWRenderer();
			KeyDown += (s, e) => input.keyEvent(e.Key, true);
			KeyUp += (s, e) => input.keyEvent(e.Key, false);
			KeyPress += (s, e) => input.keyChar(e.KeyChar);
			MouseMove += (s, e) => input.mouseMove(e.X, e.Y);
			MouseDown += (s, e) => input.mouseButton(e.Button, true);
			MouseUp += (s, e) => input.mouseButton(e.Button, false);
			MouseWheel += (s, e) => input.wheel(e.DeltaPrecise);
			FocusedChanged += (s, e) =>
			{
				input.focus = Focused;
				if (!Focused) input.keys = new InputData.KeyMap();
			};
		}

		public void run(App app)
		{
			RenderFrame += (s, e) => step(app, e.Time);
			Run(60, 60);
		}

		/// one frame with the input gathered so far: app.mainloop, app.render, swap, then clears the one-frame edges
		public void step(App app, double elapsed = 1 / 60.0)
		{
			app.window = this;
			Rect vp = new Rect(0, 0, ClientSize.Width, ClientSize.Height);
			input.frame(elapsed, vp);
			app.viewport = vp;
			app.guiView.resize(vp);
			app.mainloop(vp, input);
			Title = app.title;
			// mouse lock: hidden, confined cursor kept at the centre; the moves still give mSpeed
			if (CursorVisible == app.mouseLock) CursorVisible = !app.mouseLock;
			if (app.mouseLock && Focused)
			{
				Point c = PointToScreen(new Point(ClientSize.Width / 2, ClientSize.Height / 2));
				OpenTK.Input.Mouse.SetPosition(c.X, c.Y);
				input.mpos = new Vector4(ClientSize.Width / 2, ClientSize.Height / 2, 0, 0);
			}
			renderer.startFrame(vp);
			app.render(renderer);
			SwapBuffers();
			input.endFrame();
		}
	}
}
