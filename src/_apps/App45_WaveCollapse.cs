/*
 * Generates a tile grid in the style of wave function collapse from a small hand-drawn sample. The
 * constructor writes the sample into a TileList, whose analyze step collects each distinct 3x3
 * window as a nine-character pattern key, and seeds a 20x20 output grid in which each cell is a
 * string of all candidate characters. Each frame, mainloop draws every cell's candidates and, when
 * the last checkAll found an undecided cell, collapsePattern fixes one cell at random and
 * propagates through checkEnv, which narrows 3x3 neighbourhoods to what the sample patterns allow.
 * A mouse click resets the output with a fixed border and starts again. A second, adjacency-rule
 * solver (rules, checkRules, checkTile) works on the same grid through collapseTile.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.io;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OTK3._apps
{
	/// <summary>
	/// Holds the first characters of a 3x3 window in row-major order; key joins them, so character
	/// y*3+x of the key is the cell at column x, row y.
	/// </summary>
	class TilePattern
	{
		public String key()
		{
			return string.Join("", tiles);
		}
		public List<String> tiles = new List<String>();
	}

	/// <summary>
	/// Grid of cell strings stored row-major in tiles, where each string lists the characters still
	/// possible for that cell; a one-character string is a decided cell.
	/// </summary>
	class TileList
	{
		public List<String> tiles;
		public int width, height;
		/// <summary>
		/// Fill string for new cells and the value returned for any coordinate outside the grid, so
		/// reads past the edge see this fill.
		/// </summary>
		public String superposition;
		/// <summary>
		/// Row that the next writeSingle call fills.
		/// </summary>
		private int posY;


		private Random rnd = new Random();

		public TileList()
		{
			init(0, 0, "");
		}

		public TileList(int width, int height, String superposition)
		{
			init(width, height, superposition);
		}
		private void init(int width, int height, String superposition)
		{
			tiles = new List<string>();
			this.width = width;
			this.height = height;
			clear(superposition);
		}

		public void clear(String superposition)
		{
			clear(superposition, width, height);
		}

		/// <summary>
		/// Distinct first characters seen by readPattern, in first-seen order; analyze resets it,
		/// and the app uses it as the full candidate set for output cells.
		/// </summary>
		public String fullList = "";

		/// <summary>
		/// Rebuilds tiles with width*height copies of superposition and restarts writeSingle at row
		/// 0.
		/// </summary>
		public void clear(String superposition, int width, int height)
		{
			this.width = width;
			this.height = height;
			posY = 0;
			this.superposition = superposition;
			tiles.Clear();
			for (int i = 0; i < width * height; i++)
				tiles.Add(superposition);
			
		}

		/// <summary>
		/// Out-of-range coordinates return superposition instead of throwing, which lets
		/// neighbourhood scans read past the edges.
		/// </summary>
		public String getList(int x, int y)
		{
			if (x < 0 || x >= width)
				return superposition;
			if (y < 0 || y >= height)
				return superposition;
			return tiles[y * width + x];
		}

		/// <summary>
		/// Writes outside the grid are dropped without notice.
		/// </summary>
		public void setList(int x, int y, String list)
		{
			if (x < 0 || x >= width)
				return;
			if (y < 0 || y >= height)
				return;
			tiles[y * width + x] = list;
		}

		/// <summary>
		/// Writes one row, one character per cell, at posY and advances; height grows with the rows
		/// written, while the cells come from the list sized at construction, so the rows written
		/// must fit inside it.
		/// </summary>
		public void writeSingle(String content)
		{
			width = Math.Max(width, content.Length);
			height = posY + 1;
			for (int x = 0; x < content.Length; x++)
			{
				setList(x, posY, content.Substring(x, 1));
			}
			posY = height;
		}

		/// <summary>
		/// Sets the outer ring of cells to content; corners are written by both loops.
		/// </summary>
		public void border(String content)
		{
			for (int x = 0; x < width; x++)
			{
				setList(x, 0, content);
				setList(x, height - 1, content);
			}
			for (int y = 0; y < height; y++)
			{
				setList(0, y, content);
				setList(width - 1, y, content);
			}
		}

		/// <summary>
		/// Returns null unless a full 3x3 window starting at (posX, posY) lies inside the grid,
		/// e.g. on a 16x16 grid valid starts are 0 to 13. Only the first character of each cell is
		/// kept, and each new one is appended to fullList.
		/// </summary>
		public TilePattern readPattern(int posX, int posY)
		{
			if (posX < 0 || posX > width - 3 || posY < 0 || posY > height - 3)
				return null;
			TilePattern pattern = new TilePattern();
			for (int y = 0; y < 3; y++)
				for (int x = 0; x < 3; x++)
				{
					int tx = posX + x;
					int ty = posY + y;
					String s = getList(tx, ty).Substring(0, 1);
					pattern.tiles.Add(s);
					if (!fullList.Contains(s))
						fullList += s;
				}
			return pattern;
		}

		public List<String> patterns = new List<string>();

		/// <summary>
		/// Slides the window over every start position, 14x14 = 196 windows for the 16x16 sample,
		/// and stores each key once in patterns. patterns is not cleared here, so a second call
		/// adds to the existing list.
		/// </summary>
		public void analyze()
		{
			fullList = "";
			for (int y = 0; y <= height - 3; y++)
				for (int x = 0; x <= width - 3; x++)
				{
					String key = readPattern(x, y).key();
					if (!patterns.Contains(key))
						patterns.Add(key);
					Console.WriteLine(key);
				}
			Console.WriteLine(patterns.Count);
		}

		public void findMatch(int posX, int posY)
		{

		}

	}

	class App45_WaveCollapse : App
	{
		private HWTexture tex = new HWTexture(paths.ress + "wht.png", 4, false);

		TileList pattern;
		TileList output = new TileList(20, 20, "");
		/// <summary>
		/// Counts keyed "tile neighbour direction", filled by getDirectionRules and read by
		/// checkRules and checkTile.
		/// </summary>
		Dictionary<String, int> rules = new Dictionary<string, int>();
		Dictionary<String, int> counts = new Dictionary<string, int>();

		Random rnd = new Random();

		View3D view = new View3D(-30f, 0.01f, 10000f);
		HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
		HWLayer gfxFaces = new HWLayer(FillMode.Faces, BlendFunc.Normal);

		/// <summary>
		/// The eight neighbour offsets; a list index is the direction number used in rule keys.
		/// </summary>
		List<Vector2> directions = new List<Vector2>();
		Dictionary<String, Vector4> colors = new Dictionary<string, Vector4>();

		/// <summary>
		/// Lowest-entropy undecided cell and its candidate count from the last checkAll;
		/// nextEntropy is -1 when no cell has more than one candidate, and its start value of 0
		/// keeps mainloop from stepping until the first click.
		/// </summary>
		int nextX, nextY, nextEntropy;

		public App45_WaveCollapse()
		{
			title = "Wellenkollapsdingensalgo";
			gfxFaces.shader = gfxLines.shader;
			gfxLines.lineWidth = 3f;
			gfxLines.depthTest = gfxLines.depthWrite = false;
			gfxFaces.depthTest = gfxFaces.depthWrite = false;
			// dx is the outer loop and dy the inner, giving directions 0 to 7 as (-1,-1), (-1,0),
			// (-1,1), (0,-1), (0,1), (1,-1), (1,0), (1,1).
			int i = 1;
			for (int dx = -i; dx <= i; dx++)
				for (int dy = -i; dy <= i; dy++)
					if (dx != 0 || dy != 0)
						directions.Add(new Vector2(dx, dy));
				

			// Cells never written keep "_".
			pattern = new TileList(16, 16, "_");
			pattern.writeSingle("CCCCCCCCCCCCCCCC");
			pattern.writeSingle("C......C.......C");
			pattern.writeSingle("CCCC...C....CCCC");
			pattern.writeSingle("C......C.......C");
			pattern.writeSingle("C...C.....CCC..C");
			pattern.writeSingle("C...C.....C....C");
			pattern.writeSingle("C...CCC0CCC....C");
			pattern.writeSingle("C...C.....C....C");
			pattern.writeSingle("C...C.C...CCC..C");
			pattern.writeSingle("C.....C........C");
			pattern.writeSingle("C.....0........C");
			pattern.writeSingle("C.....C........C");
			pattern.writeSingle("C...CCC...CCCC.C");
			pattern.writeSingle("C...C......C...C");
			pattern.writeSingle("C...C......C...C");
			pattern.writeSingle("CCCCCCCCCCCCCCCC");


			// analyze must run before output is built, because it fills fullList, the candidate
			// set of every output cell.
			pattern.analyze();
			Console.WriteLine(pattern.fullList);

			output = new TileList(20, 20, pattern.fullList);

			// Characters without an entry here are drawn grey by drawList.
			colors.Add(".", new Vector4(0, 0, 1, 1));
			colors.Add("S", new Vector4(0, 0, 1, 1));
			colors.Add("C", new Vector4(1, 1, 0,1));
			colors.Add("L", new Vector4(0, 1, 0, 1));
			colors.Add("V", new Vector4(1, 0, 0, 1));
			colors.Add("X", new Vector4(0.3f, 0.3f, 0.3f, 1));
			colors.Add("E", new Vector4(0.2f, 0.2f, 0.2f, 1));
			colors.Add("I", new Vector4(0.4f, 0.4f, 0.4f, 1));
			colors.Add("0", new Vector4(1, 0.5f, 0f, 1));
			colors.Add("1", new Vector4(1, 0.5f, 0f, 1));
			colors.Add("2", new Vector4(1, 0.5f, 0f, 1));
			colors.Add("3", new Vector4(1, 0.5f, 0f, 1));


		}

		/// <summary>
		/// Fixes cell (tx, ty) only when a full checkAll pass changes nothing, so each random
		/// choice is made on a settled grid; otherwise that pass is this frame's work. One
		/// candidate is chosen uniformly, then up to 20 checkAll passes propagate it, and the last
		/// pass leaves nextX, nextY and nextEntropy for the next frame.
		/// </summary>
		void collapsePattern(int tx, int ty)
		{
			bool dirty = checkAll();
			if (dirty)
				return;
			Console.WriteLine("not dirty");
			String options = output.getList(tx, ty);
			int rndIndex = (int)(rnd.NextDouble() * options.Length);
			output.setList(tx, ty, options.Substring(rndIndex, 1));
			int i = 0;
			Console.WriteLine("rearrange");
			dirty = true;
			while (dirty && i < 20)
			{
				dirty = checkAll();
				i++;
			}
			Console.WriteLine(nextX + " " + nextY + " " + nextEntropy);
		}

		/// <summary>
		/// Runs checkEnv on every cell, x outer and y inner, while tracking the undecided cell with
		/// the fewest candidates; the &lt;= test lets later cells win ties, so among equals the one
		/// with the largest x, then largest y, is kept. Returns true if any cell narrowed.
		/// </summary>
		bool checkAll()
		{
			bool dirty = false;
			nextEntropy = -1;
			nextX = nextY = 0;
			for (int x = 0; x < output.width; x++)
				for (int y = 0; y < output.height; y++)
				{
					int entro = output.getList(x, y).Length;
					if (entro > 1)
					{
						if (nextEntropy < 0 || entro <= nextEntropy)
						{
							nextX = x;	
							nextY = y;
							nextEntropy = entro;
						}

					}
					dirty |= checkEnv(x, y);
				}
			Console.WriteLine(dirty);
			return dirty;
		}

		/// <summary>
		/// Edge cells return false at once, so the outer ring changes only as a neighbour of an
		/// inner cell.
		/// </summary>
		bool checkEnv(int tx, int ty, int depth = 0)
		{
			if (tx < 1 || ty < 1 || tx >= output.width - 1 || ty >= output.height - 1)
				return false;
			// env is row-major like a pattern key, so env[i] lines up with character i of every
			// pattern.
			List<String> env = new List<string>();
			for (int iy = 0; iy < 3; iy++)
				for (int ix = 0; ix < 3; ix++)
				{
					String t = output.getList(tx + ix - 1, ty + iy - 1);
					env.Add(t);
				}
			List<String> results = new List<string>();
			for (int i = 0; i < env.Count; i++)
				results.Add("");
			// A pattern fits when each of its nine characters is still a candidate of the matching
			// env cell; the characters of fitting patterns are gathered per position into results.
			// Example: if env[4] is "C.0" and only patterns with "." in the middle fit, results[4]
			// becomes ".".
			foreach (String s in pattern.patterns)
			{	//check against pattern
				bool matches = true;
				if (s.Length != env.Count)
					Console.WriteLine("can't compare.");
				for (int i = 0; i < env.Count; i++)
				{
					if (!env[i].Contains(s.Substring(i, 1)))
					{
						matches = false;
					}
				}
				if (matches)
				{
					for (int i = 0; i < env.Count; i++)
					{

						String c = s.Substring(i, 1);
						if (env[i].Contains(c) && !results[i].Contains(c))
							results[i] += c;
					}
				}
			}
			// A cell is rewritten only when results is non-empty and shorter than env; when no
			// pattern fits, results stays empty and the cell is left as it is. With the default
			// depth of 0 the write branch is taken; the message branch runs only from depth 4.
			bool dirty = false;
			for (int i = 0; i < env.Count; i++)
			{
				if (env[i].Length != results[i].Length && results[i].Length > 0)
				{

					int tiy = i / 3;
					int tix = i - 3 * tiy;
					dirty = true;
					if (depth < 4 && results[i].Length > 0)
						output.setList(tx + tix - 1, ty + tiy - 1, results[i]);
					else
					{
						Console.WriteLine("---------------------- no match @ " + tx + " " + ty);
						dirty = false;
					}
				}
			}
			return dirty;
		}

		public override void mainloop(Rect viewport, InputData input)
		{
			view.resize(viewport);

			gfxLines.clear();
			gfxFaces.clear();

			TileList tiles = output;

			// Half the grid size centres it on the origin: cell (0, 0) of a 20x20 grid is drawn at
			// (-10, -10).
			float width = tiles.width * 0.5f;
			float height = tiles.height * 0.5f;

			//draw tiles
			for (int y = 0; y < tiles.height; y++)
				for (int x = 0; x < tiles.width; x++)
				{
					String list = tiles.getList(x, y);
					float lx = (x - width);
					float ly = (y - height);
					drawList(lx, ly, 1f, list);
					gfxLines.color(0.1f, 1);
					gfxLines.drawRect(lx, ly, 1f, 1f);
				}

			//new step
			if (nextEntropy > 1)
				collapsePattern(nextX, nextY);
			
			//reset
			if (input.mClick)
			{
				// Refills every cell with all sample characters, fixes a "C" border like the
				// sample's, and starts a step at the last chosen cell.
				output.clear(pattern.fullList);
				output.border("C");
				collapsePattern(nextX, nextY);
			}
		}

		/// <summary>
		/// Picks one candidate of an undecided cell at random, then repeats solveStep until a full
		/// pass changes nothing; there is no pass limit.
		/// </summary>
		void collapseTile(int ix, int iy)
		{
			String list = output.getList(ix, iy);
			if (list.Length <= 1)
				return;
			int rndIndex = (int)Math.Floor(rnd.NextDouble() * list.Length);
			String newTile = list.Substring(rndIndex, 1);
			output.setList(ix, iy, newTile);
			//fill in gaps
			bool loop = true;
			while (loop)
			{
				loop = solveStep();
			}
		}

		/// <summary>
		/// One pass of checkRules over every cell; true if any cell lost a candidate.
		/// </summary>
		bool solveStep()
		{
			bool loop = false;
			for (int ix = 0; ix < output.width; ix++)
				for (int iy = 0; iy < output.height; iy++)
					loop |= checkRules(output, ix, iy);

			return loop;
		}

		

		/// <summary>
		/// Splits the unit cell into a subdiv x subdiv grid large enough for all candidates, subdiv
		/// = floor(sqrt(n-1)) + 1: 1 candidate fills the cell, 3 or 4 give 2x2, 5 gives 3x3.
		/// Candidates fill sub-squares row by row, leftovers stay empty, and an empty list draws
		/// nothing.
		/// </summary>
		void drawList(float ax, float ay, float size, String list)
		{
			Vector4 none = new Vector4(0.2f, 0.2f, 0.2f, 1f);
			if (list.Length > 0)
			{
				int max = list.Length;
				int subdiv = (int)Math.Sqrt(max - 1) + 1;
				float div = 1f / subdiv;
				Vector4 last = none;
				for (int iy = 0; iy < subdiv; iy++)
					for (int ix = 0; ix < subdiv; ix++)
					{
						int index = iy * subdiv + ix;
						if (index < max)
						{
							String t = list.Substring(index, 1);
							if (colors.ContainsKey(t))
								last = colors[t];
							else
								last = none;
							gfxFaces.color(last);
							// The same colour goes to all four corners through the vcolor
							// attribute.
							gfxFaces.writeData("vcolor", new Vector4[] { last, last, last, last });
							gfxFaces.drawRect(ax + ix * div, ay + iy * div, div, div);
						}
					}
			}
		}

		/// <summary>
		/// Faces are drawn first and lines after a depth clear, so outlines lie over the squares.
		/// </summary>
		public override void render(HWRenderer renderer)
		{
			renderer.clearScreen(0.3f, true);
			renderer.setViewport(view, null);
			gfxFaces.shader.setSampler("diffuse", tex);
			renderer.drawLayer(gfxFaces);
			renderer.clearDepth();
			renderer.drawLayer(gfxLines);
		}


		/// <summary>
		/// Records one rule per direction from the first character at (x, y) to the first character
		/// of each neighbour.
		/// </summary>
		void getRules(TileList tiles, int x, int y)
		{
			String tile = tiles.getList(x, y).Substring(0, 1);
			for (int i = 0; i < directions.Count; i++)
			{
				Vector2 dir = directions[i];
				getDirectionRules(tile, tiles, x, y, (int)dir.X, (int)dir.Y, "" + i);
			}
		}

		//tile at x, y: origin, dx, dy: direction
		void getDirectionRules(String tile, TileList tiles, int x, int y, int dx, int dy, String dir)
		{
			// Neighbours whose first character is "_" add no rule. Key layout: character 0 is the
			// tile, 2 the neighbour, and from 4 the direction index, e.g. "C . 6" for a "." at
			// offset (1,0) of a "C".
			String list = tiles.getList(x + dx, y + dy).Substring(0, 1);
			String none = "_";
			Boolean holdsInformation = list != none;
			if (holdsInformation)
			{
				String ruleKey = tile + " " + list + " " + dir;
				if (!rules.ContainsKey(ruleKey))
				{
					rules.Add(ruleKey, 0);
				}
				rules[ruleKey]++;
			}
		}

		/// <summary>
		/// Keeps a candidate only if, in each of the eight directions, some rule for that candidate
		/// and direction names a character still possible in that neighbour; counts are ignored.
		/// Decided and empty cells are skipped, and the result is true when the list changed.
		/// </summary>
		bool checkRules(TileList tiles, int x, int y)
		{
			String list = tiles.getList(x, y);
			bool isDirty = false;
			if (list.Length > 1)
			{
				//get all neighbors
				List<String> neighbors = new List<string>();
				for (int i = 0; i < directions.Count; i++)
				{
					Vector2 dir = directions[i];
					neighbors.Add(tiles.getList(x + (int)dir.X, y + (int)dir.Y));
				}
				String newList = "";

				//go through all tiles in list and keep those that fit in every direction
				for (int tiled = 0; tiled < list.Length; tiled++)
				{
					String tile = list.Substring(tiled, 1);
					Boolean allOk = true;
					for (int i = 0; i < directions.Count; i++)
					{
						Boolean dirOk = false;
						foreach (KeyValuePair<String, int> pair in rules)
						{
							String splitL = pair.Key.Substring(0, 1);
							int splitDir = int.Parse(pair.Key.Substring(4));
							if (tile == splitL && splitDir == i)
							{
								String splitR = pair.Key.Substring(2, 1);
								if (neighbors[splitDir].Contains(splitR))
									dirOk = true;
							}
						}
						if (!dirOk)
							allOk = false;
					}
					if (allOk)
						newList += tile;
				}
				if (newList != list)
				{
					isDirty = true;
					tiles.setList(x, y, newList);
				}
			}
			return isDirty;
		}

		/// <summary>
		/// Same filter as checkRules but through checkTile, keeping a candidate when its smallest
		/// per-direction count is above zero; minTotal starts at 100, so larger counts read as 100.
		/// It also runs on one-candidate cells, which can leave a cell empty.
		/// </summary>
		bool checkRules0(TileList tiles, int x, int y)
		{
			String list = tiles.getList(x, y);
			List<String> neighbors = new List<string>();
			for (int i = 0; i < directions.Count; i++)
			{
				Vector2 dir = directions[i];
				neighbors.Add(tiles.getList(x + (int)dir.X, y + (int)dir.Y));
			}
			bool isDirty = false;
			//go through all tiles in list and mark fitting options
			String newList = "";
			for (int tiled = 0; tiled < list.Length; tiled++)
			{
				int minTotal = 100;
				String tile = list.Substring(tiled, 1);
				for (int i = 0; i < directions.Count; i++)
					minTotal = Math.Min(minTotal, checkTile(tile, neighbors[i], "" + i));
				if (minTotal > 0)
				{
					newList += tile;
				}
			}

			if (newList != list)
			{
				isDirty = true;
				tiles.setList(x, y, newList);
			}
			return isDirty;
		}

		/// <summary>
		/// Sums the counts of rules for direction dir whose tile matches and whose neighbour
		/// character is in list; 0 means no rule allows any candidate there.
		/// </summary>
		int checkTile(String tile, String list, String dir)
		{
			int result = 0;
			foreach (KeyValuePair<String, int> pair in rules)
			{
				String splitDir = pair.Key.Substring(4);
				if (splitDir == dir)
				{
					String splitL = pair.Key.Substring(0, 1);
					String splitR = pair.Key.Substring(2, 1);
					if (splitL == tile && list.Contains(splitR))
					{
						result += pair.Value;
					}

				}
			}
			return result;
		}
	}



}
