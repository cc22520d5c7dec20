/*
 * Shows a marching-tetrahedra mesh as lit faces that the user spins. The constructor uploads the
 * mesh once into the face layer. Each frame, mainloop turns the steer rotations into a rotation
 * matrix, composes it onto the model matrix mod and resizes the view. render draws all three
 * layers with mod.
 */
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using OTK3.basic;
using OTK3.mesh;
using OTK3.move;
using OTK3.shader;
using OTK3._main;

namespace OTK3._apps
{
    class App42_Marching_Tetra : App
    {
        HWLayer gfxLines = new HWLayer(FillMode.Lines);
        HWLayer gfxPoints = new HWLayer(FillMode.Points);
        HWLayer gfxFaces = new HWLayer(FillMode.Faces);
        View3D view = new View3D(90, 0.01f, 10000);
        System3D cam = new System3D(0, 0, -10);
        System3D mod = new System3D(0, 0, 0);
        Steer steer = new Steer(InputType.DOLLY);
        MarchingTetraDemo isoMesh = new MarchingTetraDemo();

        public App42_Marching_Tetra()
        {
            gfxFaces.cullFace = -1;
            gfxFaces.blend = BlendFunc.Alpha;
            // Faces use alpha blending and the cube-light shader; the mesh is recorded once here
            // and never rebuilt.
            gfxFaces.shader = ExampleShaders.getCubelightShader();
            gfxLines.blend = BlendFunc.Alpha;

            gfxFaces.drawMesh(isoMesh.mesh,null,false);
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            steer.update(input, InputType.DOLLY);
            System3D ro = new System3D(0, 0, 0, -steer.rotations.X, -steer.rotations.Y, 0);
            // Composing onto the existing matrix makes the rotations accumulate from frame to
            // frame instead of resetting.
            mod.mat = mod.mat * ro.mat;
            steer.dim(0.5f, 0.5f, 1f);

            view.resize(viewport, cam);
        }
        public override void render(HWRenderer renderer)
        {
            renderer.setViewport(view);
            renderer.clearScreen(0.3f);

            renderer.drawLayer(gfxLines, mod);
            renderer.drawLayer(gfxPoints, mod);
            renderer.drawLayer(gfxFaces, mod);
        }
    }


}
