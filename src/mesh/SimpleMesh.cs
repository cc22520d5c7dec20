/*
 * Draws a box or ellipsoid of the given radii as lines. The built TriMesh stays cached in the
 * layer until meshDirty is set again, and sys places the layer each time it is drawn.
 */
using OpenTK;
using OTK3.basic;
using OTK3._main;

namespace OTK3.mesh
{
    class SimpleMesh
    {
        public HWLayer gfx = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        public MeshType type;
        public Vector3 radii;
        public System3D sys;
        public TriMesh mesh = new TriMesh();
        public bool meshDirty = true;
        public Vector4 color = new Vector4(1, 1, 1, 1);

        public SimpleMesh(MeshType type, System3D sys, Vector3 radii, Vector4 color)
        {
            this.type = type;
            this.sys = sys;
            this.radii = radii;
            this.color = color;
        }

        public void renderTo(HWRenderer renderer)
        {
            if (type == MeshType.NONE) return;

            // The mesh is built around a System3D constructed from (0, 0, 0), and sys is applied
            // only at draw time. Moving sys needs no rebuild, but changing type, radii or color
            // needs meshDirty set.
            if (this.meshDirty)
            {
                this.mesh.clear();
                System3D matrix = new System3D(0, 0, 0);
                switch (type)
                {
                    case MeshType.NONE:
                        break;

                    case MeshType.ELLIPSOID:

                        this.mesh.addElipsoid(matrix, radii);
                        break;

                    // Every type other than NONE and ELLIPSOID is drawn as a box.
                    default:

                        this.mesh.addBox(matrix, radii);
                        break;
                }

                this.meshDirty = false;

                gfx.clear();
                gfx.color(this.color);
                gfx.drawMesh(this.mesh);
            }
            renderer.drawLayer(gfx, sys);
        }

        /// <summary>
        /// The box spans twice each radius, placed by sys.
        /// </summary>
        public void drawBB(HWLayer gfxBB, Vector4 col)
        {
            gfxBB.drawBox(this.sys, this.radii.X * 2, this.radii.Y * 2, this.radii.Z * 2, col);
        }

    }
}
