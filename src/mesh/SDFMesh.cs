/*
 * Wraps an sdfPrimitive with a cached TriMesh and an HWLayer that draws it. The mesh is rebuilt
 * only when meshDirty is set. The primitive's transform is replaced by identity during the build
 * and restored afterwards, so vertices stay local and sdf.sys places them at render time. A linked
 * mirror takes this mesh's radii and a copy of its transform reflected on Z, and its mesh is
 * rebuilt together with this one. Ghosting switches the layer to additive lines without depth
 * writes.
 */
using System;
using System.Linq;
using OpenTK;
using OTK3.basic;
using OTK3._main;
using OTK3.sdf;

namespace OTK3.mesh
{
    class SDFMesh
    {
        public HWLayer gfx = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        public sdfPrimitive sdf;
        public TriMesh mesh = new TriMesh();
        public bool meshDirty = true, ghosted = false;
        public Vector4 color = new Vector4(1, 1, 1, 1);
        /// <summary>
        /// Colour used in place of color while ghosted.
        /// </summary>
        Vector4 gColor = new Vector4(0.2f, 0.5f, 0.7f, 0.2f);
        public SDFMesh mirror = null;

        MarchingTetra tetra = new MarchingTetra();

        public SDFMesh(sdfPrimitive sdf, Vector4 color)
        {
            this.sdf = sdf;
            this.color = color;
        }

        /// <summary>
        /// Requires mirror to be set. Negating every matrix entry where exactly one of the row or
        /// column is Z conjugates the copied transform by a Z reflection. Row2.Z is flipped twice
        /// and ends unchanged. The mirror's Z translation is negated and its orientation is
        /// reflected about the z = 0 plane.
        /// </summary>
        public void updateMirrorTransform()
        {
            mirror.mirror = this;
            mirror.sdf.sys.copyFrom(this.sdf.sys);
            System3D mat = mirror.sdf.sys;
            mat.mat.Row3.Z *= -1;
            mat.mat.Row0.Z *= -1;
            mat.mat.Row1.Z *= -1;
            mat.mat.Row2.Z *= -1; mat.mat.Row2 *= -1;
            mirror.sdf.dirty = true;
        }

        private void updateMesh(bool testMirror = true)
        {
            if (this.meshDirty)
            {
                // The clone is restored after the build, so the primitive keeps its placement
                // while the mesh is generated in local space.
                System3D sysHolder = this.sdf.sys.clone();
                this.sdf.sys.identity();
                this.sdf.dirty = true;

                switch (this.sdf.type)
                {
                    case sdfType.CYLINDER:
                    case sdfType.CONE:
                    case sdfType.CAPSULE:
                    case sdfType.PYRAMID:
                        // These shapes need a round cross-section, so X and Z become the smaller
                        // of the two; a capsule is also capped by Y. Example: a capsule with radii
                        // (3, 2, 5) gives min(3, 5) = 3, then min(3, 2) = 2, ending as (2, 2, 2).
                        this.sdf.radii.X = this.sdf.radii.Z = Math.Min(this.sdf.radii.X, this.sdf.radii.Z);
                        if(this.sdf.type == sdfType.CAPSULE)
                        {
                            this.sdf.radii.X = this.sdf.radii.Z = Math.Min(this.sdf.radii.X, this.sdf.radii.Y);
                        }
                        break;
                }

                this.mesh.clear();
                this.mesh.addSdfPrimitive(this.sdf);

                this.meshDirty = false;

                // Passing false to the mirror stops it from rebuilding this mesh in turn. The
                // mirror saves and restores its own transform the same way.
                if(mirror != null & testMirror)
                {
                    mirror.mirror = this;
                    mirror.sdf.radii = this.sdf.radii;
                    mirror.meshDirty = true;
                    mirror.updateMesh(false);
                }

                this.sdf.sys = sysHolder;
                this.sdf.dirty = true;

                // The layer is refilled in the ghost or normal colour, which is why ghost toggles
                // in renderTo set meshDirty.
                gfx.clear();
                gfx.color(ghosted ? gColor : color);
                gfx.drawMesh(this.mesh, null, false);

            }
        }

        public void renderTo(HWRenderer renderer)
        {
            // A primitive of type NONE draws nothing and never builds a mesh.
            if (this.sdf.type == sdfType.NONE) return;

            // A change in ghosting is detected by comparing the flag with the layer's current fill
            // mode. The switch changes the blend and depth settings and forces a rebuild.
            if(gfx.fillMode == FillMode.Faces && ghosted)
            {
                gfx.fillMode = FillMode.Lines;
                gfx.blend = BlendFunc.AddAlpha;
                gfx.depthWrite = false;
                meshDirty = true;
            }

            if(gfx.fillMode == FillMode.Lines && !ghosted)
            {
                gfx.fillMode = FillMode.Faces;
                gfx.blend = BlendFunc.Normal;
                gfx.depthWrite = true;
                meshDirty = true;
            }


            this.updateMesh();
            gfx.renderTo(renderer, sdf.sys);

            renderer.drawLayer(gfx, sdf.sys);
        }

        /// <summary>
        /// Builds a cube 2.5 times the largest radius, splits it in eight steps and shrinks it onto
        /// the distance field. Example: radii (1, 2, 1) give a cube of side 5.
        /// </summary>
        private void xdrawAny()
        {
            int divs = 4;

            float size = Math.Max(Math.Max(this.sdf.radii.X, this.sdf.radii.Y), this.sdf.radii.Z);
            size *= 2.5f;

            this.mesh.addBox(new System3D(0, 0, 0), size, size, size);
            this.mesh.splitSteps(divs * 2);
            this.mesh.shrinkTo(this.sdf, 1, true);
        }

        /// <summary>
        /// The box spans the full extents, twice each radius, placed by the primitive's transform.
        /// </summary>
        public void drawBB(HWLayer gfxBB, Vector4 col)
        {
            gfxBB.drawBox(this.sdf.sys, this.sdf.radii.X * 2, this.sdf.radii.Y * 2, this.sdf.radii.Z * 2, col);
        }

    }
}
