/*
 * Holds the pickable shapes together with the items they stand for, plus the selection flags that
 * Editor2.check writes each frame. Add and Clear change shapes.members and items together, so a
 * picked index also indexes items.
 */
using System.Collections.Generic;
using OpenTK;

namespace OTK3.sdf
{
    class PickSet<T>
    {
        public bool addElement;
        public bool moveElement;
        public bool connectElement;
        public bool bufferFilled;
        public List<int> selBuffer = new List<int>();

        public sdfUnion shapes = new sdfUnion();
        public List<T> items = new List<T>();

        public int overID = -1;
        public int selID = -1;
        public int touchID = -1;
        public int lastID = -1;
        public int killID = -1;

        /// <summary>
        /// Number of clicked ids that fills selBuffer and raises bufferFilled.
        /// </summary>
        public int multi = 3;
        public Vector4 touchPos;
        public Vector4 pickPos;
        public Vector4 rayPos;

        public void Clear()
        {
            shapes.members.Clear();
            items.Clear();
        }

        public void Add(SDF sdf, T item)
        {
            shapes.members.Add(sdf);
            items.Add(item);
        }
    }
}
