/*
 * Builds a ship hull as a list of box meshes from a seed. A noise value picks one of four side
 * layouts, then size-many more boxes are scattered along y and z with offsets and dimensions taken
 * from noise. The same seed, size and stretch give the same boxes. Boxes are appended, so repeated
 * calls add up.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OTK3.basic;
using OTK3.sdf;
using OTK3.mesh;
using OTK3.math;


namespace OTK3._apps.elite
{
    class ShipType
    {

        public List<TriMesh> boxes = new List<TriMesh>();
        public List<SDF> triggers = new List<SDF>();
        public List<Vector3> lights = new List<Vector3>();

        public Vector3 min;
        public Vector3 max;


        public void createHull(uint seed, float size, float stretch)
        {

            //sides
            int C = (int)(Noise.fNoise2D(seed, 128) * 4 + 1);
            float B = size * 0.3f;
            // C picks the layout, and a value outside 1 to 4 adds no side boxes; B = 0.3 * size
            // sets how far boxes sit off-centre.
            switch (C)
            {
                case 1:
                    // The layouts are one central box, a pair on x, a triangle or four corners;
                    // boxes get thinner as their count grows, and all run stretch * size along z.
                    boxes.Add(TriMesh.createBox(new System3D(0, 0, 0), 0.4f * size, 0.6f * size, stretch * size));
                    break;
                case 2:
                    boxes.Add(TriMesh.createBox(new System3D(-B, 0, 0), 0.2f * size, 0.3f * size, stretch * size));
                    boxes.Add(TriMesh.createBox(new System3D(B, 0, 0), 0.2f * size, 0.3f * size, stretch * size));
                    break;
                case 3:
                    boxes.Add(TriMesh.createBox(new System3D(0, B, 0), 0.1f * size, 0.2f * size, stretch * size));
                    boxes.Add(TriMesh.createBox(new System3D(-B, -B, 0), 0.1f * size, 0.2f * size, stretch * size));
                    boxes.Add(TriMesh.createBox(new System3D(B, -B, 0), 0.1f * size, 0.2f * size, stretch * size));
                    break;
                case 4:
                    boxes.Add(TriMesh.createBox(new System3D(-B, -B, 0), 0.1f * size, 0.1f * size, stretch * size));
                    boxes.Add(TriMesh.createBox(new System3D(B, -B, 0), 0.1f * size, 0.1f * size, stretch * size));
                    boxes.Add(TriMesh.createBox(new System3D(-B, B, 0), 0.1f * size, 0.1f * size, stretch * size));
                    boxes.Add(TriMesh.createBox(new System3D(B, B, 0), 0.1f * size, 0.1f * size, stretch * size));
                    break;
                
            }


            //bounds
            min *= 0;
            max *= 0;
            // One scattered box per whole unit of size, so size 20 gives 20 boxes and a size below
            // 1 gives none.
            int boxCount = (int)size;
            Console.WriteLine("creating ship " + size.ToString() + " " + boxCount.ToString());
            uint N = 7;
            // Box scale grows with the square root of size: 20 at size 20 and 40 at size 80.
            float Z = (float)Math.Pow(size / 20, 0.5) * 20;
            for (uint i = 0; i < boxCount; i++)
            {
                // Each box reads from its own block of 7 seed offsets, 6 of them used, so boxes in
                // one call do not reuse a noise input.
                float Vx = Noise.fNoise1D(seed + i * N) - 0.5f;
                float Vy = Noise.fNoise1D(seed + i * N + 1) - 0.5f;
                float Vz = Noise.fNoise1D(seed + i * N + 2) - 0.5f;
                float Sx = Noise.fNoise1D(seed + i * N + 3) + 0.1f;
                float Sy = Noise.fNoise1D(seed + i * N + 4) + 0.1f;
                float Sz = Noise.fNoise1D(seed + i * N + 5) + 0.1f;
                // The x offset is multiplied by 0, so every scattered box is centred on x = 0; y
                // spreads over size and z over stretch * size, centred by the -0.5 above.
                float x = Vx * 0 * size;
                float y = Vy * 1 * size;
                float z = Vz * stretch * size;

                // Dimensions scale the noise by Z with factors 2, 1 and 3 per axis.
                float v = Sx * 2 * Z;
                float u = Sy * 1 * Z;
                float w = Sz * 3 * Z;
                
                System3D p = new System3D(x, y, z);
                boxes.Add(TriMesh.createBox(p, v, u, w));
            }

        }
    }
}
