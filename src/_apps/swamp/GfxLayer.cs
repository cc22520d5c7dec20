using OpenTK;
using OpenTK.Graphics.OpenGL;
using OTK3.basic;
using OTK3.math;
using OTK3.sdf;
using System;

namespace OTK3._apps.swamp {

	/// <summary>
	/// One 2D item grid with its graphics, debug lines and box colliders.
	/// </summary>
	internal class GfxLayer {
        public RessourceGrid2<OTK3.math.GridItem> layer; 
		public HWLayer gfx = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        public HWLayer gfxDebug = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        public sdfUnion collider = new sdfUnion();

		public GfxLayer(OTK3._main.HWShader shader, uint seed, float cellSize, int rad, float regeneration, float density = 1) {
			if(shader != null)
                this.gfx.shader = shader;
            layer = new RessourceGrid2<GridItem>(seed, cellSize, rad, regeneration, density);
		}

		public void addCollBox(OTK3.basic.System3D sys, float w, float h, float d, OpenTK.Vector4 color, string key = "") {
			this.gfxDebug.drawBox(sys, w, h, d, color);
			// sdfBox takes half extents, hence the 0.5.
			sdfBox box = new sdfBox(sys.clone(), new OpenTK.Vector3(w, h, d) * 0.5f);
			box.key = key;
			this.collider.members.Add(box);
		}

		public int tryHarvest(System3D cam, float dist, double elapsed) {
			int result = 0;
			String key = checkHarvest(cam, dist, elapsed);
			// An empty key means no item was found in range.
			if (key != "")
				result = harvest(key) ? 1 : 0;
			return result;
		}

		public String checkHarvest(System3D cam, float dist, double elapsed) {
			int count = 0;
            GridItem closest;
            String closest_key = "";

			//find nearest item in front of the camera
			Vector4 p1 = cam.Pos; p1.Xyz += cam.Dir; p1.Y = 0.1f;
			layer.findNearest2(p1, dist, out closest, out closest_key);

			if(closest != null)
				count++;
			return closest_key;
		}

		public bool harvest(string fkey) {
            // rebuild forces the next update to redraw even when dynamic is false.
            layer.killKey(fkey);		//mark as harvested
			layer.rebuild = true;		//reset all item gfx
			return true;
		}

		/// <summary>
		/// Draw a single grid item into the layer
		/// </summary>
		public delegate void DrawHandler(GfxLayer target, System3D sys, System3D cam, uint seed);

        /// <summary>
        /// Update the graphics layer
        /// </summary>
        /// <param name="cam">the origin position to build around</param>
        /// <param name="eval">the World evaluation function</param>
        /// <param name="dynamic">false = only draw when rebuild = true :: true = draw every frame</param>
        /// <param name="handler">Draw each of the grid cells</param>
        public void update(System3D cam, double elapsed, Evaluation eval, DrawHandler handler, bool dynamic = false) {
            //update regeneration
            layer.updateKeyRegeneration(elapsed);

            //collect items from grid
            layer.collect(cam.Pos, eval);

            //rebuild? draw items
            if (dynamic || layer.rebuild) {
                this.gfx.clear();
                this.gfxDebug.clear();
                this.collider.Clear();

                // Items still regenerating are left out of graphics; colliders are cleared and
                // only handler can add them back.
                foreach (var value in layer.items2) {
                    if (!layer.regenerating.ContainsKey(value.Key)) {
                        GridItem item = value.Value;
                        item.reset();   //sets .exists = true                   
                        handler(this, item.sys, cam, item.seed);
                    }
                }
                layer.rebuild = false;
            }
        }
    }
}
