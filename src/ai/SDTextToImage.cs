/*
 * Text-to-image request body; Stable1111's constructor overrides size, steps and cfg, and StableUi
 * edits the prompts, steps and cfg.
 */
namespace OTK3.ai {
    internal class SDTextToImage {
        public string prompt;
        public string negative_prompt;
        public int steps = 20;
        public float cfg_scale = 7.5f;
        public int width = 768;
        public int height = 512;
        public int seed = -1;
        public string sampler_name = "Euler a";
        public bool tiling;
    }
}
