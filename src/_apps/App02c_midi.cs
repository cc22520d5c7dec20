/*
 * Builds a five-channel looping song and hands it to a sequencer, which is then advanced once per
 * frame. The constructor does all setup: each Part gets its beat, hard and key strings, is
 * attached to a named channel of the Song, and the Song's theme and speed are set before the Song
 * is loaded. After that, mainloop only forwards each frame's elapsed time to the sequencer.
 */
using System.Drawing;
using System.Timers;
using OpenTK.Audio.OpenAL;
using OpenTK.Graphics.OpenGL;
using OTK3.basic;
using OTK3.sound;
using Color = OpenTK.Graphics.Color4;
using Rect = OTK3._main.Rect;

namespace OTK3._apps
{
	class App02c_midi: App
	{		
		/// <summary>
		/// Created with the app, so the constructor can load the song into it and mainloop can
		/// advance it.
		/// </summary>
		private Sequencer sequencer = new Sequencer();

		public App02c_midi()
		{
			Song sng = new Song();
		
			Part loop1 = new Part("loop1", 1);

			sng.addChannel("piano" ,24, 0, 50, loop1);

			loop1.beat = "xxxx";
			loop1.hard = "8676";
			loop1.addKey("0-0-");
			loop1.addKey("1-1-");
			loop1.addKey(".2.2");
	
			Part loop2 = new Part("loop2", 1);
			sng.addChannel("piano_lh", 24, 2, 30, loop2);
			loop2.beat = "xxxx";
			loop2.hard = "8676";
			loop2.addKey("0-0-0-0- 0-0-0--- 1-100-0- 1-110-00");

			Part loop3 = new Part("loop3", 1);
			sng.addChannel("main", 2, 0, 50, loop3);
			loop3.beat = "x-x- x-xx x-xx x---  x--x x-xx x-xx x---  x-x- x-xx x-xx x---  x--x x-x- x--x x-xx";
			loop3.hard = "8676";
			loop3.addKey("0123 0123 0123 0123 0123 0123 0123 0123");

			Part loop4 = new Part("loop4", 1);
			sng.addChannel("main2", 64, -1, 80, loop4);
			loop4.beat = "x--- x.x- x--- x---  x--- x--- x-x- x--- -- x--- x.x- x--- x---  x--- x--- x-x- x--- -- ----";
			loop4.hard = "8676";
			loop4.addKey("0001 0101 2212 2021");

			Part loop5 = new Part("loop5", 1);
			sng.addChannel("ping", 24, 2, 50, loop5);
			loop5.beat = "x... x.x. x... .... x... x.x. x... ....";
			loop5.hard = "8676";
			loop5.addKey("123");

			sng.theme = "TTTT TTTT TTTT TTTT  TTTT DDDD tttt SSSS  TTTT DDDD tttt SSSS TTTT DDDD tttt SSSS TTTT TTTT DDDD DDDD TTTT TTTT DDDD DDDD";
			sng.speed = 4;

			// Called last, once every part, the theme and the speed have been set on the song.
			sequencer.loadSong(sng);
        }

		public override void mainloop(Rect viewport, _main.InputData input)
		{
			// The sequencer is advanced by each frame's elapsed time and draws nothing to the
			// viewport.
			sequencer.update(input.elapsed);
		}

	}

}
