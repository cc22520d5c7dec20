/*
 * Holds a list of PolyBlock objects and runs each whole-scene operation by looping over that list
 * in order: binary save and load through MemStream2, three text exports, and a nearest-distance
 * query. serialize and parse must stay symmetric, because parse relies on the leading count to
 * know how many blocks follow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.PerformanceData;
using System.Drawing.Drawing2D;
using System.Linq;
using OpenTK;

using OTK3.io;
using OTK3.math;
using OTK3;

namespace OTK3._apps.action_2023
{
    class PolyBlockScene
    {


        public void serialize(MemStream2 stream)
        {
            stream.writeInt(polygons.Count);
            foreach (PolyBlock block in polygons)
            {
                block.serialize(stream);
            }
        }
        public static PolyBlockScene parse(MemStream2 stream)
        {
            PolyBlockScene scene = new PolyBlockScene();
            int count = stream.readInt();
            for (int i=0;i < count; i++)
            {
                scene.polygons.Add(PolyBlock.parse(stream));
            }
            return scene;
        }

        public string exportTxt()
        {
            string txt = "//POLYBLOCK SCENE\n";
            txt += "numBlocks " + polygons.Count.ToString() + "\n\n";
            foreach (PolyBlock block in polygons)
            {
                txt += block.exportTxt() + "\n";
            }
            return txt;
        }
        public string exportTris()
        {
            string txt = "//TRIANGLES\n";
            txt += "numObjects " + polygons.Count.ToString() + "\n\n";
            foreach (PolyBlock block in polygons)
            {
                txt += block.exportTris() + "\n";
            }
            return txt;
        }

        /// <summary>
        /// The same index variable is passed by reference to every block, so each block continues
        /// from the value the previous block left rather than restarting at zero.
        /// </summary>
        public string exportObj()
        {
            string txt = "";
            int index = 0;
            foreach (PolyBlock block in polygons)
            {
                txt += block.exportObj(ref index);
                txt += "\n";
            }
            return txt;
        }

        /// <summary>
        /// Returns the smallest distance3d over all blocks, and an empty scene yields
        /// float.MaxValue.
        /// </summary>
        public float distance(Vector3 pos)
        {
            float dist = float.MaxValue;
            foreach(PolyBlock block in polygons) {
                dist = Math.Min(dist, block.distance3d(pos));
            }
            return dist;
        }


        public List<PolyBlock> polygons = new List<PolyBlock>();
    }
}
