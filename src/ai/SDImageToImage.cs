/*
 * Request body for the image-to-image call: startImageToImage copies prompt, sampler, steps, cfg
 * and size from the text request and fills init_images before sending it.
 */
namespace OTK3.ai {
    internal class SDImageToImage {
        public string[] init_images;
        public int resize_mode;
        public float denoising_strength = .5f;
        public float image_cfg_scale;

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
