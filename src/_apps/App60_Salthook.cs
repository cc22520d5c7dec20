/*
 * Builds a fixed wireframe model of a group of buildings once, in the constructor, by steering a
 * turtle through a sequence of placement, box and roof calls, and lets the camera be flown around
 * it. The turtle's matrix holds the current position, which Pos and gnd move. Box sets the
 * footprint in data and picks the next colour, up extrudes stacked boxes upward from that
 * footprint, and Roof caps it; each of these raises the turtle by what it drew. Since most calls
 * read the state left by the previous one, the order of calls inside Boden, Spanten and Front
 * shapes the result.
 */
using System;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using OTK3.basic;
using OTK3.move;
using OTK3._main;

namespace OTK3._apps
{
    class App60_Salthook : App
    {
        /// <summary>
        /// Palette parameter in [0, 1); each Box advances it by 0.468 modulo 1 so successive boxes
        /// get different colours.
        /// </summary>
        private float tc = 0;
        private HWLayer gfxLines    = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        private Vector4 col         = new Vector4(1, 1, 1, 1);
        private View3D view         = new View3D(90, .01f, 10000);
        private System3D cam        = new System3D(0f, 0f, -100);
        private Steer steer         = new Steer(InputType.SIXDOF);
        private Vector4 vOrigin     = new Vector4(0, 0, 0, 1);
        /// <summary>
        /// Drawing cursor; Pos and gnd write its position into matrix row 3.
        /// </summary>
        private System3D turtle     = new System3D(0, 0, 0);
        /// <summary>
        /// Set to box by Box; up draws nothing until then.
        /// </summary>
        private string type         = "";
        /// <summary>
        /// Current footprint: X is the width and Z the depth, read by up, ex and the roof methods.
        /// </summary>
        private Vector4 data;


        public App60_Salthook()
        {

            Boden();
            Spanten();
            Front();


            // Extra tower placed after the three groups; Pos is relative to vOrigin, so its
            // placement does not depend on where Front left the turtle.
            Pos(100, 194);
            Box(30, 50);
            up( 20);
            RoofVCenter( 15, 0f);

        }

        void Boden()
        {
            // Pos takes x, z and then y, so the slab starts at height -10 and the 10-unit up
            // brings its top to 0.
            Pos(0,50,-10);
            Box(200,100);
            up(10);
            Pos(0,240,-10);
            Box(120,280);
            up(10);
        }

        void Front()
        {
            Pos(-55,-30);
            Box(30, 30);
            up(170);
            ex(2,2);
            up( 20);
            Box( 20, 20);
            up(20);
            RoofSpire( 40, 0, 0);

            gnd(20,-15,-20);
            Box(20,10);
            up(45);
            RoofSpire( 15, 0, 5);

            Pos(-55,-27);gnd(35, -25, 10);
            Box( 20, 30);
            up(60);
            RoofVCenter( 30, 1);

            Pos(0,0);
            Box( 80, 40);
            up(80);
            RoofHCenter( 40, 1);

            Pos(65,0);
            Box( 50, 60);
            up(40, 20);
            ex(2,2);
            up(20,40,10);
            ex(8,8);
            RoofSpire( 40, 0, 0);

            gnd(-10,35,15);
            Box( 20, 30);
            up(30);
            RoofVCenter( 20, -1);

        }
        void Spanten()
        {
            Pos(-70, 40);
            Box(60, 4);
            up(90);
            // Roof(50, 15, 0, 30, 4) on a 60 by 4 footprint: the base spans x -30..30 around the
            // turtle, while the 30-wide top is shifted by 15 and spans 0..30, so one side rises
            // straight and the other slopes.
            Roof(50,15,0,30,4);

            Pos(0, 70);
            Box(200, 4);
            up(90);
            Roof(50,0,0,140,4);

            Pos(0, 160);
            Box(200, 4);
            up(90);
            Roof(50,0,0,140,4);

            Pos(35, 224);
            Box(130, 4);
            up(90);
            Roof(50,-15,0,100,4);

            Pos(-65, 249.5f);
            Box(70, 4);
            up(90);
            Roof(50,15,0,40,4);
        }

        /// <summary>
        /// Cosine palette a + b * cos(2π(c·t + d)) per channel, stored in col for the next drawBox.
        /// At t = 0 the angles are 0, π/2 and π/2, giving about (1.0, 0.5, 0.4).
        /// </summary>
        private Vector4 color( float t )
        {
            var a = new Vector3( 0.8f, 0.5f, 0.4f );
            var b = new Vector3( 0.2f, 0.4f, 0.2f );
            var c = new Vector3( 2, 1, 1 );
            var d = new Vector3( 0, 0.25f, 0.25f );

            Vector3 m = (c*t+d)*6.28318f;
            Vector3 res = a + b * new Vector3( (float)Math.Cos(m.X), (float)Math.Cos(m.Y), (float)Math.Cos(m.Z) );
            col = new Vector4(res, 1);

            return col;
        }

        private void origin(  )
        {
            vOrigin = turtle.Pos;
        }

