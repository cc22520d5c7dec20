using System;
using System.IO;
using System.Linq;
using Xunit;
using OTK3.sound;

namespace OTK3.Tests
{
	/// the sequencer's MIDI messages, as the winmm stand-in logs them
	public class SoundTests
	{
		[Fact]
		public void sequencerSendsTheSongsNotesInOrderAtItsSpeed()
		{
			string log = Path.GetTempFileName();
			Environment.SetEnvironmentVariable("OTK3_WINMM_LOG", log);
			try
			{
				Sequencer seq = new Sequencer();
				Song song = new Song();
				Part p = new Part("p", 1);
				song.addChannel("a", 24, 0, 50, p);
				p.beat = "x-x-";
				p.addKey("0123");
				Part q = new Part("q", 1);
				song.addChannel("b", 2, 1, 80, q);
				q.beat = "x...";
				q.addKey("1");
				song.theme = "TTTT";
				song.speed = 4;
				seq.loadSong(song);
				// one step a quarter second: a second of updates runs four steps
				for (int i = 0; i < 8; i++) seq.update(0.125);
			}
			finally { Environment.SetEnvironmentVariable("OTK3_WINMM_LOG", null); }
			string[] on = File.ReadAllLines(log).Where(l => l.Contains("note-on")).Select(l => l.Substring(l.IndexOf("note-on"))).ToArray();
			// steps 0 and 2 of channel a's beat, step 0 of channel b's, nothing more in four steps
			Assert.Equal(new[] { "note-on ch=0 note=50 vel=127", "note-on ch=1 note=66 vel=127", "note-on ch=0 note=57 vel=127" }, on);
		}

		/// each key line ends its note after its own hold: a long first line does not lengthen the second's
		[Fact]
		public void keyLinesHoldTheirOwnNotes()
		{
			Song song = new Song();
			Part p = new Part("p", 1);
			song.addChannel("a", 24, 0, 50, p);
			p.beat = "x...";
			p.addKey("0---");
			p.addKey("1...");
			var commands = new System.Collections.Generic.SortedList<int, System.Collections.Generic.List<byte[]>>();
			song.channels[0].getPackages(0, "TTTT", 1, commands);
			Assert.Equal(new[] { 1, 4 }, commands.Where(c => c.Value.Any(m => m[0] == (byte)Channel.Command.NoteOff)).Select(c => c.Key));
		}
	}
}
