/*
 * Holds one channel's pattern as strings that Channel.getPackages reads step by step. In beat, 'x'
 * starts a note and '-' holds it, hard and volu give per-step digit levels, and each key line
 * gives chord indices per step. prepare only prints an eight-step on/off timeline for one key line
 * to the console.
 */
using System;
using System.Collections.Generic;

namespace OTK3.sound
{
    class Part
    {
        public string beat = "x";
        public string hard = "8";
        public string pres = "8";
        public string volu = "8";
        public double loudness;
        public List<string> keyLines = new List<string>();

        public string name = "";

        public Part(string name, double loudness) { this.name = name; this.loudness = loudness;  }

        public void setBeat(string beat) { this.beat = beat; }

        public void addKey(string keys)
        {
            keyLines.Add(keys);
        }

        string trim(string txt)
        {
            txt = String.Join("", txt.Split(' '));
            txt = String.Join("", txt.Split('|'));
            return txt;
        }

        public void prepare(string keyline)
        {
            int patternSize = 8;
            int maxNoteLen = 8;

            string beat1 = trim(beat);
            string hard1 = trim(hard);
            string keyline1 = trim(keyline);

            // show timeline
            for (int n = 0; n < patternSize; n++)
            {

                string sel1 = beat1.Substring(n % beat1.Length, 1);
                string sel2 = hard1.Substring(n % hard1.Length, 1);

                // define note length
                int len = 1;
                while (len < maxNoteLen && (beat1.Substring((n + len) % beat1.Length, 1) == "-")) len++;

                // Digit value by character code: '.' yields -2 and '-' yields -3, so the test
                // below skips rests and holds.
                int val = keyline1.Substring(n % keyline1.Length, 1).ToCharArray()[0] - 48;

                if (sel1 == "x" && val >= 0)
                {
                    // define note length
                    int klen = 1;
                    while (klen < maxNoteLen && (keyline1.Substring((n + klen) % keyline1.Length, 1) == "-")) klen++;
                    len = Math.Max(len, klen);

                    // add key
                    int a = n;
                    // The off step is the start plus the longer of the beat's and the key line's
                    // hold runs, each capped at 8, matching Channel's note-off timing.
                    int b = n + len;
                    Console.WriteLine($"{a}: on  {val} {sel2}");
                    Console.WriteLine($"{b}: off {val} {sel2}");
                }
            }
        }
    }
}
