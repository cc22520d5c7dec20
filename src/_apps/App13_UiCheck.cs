/*
 * Prints a small tree of tagged layers to the console once and shows a single slider.
 * PaintLayer.Add returns the new child, so chained Add calls nest each new layer under the one
 * before it.
 */
using System;
using System.Collections.Generic;
using OpenTK;

using OTK3.layout;
using OTK3._main;
using OTK3.basic;

namespace OTK3._apps
{
    class PaintLayer{

        public string tag;
        public string mode;

        public List<PaintLayer> layers = new List<PaintLayer>();

        public PaintLayer(string tag, string mode)
        {
            this.tag = tag;
            this.mode = mode;
        }
        public PaintLayer Add(string tag, string mode)
        {
            PaintLayer l = new PaintLayer(tag, mode);
            layers.Add(l);

            return l;
        }
    }


    class App13_UiCheck : App
    {
        Layout layout = new Layout();

        float test = 0.5f;

        public App13_UiCheck()
        {
            PaintLayer scene = new PaintLayer("scene","normal");

            // ground holds the sky node two levels down, not the ground node, so self, ball1 and
            // ball2 become children of scene.ground.sky.
            PaintLayer ground = scene.Add("ground", "alpha").Add("sky","add");
            ground.Add("self", "multiply");
            ground.Add("ball1", "multiply");
            ground.Add("ball2", "multiply");

            PaintLayer ball1 = scene.Add("ball1", "alpha").Add("sky", "add");
            ball1.Add("ground", "multiply");
            ball1.Add("ball2", "multiply");

            PaintLayer ball2 = scene.Add("ball2", "alpha").Add("sky", "add");
            ball2.Add("ground", "multiply");
            ball2.Add("ball1", "multiply");

            parseDoc(scene);
        }
        /// <summary>
        /// Post-order walk in which children print before their parent, each line prefixed with the
        /// dotted tags of its ancestors. For example, scene.ground.sky.self - multiply comes before
        /// scene.ground.sky - add, and scene - normal comes last.
        /// </summary>
        private void parseDoc(PaintLayer lay, string inset = "")
        {
            for (int l = 0; l < lay.layers.Count; l++)
            {
                parseDoc(lay.layers[l], inset + lay.tag + ".");
                

            }
            Console.WriteLine(inset + lay.tag + " - " + lay.mode);
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            layout.clear(viewport);
            layout.divideV("", "test:hSlider-|.", 4);
            layout.processSurface(input);

            for (int i = 0; i < layout.spots.Count; i++)
            {
                Hotspot spot = layout.spots[i];

                if (spot.name == "test")
                {
                    // The label shows the value cut to two decimals: 0.567 gives test=0.56.
                    test = spot.hSlider(test, 0, 1, "test=" + (Math.Floor(test * 100) / 100).ToString(), 0);
                }
            }
            guiView.resize(viewport);
            guiRenderer.clear();
            guiRenderer.draw(layout.spots);
        }
        public override void render(HWRenderer renderer)
        {
            renderer.setViewport(guiView);
            renderer.clearScreen(new Vector4(0,0,0,1));
            guiRenderer.render(guiView,renderer);
        }
    }
}
