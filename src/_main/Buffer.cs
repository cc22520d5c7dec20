/*
 * Growable array that resizes in blockSize steps, tracks its used length in pos and sets dirty on
 * every change, including Clear.
 */
using System;
using System.Linq;

namespace OTK3._main
{
    class Buffer<T>
    {
        private int blockSize;

        public T[] rawData;
        private int pos;

        public int handle = -1;
        public bool dirty = true;

        public Buffer(int blockSize = 8192)
        {
            // A size below 1 falls back to 8192, so each resize adds at least one slot.
            if (blockSize < 1) blockSize = 8192;

            this.blockSize = blockSize;
            rawData = new T[blockSize];
            pos = 0;
        }
        public override string ToString()
        {
            string res = "";
            for (int i = 0; i < pos; i++)
            {
                res += (i==0 ? "" : " / ") + rawData[i];
            }
            return res;
        }
        public void Add(T item)
        {

            // Grows by a whole block: with blockSize 8192 and pos 8192, rawData becomes 16384
            // long.
            if (pos >= rawData.Length) Array.Resize(ref rawData, pos + blockSize);
            rawData[pos] = item;
            pos++;

            dirty = true;
        }
        public void write(params T[] data)
        {
            int len = data.Length;
            if (pos + len >= rawData.Length) Array.Resize(ref rawData, pos + len + blockSize);

            for (int i = 0; i < len; i++)
            {
                rawData[pos] = data[i];
                pos++;
            }

            dirty = true;
        }
        public void writeAt(int p, T item)
        {
            if (p >= rawData.Length) Array.Resize(ref rawData, p + blockSize);
            rawData[p] = item;
            // A write past Count sets Count to p+1; skipped slots keep whatever rawData already
            // held.
            pos = Math.Max(pos, p + 1);

            dirty = true;
        }

        public void writeAt(int p, params T[] data)
        {
            int len = data.Length;

            if (p + len >= rawData.Length) Array.Resize(ref rawData, p + len + blockSize);

            for (int i = 0; i < len; i++)
            {
                rawData[p + i] = data[i];
                pos = Math.Max(pos, p + i + 1);
            }

            dirty = true;
        }

        public void Clear()
        {
            // Only the count resets; old elements stay in rawData and remain readable through the
            // indexer.
            pos = 0;

            dirty = true;
        }

        /// <summary>
        /// Reads and writes rawData directly, bounded by its capacity rather than Count, and leaves
        /// dirty unchanged.
        /// </summary>
        public T this[int i]
        {
            get { return rawData[i]; }
            set { rawData[i] = value; }
        }

        public int Count
        {
            get { return pos; }
        }

    }
}
