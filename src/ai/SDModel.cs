/*
 * A model list entry read by handleModels; model_name labels the UI's model buttons.
 */
namespace OTK3.ai {
    internal class SDModel {
        public string title;
        public string model_name;
        public string hash;
        public string sha256;
        public string filename;
        public string config;
    }
}
