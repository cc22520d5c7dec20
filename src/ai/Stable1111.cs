using OTK3.basic;
using OTK3.io;
using OTK3.layout;
using System;
using System.Linq;
using System.Net;

namespace OTK3.ai {
    /// <summary>
    /// Stable Diffusion control API
    /// </summary>
    internal class Stable1111 {
        /// <summary>
        /// web API; the server address is the setting OTK3_SD_URL (environment), by default the local server
        /// </summary>
        public WebAPI api = new WebAPI(Environment.GetEnvironmentVariable("OTK3_SD_URL") ?? "http://127.0.0.1:7860");
        /// <summary>
        /// Paths are joined to the api base address by WebAPI.
        /// </summary>
        private string userAPI          = "/user";
        private string ModelsAPI        = "/sdapi/v1/sd-models";
        private string TextToImageAPI   = "/sdapi/v1/txt2img";
        private string ImageToImageAPI  = "/sdapi/v1/img2img";
        private string OptionAPI        = "/sdapi/v1/options";
        private string ProgressAPI      = "/sdapi/v1/progress";
        private string OutputFolder   = "/streamingAssets";

        /// <summary>
        /// available models
        /// </summary>
        public SDModel[] models;

        /// <summary>
        /// progress of previous txt2img
        /// </summary>
        public SDProgress sdProgress = new SDProgress();
        /// <summary>
        /// parameters for text to image generation
        /// </summary>
        public SDTextToImage txtToImgData = new SDTextToImage();
        /// <summary>
        /// parameters for imgage to image generation
        /// </summary>
        public SDImageToImage imgToImgData = new SDImageToImage();

        /// <summary>
        /// current mode name
        /// </summary>
        public string currentModel = "";

        /// <summary>
        /// if something went wrong...
        /// </summary>
        public string error = "";

        /// <summary>
        /// web-call cool-down
        /// </summary>
        private double timeout;
        /// <summary>
        /// if new image is indicated as done
        /// </summary>
        private bool imgDone = true;
        /// <summary>
        /// flag to let ui know if image is currently rendering
        /// </summary>
        public bool imgBusy;
        /// <summary>
        /// if to render partial image
        /// </summary>
        public bool doRender = true;
        /// <summary>
        /// limiting the framerate when rendering
        /// in partial updates
        /// </summary>
        public double slowdown = 2;
        /// <summary>
        /// limiting renderings when rendering
        /// in partial updates
        /// </summary>
        private double ti;

        /// <summary>
        /// web client
        /// </summary>
        WebClient client = new WebClient();


        /// <summary>
        /// final rendering, maybe partial rendering, which needs to be stored
        /// for later use
        /// </summary>
        public HWTexture tex = new HWTexture();

        public HWTexture initImg    = new HWTexture(paths.ress + "test/car03.png");
        public HWTexture initImg2   = new HWTexture(paths.ress + "test/img2.png");

        /// <summary>
        /// Both requests go out at construction, so models and currentModel stay null and "" until
        /// the replies arrive.
        /// </summary>
        public Stable1111(int width=768, int height=512, int steps=10, float cfg=7.5f) {
            txtToImgData.width          = width;
            txtToImgData.height         = height;
            txtToImgData.steps          = steps;
            txtToImgData.cfg_scale      = cfg;
            txtToImgData.prompt         = "scale model of a spaceship, kitbash, weathered surface, greebles, lights";
            txtToImgData.negative_prompt = "";

            readModelList();
            getModel();
        }

        /// <summary>
        /// human readable percentage string
        /// if there is something...
        /// </summary>
        /// <returns></returns>
        public string percent() {
            // Returns "" at 0 so idle shows nothing; 0.456 gives "45%".
            return sdProgress.progress > 0 ? Math.Floor(sdProgress.progress * 100) + "%" : "";
        }

