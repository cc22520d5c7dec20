/*
 * Reads an MTL file into a map from material name to colour, keeping only each material's diffuse
 * Kd value. matlist is not filled here: ObjMesh adds names to it in usemtl order. getCol falls
 * back to opaque white for names the map does not hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using OpenTK;
using OTK3.io;


namespace OTK3.mesh
{
    class MtlLib
    {
        public string filename;

        public Dictionary<string, Vector4> materials = new Dictionary<string, Vector4>();
        public List<string> matlist = new List<string>();
        

        public Vector4 getCol(string matname)
        {
            Vector4 col;
            if (!materials.TryGetValue(matname, out col)) col = new Vector4(1, 1, 1, 1);
            return col;
        }

        /// <summary>
        /// An unreadable file prints a message and changes nothing. Repeated calls add to the same
        /// dictionary.
        /// </summary>
        public void parse(string filename)
        {
            this.filename = filename;

            string[] dirs = filename.Split('/');

            string[] lines;
            try { lines = File.ReadAllLines(filename); }
            catch { Console.WriteLine("mtllib missing: " + filename); return; }

            string mat = "";

            foreach (string s0 in lines)
            {
                // Runs of spaces collapse to one so Split gives one token per field. Tabs are not
                // collapsed.
                string[] arr = Regex.Replace(s0, "[ ]+", " ").Split(' ');

                switch(arr[0])
                {
                    case "newmtl":
                        // Names may contain spaces, so every token after the keyword is joined
                        // back together.
                        mat = string.Join(" ", arr.Skip(1).ToArray());
                        // A duplicate newmtl keeps the earlier colour until a later Kd line
                        // overwrites it.
                        if (!materials.ContainsKey(mat)) materials.Add(mat, new Vector4(1, 1, 1, 1));
                        break;
                    case "Kd":
                        Vector4 col = TextParser.getVector4(arr); 

                        // A Kd line applies to the material named by the most recent newmtl.
                        if (materials.ContainsKey(mat)) materials[mat] = col;
                        break;
                }
            }
        }
        

    }
}
