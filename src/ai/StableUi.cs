/*
 * Lays out and drives the image-generation screen around a shared Stable1111 client. layoutUi
 * splits the area into a left bar (current model, one button per fetched model, image-to-image
 * button) and a main column (canvas, progress bar, and a panel of prompts, sliders, status and
 * generate button). handle branches on each hotspot's name or type: it writes prompts, steps and
 * cfg straight into sd.txtToImgData, starts jobs, and on the progress hotspot calls sd.update,
 * which sends progress polls. renderTo draws the latest result texture, then the two prompt
 * editors.
 */
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using System;

namespace OTK3.ai {
    /// <summary>
    /// my first AI UI
    /// </summary>
    internal class StableUi : Workspace {
        /// <summary>
        /// The shared client; handle both reads its progress and writes its request data.
        /// </summary>
        public Stable1111 sd;
        public TextEdit prompt = new TextEdit("");
        public TextEdit negprompt = new TextEdit("");
        /// <summary>
        /// Cleared and refilled on every renderImage call.
        /// </summary>
        private HWLayer gfxImage = new HWLayer();
        /// <summary>
        /// ortho view, one unit per pixel, centred on the canvas spot
        /// </summary>
        private View3D canvas = new View3D(-1);

        public StableUi(Stable1111 sd) {
            this.sd = sd;
        }
        public override void layoutUi(Layout layout, string parent) {
            layout
                .divideH(parent, 
                "leftbar:frame-------|main.",
                0, 0, 0);
            layout.divideV("leftbar",
                "currentmodel:label-" +
                "|rest.|" +
                "ImgToImg:button-",
                4, 0, 0);
            // Model buttons appear only once handleModels has set sd.models; before that the
            // "rest" area is left undivided.
            if (sd.models != null) {
                // spot.id indexes sd.models in handle, so this count must match the array length.
                layout.divideV("rest", "model*" + sd.models.Length + ":model-|.", 0, 0, 0);
            }
            layout
                .divideV("main",
                    "canvas:canvas.....|"+
                    "progress:hBar-|"+
                    "dat:frame----."
                    , 0, 0, 0);
            layout.divideH("dat",
                "prompt:frame.|" +
                "negprompt:frame.|" +
                "buttons-----"
                , 4, 0, 0);
            layout.divideV("buttons",
                "status:label-|." +
                "|steps:hSlider-|" +
                "cfg:hSlider-|" +
                "generate:button-"
                , 0, 0, 0);

        }

        public override void handle(Hotspot spot) {

            if (spot.name == "currentmodel") {
                spot.caption = sd.currentModel;
            }

            if (spot.type == "model") {
                string m = sd.models[spot.id].model_name;
                // currentModel changes only after handleSetModel re-reads the options, not when
                // setModel is called here.
                string s = spot.option(sd.currentModel, m, "button");
                spot.caption = m;
                if (sd.currentModel != s) {
                    sd.setModel(s);
                }
            }

            if (spot.name == "cfg") {
                // The slider spans 1 to 20, and the caption truncates to one decimal: 7.56 becomes
                // Floor(75.6) / 10 = 7.5.
                sd.txtToImgData.cfg_scale = spot.hSlider(sd.txtToImgData.cfg_scale, 1, 20, "cfg scale " + (Math.Floor(sd.txtToImgData.cfg_scale * 10) / 10));
            }
            if (spot.name == "steps") {
                int st = sd.txtToImgData.steps;
                // Rounds the slider's float back to a whole step count in 1..100; the caption
                // shows the value from before this frame's change.
                st = (int)Math.Round(spot.hSlider(st, 1, 100, "steps " + sd.txtToImgData.steps));
                sd.txtToImgData.steps = st;
            }

            if (spot.name == "status") {
                // Any progress above zero takes priority; otherwise the caption reports the API's
                // online flag.
                spot.caption =
                    sd.sdProgress.progress > 0 ? Math.Floor(sd.sdProgress.progress * 100) + " %" :
                    sd.api.online ? "online" : "offline";
            }
            if (spot.name == "canvas") {
                canvas.resize(spot.rect);
            }
            if (spot.name == "progress") {
                // polls the server's progress (and ends the job's polling) once per frame
                sd.update(spot.input.elapsed);
                spot.valueX = sd.sdProgress.progress;
                spot.caption = Math.Floor(sd.sdProgress.progress * 100) + "%";
            }

            if (spot.name == "prompt") {
                sd.txtToImgData.prompt = spot.textBox(prompt, 8);
            }
            if (spot.name == "negprompt") {
                sd.txtToImgData.negative_prompt = spot.textBox(negprompt, 8);
            }


            if (spot.name == "generate") {
                // Greyed while progress is above zero; a click is handled only when progress reads
                // zero.
                if (sd.sdProgress.progress > 0) {
                    spot.greyed = true;
                } else {
                    if (spot.click) {
                        sd.startTextToImage();
                    }
                }
            }
            // Same guard as generate, but the source image is sd.initImg2, not the canvas.
            if (spot.name == "ImgToImg") {
                if (sd.sdProgress.progress > 0) {
                    spot.greyed = true;
                } else {
                    if (spot.click) {
                        sd.startImageToImage();
                    }
                }
            }
        }

        /// <summary>
        /// Draws the image first, then the two prompt editors.
        /// </summary>
        public override void renderTo(HWRenderer renderer) {
            renderImage(renderer);
            prompt.renderTo(renderer);
            negprompt.renderTo(renderer);
        }

        /// <summary>
        /// renders the current image
        /// </summary>
        /// <param name="renderer"></param>
        public void renderImage(HWRenderer renderer) {
            // The viewport comes from canvas, which the "canvas" hotspot resizes to its rect in
            // handle.
            renderer.setViewport(canvas);
            // Clearing first keeps quads from piling up across frames.
            gfxImage.clear();
            // The quad uses the requested size, not the size of the returned texture; the negative
            // height puts v 0 (the image's top row) at the top of the y-down view.
            gfxImage.drawTexQuad(sd.txtToImgData.width, -sd.txtToImgData.height);
            // Binds whatever sd.tex holds now; handleImage replaces it when a result arrives.
            gfxImage.shader.setSampler("diffuse", sd.tex);
            renderer.drawLayer(gfxImage);
        }
    }
}
