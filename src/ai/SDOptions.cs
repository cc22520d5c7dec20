/*
 * Options body, read to learn the current model and sent to switch it.
 */
namespace OTK3.ai {
    internal class SDOptions {
        public string sd_model_checkpoint;
    }
}
