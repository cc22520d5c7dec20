/*
 * Progress poll result; the progress fraction, times 100, captions the bar and the status.
 */
namespace OTK3.ai {
    internal class SDProgress {
        public float progress;
        public string eta_relative;
        public string current_image;
        public string textinfo;
        public SDState state = new SDState();
    }
}
