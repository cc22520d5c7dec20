/*
 * Drag-and-drop test for swapping gems on a 2D stage. build2D loads a background layer and four 2
 * × 2 groups of gems, one tile per group, plus a preview sprite at the origin. Each frame,
 * mainloop updates the stage and then runs xhandle2D. Pressing on a gem picks it up, and it
 * follows the mouse on the z = 9 plane while held. Hovering another gem shows that gem's tile at
 * the start position as a preview, and releasing swaps the two or returns the gem to where it
 * started.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.mesh;
using OTK3.sdf;
using OTK3.shader;
using System;

namespace OTK3._apps.riddle {
    class StageTest : App {

        GfxStage stage = new GfxStage(paths.ress);

        GfxLayer layBg, layChars;
        GfxSprite actSprite, prevSprite;
        Vector4 basePos;

        GfxSprite girl;

        public StageTest() {
            title = "stage test";
            build2D();
        }

        public void build2D() {
            stage.path += "riddle/";
            layBg = stage.addLayer("map01", false, 1, 1);
            var mapSpr = layBg.addSprite(9, 9);

            layChars = stage.addLayer("gem01", false, 4, 2);
            layChars.gfx.blend = BlendFunc.Alpha;
            layChars.dynamic = true;
            addGem(-2.5f, 2.5f, 0);
            addGem(-1.5f, 2.5f, 0);
            addGem(-2.5f, 1.5f, 0);
            addGem(-1.5f, 1.5f, 0);
            addGem(1.5f, 2.5f, 1);
            addGem(2.5f, 2.5f, 1);
            addGem(1.5f, 1.5f, 1);
            addGem(2.5f, 1.5f, 1);
            addGem(-2.5f, -2.5f, 2);
            addGem(-1.5f, -2.5f, 2);
            addGem(-2.5f, -1.5f, 2);
            addGem(-1.5f, -1.5f, 2);
            addGem(1.5f, -2.5f, 3);
            addGem(2.5f, -2.5f, 3);
            addGem(1.5f, -1.5f, 3);
            addGem(2.5f, -1.5f, 3);

            prevSprite = addGem(0, 0, 0);
        }

        /// <summary>
        /// Ids 0 to 3 set uv origins (0, 0), (1, 0), (0, 1) and (1, 1) with a 1 × 1 size; other ids
        /// keep the sprite's default uv. Gems sit on z = 9, the plane the drag uses, tinted half
        /// grey at half alpha.
        /// </summary>
        public GfxSprite addGem(float px, float py, int id) {
            var sprite = layChars.addSprite(1, 9);
            sprite.sys.setTo(px, py, 9);
            if (id == 0) sprite.setUv(0, 0, 1, 1);
            if (id == 1) sprite.setUv(1, 0, 1, 1);
            if (id == 2) sprite.setUv(0, 1, 1, 1);
            if (id == 3) sprite.setUv(1, 1, 1, 1);
            sprite.col = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
            return sprite;
        }

        public void handle2D(InputData input) {

        }

        public void xhandle2D(InputData input) {

            // Every sprite is reset first, so size, visibility and preview changes last only one
            // frame; the preview is hidden and the dragged gem made inactive before the ray test.
            foreach (GfxSprite s in layChars.sprites) {
                s.size = 1;
                s.active = true;
                s.visible = true;
                s.col.W = 0.5f;
            }
            prevSprite.active = false;
            prevSprite.visible = false;
            if (actSprite != null) actSprite.active = false;

            Plane3D plane = new Plane3D(new System3D(0, 0, 9f));

            // gemSo is the gem under the mouse, and hitP is the ray's distance to the drag plane;
            // only a positive hitP moves the held gem.
            var gemSo = layChars.testRay(stage.mouseRay, out float hitT);
            float hitP = plane.rayHit(stage.mouseRay);
            if (gemSo != null) {
                if (gemSo != actSprite) {
                    if(actSprite != null) gemSo.visible = false;
                    var hp = stage.mouseRay.rayAt(hitT);
                    // A click on a gem starts a drag and remembers where the gem came from in
                    // basePos.
                    if (input.mClick) {
                        actSprite = gemSo;
                        basePos = actSprite.sys.Pos;
                    }
                }
            }

            // If the ray still returns the dragged gem, it is not a swap target.
            if (actSprite == gemSo) gemSo = null;

            if (actSprite != null) {
                if (input.mDown && hitP > 0) {
                    actSprite.size = 1;
                    actSprite.sys.setTo(stage.mouseRay.rayAt(hitP));
                }
            }
            
            // Preview: the hovered gem's tile is shown at 0.8 size at the dragged gem's start
            // position, where it would land after a swap.
            if (actSprite != null && gemSo != null) {

                prevSprite.tile = gemSo.tile;
                prevSprite.visible = true;
                prevSprite.sys.setTo(basePos);
                prevSprite.size = 0.8f;
            }
            // On release, the held gem either snaps back to basePos or trades places with the
            // hovered gem, and then the drag ends.
            if(!input.mDown && actSprite != null) {
                Console.WriteLine("drop " + gemSo);
                if (gemSo == null) {
                    actSprite.sys.setTo(basePos);
                }
                else {
                    actSprite.sys.setTo(gemSo.sys.Pos);
                    gemSo.sys.setTo(basePos);
                }
                actSprite = null;
            }



        }




        // 3d:
        public void build3D() {
            stage.path += "riddle/";

            stage.cam.setTo(0, 1.5f, 0);
            
            layBg = stage.addLayer("testimg4", false, 1, 1);
            layChars = stage.addLayer("char0", true, 1, 1);

            var background = layBg.addSprite(2000, 1000);
            background.footpoint = new Vector3(0, -0.33f, 0);

            girl = layChars.addSprite(0.54f, 5);
            girl.footpoint = new Vector3(0, -1.5f,0);
        }

        public void handle3D(InputData input) {

            Plane3D plane = new Plane3D(new System3D(0, 0, 0, 90, 0, 0));
            if (input.mClick) {
                float hp = plane.rayHit(stage.mouseRay);
                if (hp > 0) {
                    girl.sys.setTo(stage.mouseRay.rayAt(hp));
                }
                Console.WriteLine(hp);
                girl.dirty = true;
            }
        }

        /// <summary>
        /// stage.update runs before xhandle2D, which reads stage.mouseRay.
        /// </summary>
        public override void mainloop(Rect viewport, InputData input) {
            stage.update(viewport, input);
            xhandle2D(input);
        }
        public override void render(HWRenderer renderer) {
            renderer.clearScreen(0.3f, true);
            stage.renderTo(renderer);
        }
    }
}
