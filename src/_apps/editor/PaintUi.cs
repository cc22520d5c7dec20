using OpenTK;
using OTK3.layout;
using System.Windows.Forms;

namespace OTK3._apps.editor {
    //
    // editor specific ui, 
    //

    class PaintUi : Workspace {
        string tool;

        public override void layoutUi(Layout layout, string parent) {
            // Canvas takes the free space, the toolbox column sits at the right.
            layout.divideH(parent, "canvas:canvas.|right:frame-----", 0, 0, 0);

            string toolbox = "draw:tool-|erase:tool-|-|clear:button-|.";
            layout.divideV("right", toolbox, 0, 0, 0);
        }

        public override void handle(Hotspot spot) {

            if (spot.type == "tool") {
                // Tool buttons act as one option group sharing the tool field.
                tool = spot.option(tool, "button");
            }

            if (spot.name == "canvas") {
                handleCanvas(spot);
            }
        }

        void handleCanvas(Hotspot spot) {
        }
    }
}
