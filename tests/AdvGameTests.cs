using Xunit;
using OTK3._apps.adv;

namespace OTK3.Tests
{
	/// AdvGame rules, commands and scene changes on StoryWeentown (no GL: no frame is run)
	public class AdvGameTests
	{
		static StoryWeentown started(string scene)
		{
			StoryWeentown g = new StoryWeentown();
			g.initStory();
			g.exec("nextScene:" + scene);
			g.update();
			return g;
		}

		[Fact]
		public void execTestsEveryClauseBeforeAnySet()
		{
			StoryWeentown g = started("titel");
			Assert.False(g.exec("lattice?down:up;gully?open"));
			Assert.Equal("down", g.states["lattice"]);
			// the lever pair: the first rule marks the command done, so the second does not switch back
			g.exec("command:use lever");
			Assert.True(g.exec("command?use lever:done;lattice?down:up"));
			Assert.False(g.exec("command?use lever:done;lattice?up:down"));
			Assert.Equal("up", g.states["lattice"]);
			g.messages.Clear();
			Assert.True(g.exec("x?unknown;msg:a|b"));
			Assert.Equal(new[] { "a", "b" }, g.messages);
			Assert.False(g.states.ContainsKey("msg"));
		}

		[Fact]
		public void goEntersScenesAndRulesAnswerCommands()
		{
			StoryWeentown g = started("blk");
			Assert.Equal("titel", g.sceneName);
			Assert.Equal("go", g.current.areaAt(1, -3).verbs[0]);
			g.command("go", "", "far");
			Assert.Equal("far", g.sceneName);
			Assert.Equal("done", g.states["command"]);

			g = started("strand");
			g.command("look", "", "writing/1");
			Assert.StartsWith("Hier steht wohl", g.messages[0]);
			g.command("look", "", "mailbox");
			Assert.Equal(new[] { "Ein Briefkasten." }, g.messages);
			g.command("take", "", "fishhook");
			Assert.Equal("inv", g.states["fishhook"]);
			Assert.Null(g.current.areaAt(-155, -181));
			g.exec("newspaper:inv");
			g.command("use with", "newspaper", "tube");
			Assert.Equal("beach", g.states["newspaper"]);
			Assert.Equal("newspaper", g.current.areaAt(150, -165).name);
			g.command("use with", "crab", "water");
			Assert.Equal(new[] { "Das interessiert die Krabbe nicht im Geringsten." }, g.messages);

			// the hat on the lighthouse chair can be taken for the skeleton
			g = started("leuchtturm");
			g.command("take", "", "hat");
			Assert.Equal("inv", g.states["hat"]);

			// the lowered lattice blocks its gateway only: the gully cover below it takes clicks
			g = started("innenhof");
			Assert.Equal("lattice", g.current.areaAt(-130, -80).name);
			Assert.Equal("gully/2", g.current.areaAt(-120, -220).spot);
		}

		[Fact]
		public void areasTakeEitherSignAndVerblessOnesBlock()
		{
			AdvScene s = new AdvScene(null);
			s.defArea("gully", 2, "look", 3, -177, 116, -22);
			s.defArea("fruit", 0, "take", -35, 5, -21, -21);
			Assert.Equal("gully/2", s.areaAt(60, -190).spot);
			Assert.Equal("fruit", s.areaAt(-50, -5).name);
			s.defArea("lattice", 0, "", -209, 125, 338, -374, 2);
			s.defArea("over", 0, "look", 0, -170, 10, -10);
			Assert.Equal("lattice", s.areaAt(60, -190).name);
			Assert.Equal("lattice", s.areaAt(5, -175).name);
		}
	}
}
