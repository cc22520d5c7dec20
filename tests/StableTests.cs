/*
 * Drives Stable1111 against a Python server child process: it waits for the model list, switches
 * model, then generates an image while stepping update and tracking the highest progress seen.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Xunit;
using OTK3.ai;

namespace OTK3.Tests
{
	/// Stable1111 against the stand-in server stubs/stableserver/server.py, started on a free loopback port
	public class StableTests
	{
		/// <summary>
		/// Polls every 50 ms, at most 200 times; on timeout it returns quietly and the next
		/// assertion fails.
		/// </summary>
		static void waitFor(Func<bool> done)
		{
			for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(50);
		}

		[Fact]
		public void switchesModelAndMakesAnImageWithProgress()
		{
			Process server = Process.Start(new ProcessStartInfo("python3", "\"" + paths.ress + "../stubs/stableserver/server.py\" 0 0.2")
				{ UseShellExecute = false, RedirectStandardOutput = true });
			try
			{
				// The server's first output line gives its address, so reading it also waits until
				// it listens.
				Environment.SetEnvironmentVariable("OTK3_SD_URL", server.StandardOutput.ReadLine().Replace("listening on ", ""));
				Stable1111 sd = new Stable1111(96, 64, 8);
				waitFor(() => sd.models != null && sd.currentModel != "");
				Assert.Equal(3, sd.models.Length);
				Assert.Equal(sd.models[0].model_name, sd.currentModel);
				sd.setModel(sd.models[2].model_name);
				waitFor(() => sd.currentModel == sd.models[2].model_name);
				Assert.Equal(sd.models[2].model_name, sd.currentModel);

				sd.startTextToImage();
				float most = 0;
				// At most 400 ticks; update gets the 0.025 s each sleep took.
				for (int i = 0; i < 400 && sd.imgBusy; i++)
				{
					Thread.Sleep(25);
					sd.update(0.025);
					most = Math.Max(most, sd.sdProgress.progress);
				}
				Assert.False(sd.imgBusy);
				Assert.True(most > 0 && most < 1, "progress seen while busy: " + most);
				Assert.Equal(96, sd.tex.tw);
				Assert.Equal(64, sd.tex.th);
			}
			finally
			{
				Environment.SetEnvironmentVariable("OTK3_SD_URL", null);
				server.Kill();
			}
		}
	}
}
