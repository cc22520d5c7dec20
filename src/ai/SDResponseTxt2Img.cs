/*
 * Reply to both generation calls; handleImage decodes only images[0].
 */
namespace OTK3.ai {
    internal class SDResponseTxt2Img {
        public string[] images;
        public object parameters;
        public string info;
    }
}
