/*
 * Turns one instrument track of a pattern-based song into timestamped MIDI short messages. Each
 * getPackages call handles one step: it reads the character at spos in the theme and in the active
 * Part's strings. For a beat 'x' it adds note-on events at pos, plus note-off events a few steps
 * later, into a SortedList supplied by the caller. Part changes requested through change wait in
 * next and are applied only on an interval boundary.
 */
using System;
using System.Collections.Generic;

namespace OTK3.sound
{
    class Channel
    {

        /// <summary>
        /// These are status high nibbles, and addPackage adds the channel number into the low
        /// nibble.
        /// </summary>
        public enum Command
        {
            Wait = 0x00,
            NoteOff = 0x80,     // Stop Playing a Note
            NoteOn = 0x90,     // Start Playing a Note
            After = 0xA0,     // Apply Pressure To A Note
            Cont = 0xB0,     // Change A Controller Value
            Instrument = 0xC0,     // Channel Instrument
            Press = 0xD0,     // Set Pressure For All Notes On A Channel
            Pitch = 0xE0,     // Set Pitch Wheel Position
        }

        private byte channel;
        private byte instrument;
        public int oct;
        private double volume;

        public int spos = 0;


        /// <summary>
        /// Offset tables added to the note number. A key digit selects an entry, wrapping modulo
        /// the table length.
        /// </summary>
        private int[] durChord = new int[10] { 0, 4, 7, 12, 16, 19, 24, 28, 31, 36 };
        private int[] mollPara = new int[12] { 0, 4, 9, 12, 16, 21, 24, 28, 33, 36, 40, 45 };
        private int[] power = new int[8] { 0, 4, 12, 16, 24, 28, 36, 40 };
        private int[] octave = new int[15] { 0, 2, 4, 5, 7, 9, 11, 12, 14, 16, 17, 19, 21, 23, 24 };
        private int[] all = new int[25] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };

        public string name = "";
        private bool dirty = true;
        public Part part;
        public Part next;
        public int interval = 8;

        /// <summary>
        /// Sentinel meaning no pending change, compared by reference.
        /// </summary>
        private Part none = new Part("none", 0.0);
        public Channel(byte channel, byte instrument, int oct, double volume, Part initialPart)
        {
            this.channel = channel;
            this.instrument = instrument;
            this.oct = oct;
            this.volume = volume;
            part = initialPart;

            next = none;
        }

        /// <summary>
        /// A request for the part already playing is ignored. Any other request waits in next until
        /// getPackages reaches an interval boundary.
        /// </summary>
        public void change(Part nextPart, int interval)
        {
            if (part != nextPart)
            {
                next = nextPart;
                this.interval = interval;
            }
        }



        private string trim(string txt)
        {
            txt = string.Join("", txt.Split(' '));
            txt = string.Join("", txt.Split('|'));
            return txt;
        }


        /// <summary>
        /// Maps a character to a MIDI value by multiplying its digit value by 16 and capping at
        /// 127. '3' gives 48, '8' gives 128 clipped to 127, and characters below '0' give 0. The
        /// position wraps over the string length.
        /// </summary>
        private int getValAt(string chain, int pos)
        {
            int val = chain.Substring(pos % chain.Length, 1).ToCharArray()[0] - 48;
            if (val < 0) val = 0;
            val *= 16;
            if (val > 127) val = 127;
            return val;
        }

        public void getPackages(int pos, string theme, double masterVol, SortedList<int, List<byte[]>> commands)
        {
            double vol = volume * masterVol;

            // Program change and channel volume (controller 7) are sent only on the first call.
            if (dirty)
            {
                addPackage(pos, Command.Instrument, channel, instrument, 0, commands);
                addPackage(pos, Command.Cont, channel, 7, (byte)vol, commands);
            }
            dirty = false;

            theme = trim(theme);
            // spos is kept within the trimmed theme, while each Part string wraps by its own
            // length, so patterns of different lengths cycle independently.
            spos %= theme.Length;

            if (part != null)
            {
                string beat = trim(part.beat);
                string hard = trim(part.hard);
                string pres = trim(part.pres);

                string spos1 = spos.ToString();
                string sel0 = theme.Substring(spos % theme.Length, 1);
                string sel1 = beat.Substring(spos % beat.Length, 1);
                string sel2 = hard.Substring(spos % hard.Length, 1);
                string sel3 = pres.Substring(spos % pres.Length, 1);

                int val = 0;
                int len = 0;

                if (sel1 == "x")
                {
                    int[] chord = durChord;
                    int add = 0;
                    {
                        if (sel0 == "S") add = 5;
                        if (sel0 == "D") add = 7;
                        // Any character equal to its lower-case form, digits included, switches to
                        // the mollPara table. 'O' and 'A' then override the table choice.
                        if (sel0.ToLower() == sel0)
                        {
                            chord = mollPara;
                            if (sel0 == "t") add = 0;
                            if (sel0 == "s") add = 5;
                            if (sel0 == "d") add = 7;
                        }

                        if (sel0 == "O") chord = octave;
                        if (sel0 == "A") chord = all;

                        // define note length
                        len = 1;
                        while (len < 8 && (beat.Substring((spos + len) % beat.Length, 1) == "-")) len++;

                        int vel = getValAt(hard, spos);
                        int cvol = (int)((getValAt(part.volu, spos) * vol / 128) * part.loudness);

                        for (int n = 0; n < part.keyLines.Count; n++)
                        {
                            string keyline = trim(part.keyLines[n]);
                            string sel = keyline.Substring(spos % keyline.Length, 1);

                            // define note length
                            int klen = 1;
                            while (klen < 8 && (keyline.Substring((spos + klen) % keyline.Length, 1) == "-")) klen++;
                            int nlen = Math.Max(len, klen);

                            {
                                val = -1;
                                // TryParse writes 0 when sel is not a digit, so the '.' and '-'
                                // test below is what skips rests and held steps.
                                int.TryParse(sel, out val);
                                if (val >= 0 )
                                {
                                    if (sel != "." && sel != "-") {
                                        // Example: theme 'D' gives add 7, and key '2' with oct 0
                                        // reads durChord[2] = 7, so the note is 7 + 7 + 0 + 50 =
                                        // 64.
                                        val = chord[val % chord.Length] + add + (oct * 12);
                                        val += 50;
                                        addPackage(pos, Command.NoteOn, channel, (byte)val, (byte)vel, commands);
                                        // The note-off is queued nlen steps ahead, and the
                                        // sequencer sends it when pos reaches that step.
                                        addPackage(pos + nlen, Command.NoteOff, channel, (byte)val, (byte)vel, commands);
                                    }
                                }
                            }
                        }
                    }
                }
            }





            // A pending part takes over after the step just before a multiple of interval, so with
            // interval 8 that is after pos 7, 15 and 23. A null part leaves the channel silent.
            if ((pos + 1) % interval == 0 && next != none)
            {
                part = next;
                next = none;
                Console.WriteLine(name + ": " + (part != null ? part.name : "(mute)"));
            }



            spos++;
        }

        /// <summary>
        /// Groups messages by step. Each entry is three bytes: the status (command plus channel),
        /// then the two data bytes.
        /// </summary>
        public void addPackage(int timestamp, Command com, byte channel, byte p1, byte p2, SortedList<int, List<byte[]>> commands)
        {
            List<byte[]> list;
            if (!commands.ContainsKey(timestamp))
            {
                list = new List<byte[]>();
                commands.Add(timestamp, list);
            }
            else
            {
                list = commands[timestamp];
            }
            byte[] bytes = { (byte)((byte)com + channel), p1, p2 };
            list.Add(bytes);
        }
    }
}
