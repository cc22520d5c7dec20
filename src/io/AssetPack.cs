/*
 * Packs many files into one in-memory stream and reads them back by name. After begin, every add
 * gives a file the next index; while rebuilding it also appends that file's record to the stream.
 * end then either saves the stream or replaces it with a saved pack. A record is a 4-byte length
 * from BitConverter followed by that many bytes, each XORed with a fixed value, and tryRead undoes
 * the same XOR. Loading depends on add being called for the same names in the same order as when
 * the pack was built.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace OTK3.io
{
    class AssetPack
    {
        /// <summary>
        /// When true, add reads files from disk and end writes the pack; when false, add only
        /// records indexes and end loads the pack.
        /// </summary>
        private bool rebuild;
        private int numAssets = 0;
        private System.IO.MemoryStream packData = new System.IO.MemoryStream();
        /// <summary>
        /// Maps each added file name to its record's position in the pack, counting from 0.
        /// </summary>
        private Dictionary<string, int> fileTable = new Dictionary<string, int>();

        public AssetPack()
        {
        }

        public void begin(bool rebuild)
        {
            this.rebuild = rebuild;
            numAssets = 0;
            fileTable = new Dictionary<string, int>();
        }

        public void end(string packfile)
        {
            if (rebuild)
                save(packfile);
            else load(packfile);
        }

        public void add(string filename)
        {
            // A repeated name keeps its first index and writes nothing, so a file is stored once.
            if (fileTable.ContainsKey(filename))
                return;
            // The index is assigned before the read; if a read fails while rebuilding, an empty
            // entry is written so later indices stay in step.
            fileTable.Add(filename, numAssets);
            if (rebuild)
            {
                try
                {
                    //current file data
                    byte[] cFile = File.ReadAllBytes(filename);

                    //encrypt
                    for (int i = 0; i < cFile.Length; i++)
                        cFile[i] ^= 137;

                    //get bytes of the datalength (to place in binary for efficient unpacking via skipping)
                    byte[] lengthBytes = BitConverter.GetBytes(cFile.Length);

                    ////////////////////write to binary
                    packData.Write(lengthBytes, 0, lengthBytes.Length);
                    packData.Write(cFile, 0, cFile.Length);

                    numAssets++;
                }
                catch
                {
                    Console.WriteLine("ASSETPACK: read error " + filename);
                    byte[] emptyLength = BitConverter.GetBytes(0);
                    packData.Write(emptyLength, 0, emptyLength.Length);
                    numAssets++;
                }
            }
            else
                numAssets++;
        }

        public void save(string filename)
        {
            FileStream packFS = File.OpenWrite(filename);

            byte[] result = packData.ToArray();
            packFS.Write(result, 0, result.Length);

            packFS.Close();
            Console.WriteLine("pack saved.");
        }

        public void load(string filename)
        {
            //gets binary data
            packData = new System.IO.MemoryStream(File.ReadAllBytes(filename));

            Console.WriteLine("pack loaded.");
        }

        /// <summary>
        /// Walks records from the start of the stream, using each length to jump to the next
        /// header, until it reaches the wanted index. Example with lengths 3 and 5 (stream length
        /// 16), index 1: first header read leaves position 4 with skip 3; the jump to 7 reads the
        /// second header, leaving position 11 with skip 5, so bytes 11 to 16 are returned. Unknown
        /// names, or an index past the last record, give null.
        /// </summary>
        public MemoryStream tryRead(string name) //read file from pack
        {
            int index = -1;
            if (!fileTable.TryGetValue(name, out index))
            {
                Console.WriteLine("ASSET PACK: Error finding " + name);
                return null;
            }
            int i = -1;
            packData.Position = 0;
            int skip = 0;
            byte[] bits = new byte[4];
            // Stops when the next jump would land exactly at the end of the stream, so a missing
            // record ends the search instead of reading past the data.
            while (i != index && packData.Position + skip != packData.Length)
            {
                packData.Position += skip;
                packData.Read(bits, 0, 4);
                skip = BitConverter.ToInt32(bits, 0);
                i++;
            }

            // A record whose length is 0, such as one written after a read error, returns an empty
            // stream.
            if (i == index && packData.Position < packData.Length)
            {
                byte[] result = new byte[skip];
                packData.Read(result, 0, skip);
                for (int j = 0; j < result.Length; j++)
                    result[j] ^= 137;
                return new MemoryStream(result);
            }
            return null;
            
        }
    }
}