        /// <summary>
        /// Places the turtle relative to vOrigin; the argument order is x, z, then the optional
        /// height y.
        /// </summary>
        private void Pos( float x, float z, float y = 0 )
        {
            turtle.mat.Row3   = new Vector4( vOrigin.X+x, vOrigin.Y+y, vOrigin.Z+z, 1 );
        }
        /// <summary>
        /// Sets an absolute height but shifts X and Z from the current position, which is how a new
        /// part is started beside the last one.
        /// </summary>
        private void gnd(float y, float ox=0, float oz=0)
        {
            turtle.mat.Row3.Y   = y;
            turtle.mat.Row3.X += ox;
            turtle.mat.Row3.Z += oz;
        }

        private void Box( float w, float d )
        {
            color(tc);
            // tc is advanced after the colour is taken, so this box uses the previous value.
            tc = (tc+0.468f)%1;
            type="box";
            data.X = w;
            data.Z = d;
        }


        /// <summary>
        /// Each height draws one box of the current footprint, centred half that height above the
        /// turtle, then raises the turtle by that height, so up(40, 20) stacks a 40 and a 20
        /// segment in the same colour. While type is not box, nothing is drawn and the turtle stays
        /// where it is.
        /// </summary>
        private void up( params float[] heights )
        {
            var pos0 = new System3D(0,0,0);

            foreach (var height in heights)
            {
                pos0.mat = turtle.mat;
                pos0.Pos += new Vector4( 0, height*0.5f, 0, 0 );

                if (type=="box")
                {
                    gfxLines.drawBox(pos0, data.X, height, data.Z, col);
                    turtle.Pos += new Vector4( 0, height, 0, 0 );
                }
            }

        }
        
        /// <summary>
        /// Widens the current footprint for the following up or Roof calls, so a 30 by 30 box
        /// becomes 32 by 32; the next Box call resets it.
        /// </summary>
        private void ex(float dx, float dz)
        {
            data.X += dx;
            data.Z += dz;
        }

        /// <summary>
        /// A zero top size collapses the top to a single point, giving a pyramid over the
        /// footprint, shifted by offX and offZ.
        /// </summary>
        private void RoofSpire( float height, float offX = 0, float offZ = 0 )
        {
            Roof( height, offX, offZ, 0, 0 );
        }

        /// <summary>
        /// Ridge running the full width along X, shifted in Z by relOffset times half the depth: 0
        /// centres it, while 1 or -1 puts it over an edge for a single slope.
        /// </summary>
        private void RoofHCenter(float height, float relOffset=0)
        {
            Roof( height, 0, data.Z*0.5f*relOffset, data.X, 0 );
        }

        /// <summary>
        /// Ridge running the full depth along Z, shifted in X by relOffset times half the width.
        /// </summary>
        private void RoofVCenter(float height, float relOffset=0)
        {
            Roof( height, data.X*0.5f*relOffset, 0, 0, data.Z );
        }

        /// <summary>
        /// Draws a frustum between the footprint at the turtle's height and a w by h rectangle
        /// height units above it, offset by offX and offZ: the base outline, four side edges and
        /// the top outline. The turtle then rises by height, so a following call builds on top.
        /// </summary>
        private void Roof( float height, float offX, float offZ, float w, float h )
        {
            float cw = data.X*0.5f;
            float ch = data.Z*0.5f;

            Vector4 p0 = turtle.Pos + new Vector4( -cw, 0, ch, 0 );
            Vector4 p1 = turtle.Pos + new Vector4( cw, 0, ch, 0 );
            Vector4 p2 = turtle.Pos + new Vector4( cw, 0, -ch, 0 );
            Vector4 p3 = turtle.Pos + new Vector4( -cw, 0, -ch, 0 );

            Vector4 pTop = turtle.Pos + new Vector4( 0, height, 0, 0 );
            float cx = w*0.5f;
            float cz = h*0.5f;

            Vector4 v0 = pTop + new Vector4( offX-cx, 0, offZ+cz, 0 );
            Vector4 v1 = pTop + new Vector4( offX+cx, 0, offZ+cz, 0 );
            Vector4 v2 = pTop + new Vector4( offX+cx, 0, offZ-cz, 0 );
            Vector4 v3 = pTop + new Vector4( offX-cx, 0, offZ-cz, 0);
            
            gfxLines.drawLine(p0, p1 );
            gfxLines.drawLine(p1, p2 );
            gfxLines.drawLine(p2, p3 );
            gfxLines.drawLine(p3, p0 );

            gfxLines.drawLine(p0, v0 );
            gfxLines.drawLine(p1, v1 );
            gfxLines.drawLine(p2, v2 );
            gfxLines.drawLine(p3, v3 );

            gfxLines.drawLine(v0, v1 );
            gfxLines.drawLine(v1, v2);
            gfxLines.drawLine(v2,v3 );
            gfxLines.drawLine(v3, v0 );


            turtle.Pos += new Vector4( 0, height, 0, 0 );
        }


        public override void mainloop(Rect viewport, InputData input)
        {
            // Steering input rotates and moves the camera and is then damped.
            steer.update(input, 1, 1);
            cam.steer(steer.rotations);
            cam.move(steer.moves);
            steer.dim(0.5f, 0.5f, 1.0f);

            view.resize(viewport, cam);
        }

        public override void render(HWRenderer renderer)
        {
            renderer.setViewport(view);
            renderer.clearScreen(0.5f, true);
            renderer.drawLayer(gfxLines);

        }

    }


}
