/*
 * A 2D paint workspace with a canvas beside a tool column. handle routes hotspots each frame, and
 * handleCanvas feeds the mouse position into the brush with pressure 1 while pressed and 0
 * otherwise. The brush writes into the paint layer, which renderTo draws over a cleared viewport.
 */
using OpenTK;
using OTK3._apps.paint;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using System.Windows.Forms;

namespace OTK3._apps.editor {
    //
    // editor specific ui, 
    //

    class PaintUi : Workspace {
        string tool = "draw";
        Brush brush = new Brush();
        // the strokes so far, in window pixels; erase stamps the canvas black over them
        HWLayer paint = new HWLayer(FillMode.Faces, BlendFunc.Alpha) { depthTest = false, depthWrite = false };
        View3D canvas = new View3D(0);

        public PaintUi() {
            // Brush.brushShader is static and created once, then shared by every PaintUi; the
            // paint layer draws with it and samples the brush texture.
            brush.prop = new BrushPreset("pen", 12, 1, 0.25f, "quad", true, 0);
            if (Brush.brushShader == null) Brush.initBrushShader();
            paint.shader = Brush.brushShader;
            paint.setSampler("diffuse", brush.brushTex);
        }

        public override void layoutUi(Layout layout, string parent) {
            // The canvas takes the remaining width; the right frame stacks the draw and erase
            // tools and a clear button.
            layout.divideH(parent, "canvas:canvas.|right:frame-----", 0, 0, 0);

            string toolbox = "draw:tool-|erase:tool-|-|clear:button-|.";
            layout.divideV("right", toolbox, 0, 0, 0);
        }

        public override void handle(Hotspot spot) {

            if (spot.type == "tool") {
                tool = spot.option(tool, "button");
            }

            if (spot.name == "canvas") {
                handleCanvas(spot);
            }

            if (spot.name == "clear" && spot.click) {
                paint.clear();
            }
        }

        void handleCanvas(Hotspot spot) {
            canvas.resize(spot.rect);
            // hue is 0 for erase and 1 for draw. The canvas is resized to the hotspot first, so
            // spaceCoords maps the mouse into the current canvas rect.
            brush.hue = tool == "erase" ? 0 : 1;
            brush.update(paint, canvas.spaceCoords(spot.input.mpos), spot.down ? 1 : 0);
        }

        /// <summary>
        /// clearScreen(0) fills the canvas black before the strokes are drawn.
        /// </summary>
        public override void renderTo(HWRenderer renderer) {
            renderer.setViewport(canvas);
            renderer.clearScreen(0);
            renderer.drawLayer(paint);
        }
    }
}