        /// <summary>
        /// polls the backend for progress and limits
        /// partial renderings while an image is rendering
        /// </summary>
        /// <param name="elapsed"></param>
        /// <returns>true if a progress request was sent</returns>
        public bool update(double elapsed) {

            // While busy, doRender is true for one call each time ti runs out, then false until
            // slowdown seconds pass again.
            if (imgBusy) {
                // slow
                doRender = false;
                ti -= elapsed;
                if (ti <= 0) {
                    // do it!
                    ti = slowdown;
                    doRender = true;
                }
            } else {
                doRender = true;
            }

            // Polls while offline, busy or right after a finish; imgDone is cleared after one
            // poll, so a finished image gets one more progress poll.
            if (!api.online || imgBusy || imgDone) {
                timeout -= elapsed;
                if (timeout <= 0) {
                    // Progress is polled at most every 0.7 seconds.
                    timeout = 0.7f;
                    api.request(ProgressAPI, null, new WebAPI.Handler(handleProgress));
                    imgDone = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// starts a single image generation from text
        /// </summary>
        public void startTextToImage() {
            // Flags are set before the request so update() starts polling even if the reply is
            // quick.
            imgBusy = true;
            imgDone = false;
            api.request(TextToImageAPI, txtToImgData, new WebAPI.Handler(handleImage));
            // Polls once right away instead of waiting for the first update() timeout.
            api.request(ProgressAPI, null, new WebAPI.Handler(handleProgress));
        }


        /// <summary>
        /// starts a single image generation from an image
        /// </summary>
        public void startImageToImage() {
            // Shared settings are copied each call, so the UI only has to edit txtToImgData.
            imgToImgData.prompt = txtToImgData.prompt;
            imgToImgData.negative_prompt = txtToImgData.negative_prompt;
            imgToImgData.sampler_name = txtToImgData.sampler_name;
            imgToImgData.steps = txtToImgData.steps;
            imgToImgData.cfg_scale = txtToImgData.cfg_scale;
            imgToImgData.height = txtToImgData.height;
            imgToImgData.width = txtToImgData.width;

            // Sends initImg2 only; initImg is never sent.
            imgToImgData.init_images = new string[] { api.writeImage(initImg2) };

            api.request(ImageToImageAPI, imgToImgData, new WebAPI.Handler(handleImage));

            // Here the flags are set after the request is sent, unlike startTextToImage.
            imgBusy = true;
            imgDone = false;

            api.request(ProgressAPI, null, new WebAPI.Handler(handleProgress));
        }

        #region actions

        public void readModelList() {
            api.request(ModelsAPI, null, new WebAPI.Handler(handleModels));
        }
        public void getModel() {
            api.request(OptionAPI, null, new WebAPI.Handler(handleOptions));
        }
        public void setModel(string modelName) {
            SDOptions options = new SDOptions();
            options.sd_model_checkpoint = modelName;
            api.request(OptionAPI, options, new WebAPI.Handler(handleSetModel));
        }
        #endregion
        #region call handler

        private void handleModels(WebResponse response) {
            models = api.readDataAs<SDModel[]>(response);
            // Throws if the reply held no list and models is null.
            foreach (SDModel m in models) {
                Console.WriteLine(m.model_name);
            }
        }
        private void handleOptions(WebResponse response) {
            SDOptions res = api.readDataAs<SDOptions>(response);
            // Keeps the part before the first dot, for example "abc.safetensors [h]" becomes
            // "abc"; this is compared with model_name in the UI.
            currentModel = res.sd_model_checkpoint.Split('.')[0];
            Console.WriteLine(">>" + currentModel);
        }
        /// <summary>
        /// Reads the option back instead of trusting the requested name.
        /// </summary>
        private void handleSetModel(WebResponse response) {
            getModel();
        }
        private void handleProgress(WebResponse response) {
            SDProgress res = api.readDataAs<SDProgress>(response);
            // The preview image is dropped while busy, so only progress numbers are kept.
            if (imgBusy && res.current_image != null) {
                res.current_image = null;
            }
            sdProgress = res;
        }
        /// <summary>
        /// receive resulting image
        /// </summary>
        /// <param name="response"></param>
        private void handleImage(WebResponse response) {
            SDResponseTxt2Img r = api.readDataAs<SDResponseTxt2Img>(response);
            // The texture is kept when the reply has no images.
            if (r.images.Length > 0) {
                tex = api.readImage(r.images[0], true);
            }
            // Resets progress so the generate buttons enable again, since they grey out while
            // progress > 0.
            sdProgress.progress = 0;
            sdProgress.current_image = null;
            imgBusy = false;
            imgDone = true;
        }
        #endregion
    }
}
