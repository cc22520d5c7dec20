using OTK3._main;
using OTK3.basic;

namespace OTK3.Tests
{
	/// <summary>
	/// One window for every test that needs GL: the engine caches GL objects (default shader, white
	/// texture) that must outlive each test, so the context is never disposed during the run.
	/// </summary>
	static class TestWindow
	{
		static HWWindow window;

		public static HWWindow get()
		{
			if (window == null)
			{
				window = new HWWindow(640, 480, "tests");
				window.Visible = true;
			}
			window.MakeCurrent();
			return window;
		}

		/// Runs the app for some frames as the window's run loop does.
		public static void frames(App app, int n = 3)
		{
			HWWindow w = get();
			for (int i = 0; i < n; i++) w.step(app);
		}
	}
}
