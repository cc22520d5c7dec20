/*
 * Drives song playback step by step and sends the resulting messages to MIDI output device 0
 * through winmm.dll. Each update adds elapsed time, and once time multiplied by speed passes the
 * next step, every channel adds its messages for that step to a timestamp-keyed list. The
 * sequencer then sends what is stored for the current step and may switch theme on an interval
 * boundary. The output handle is static, so all instances share one opened device.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


using OTK3.io;
using OTK3.math;

namespace OTK3.sound
{
    class Sequencer
    {
        public double t  = 0;
        public double ti = 0;
        public int pos = 0;
        Song song;

        public double vol = 1.0;

        SortedList<int, List<byte[]>> commands = new SortedList<int, List<byte[]>>();

        public string theme = "TTTTtttt";
        public double speed = 3.0;

        protected delegate void MidiCallback(int handle, int msg, int instance, int param1, int param2);
        [DllImport("winmm.dll")]
        static extern int midiOutOpen(ref int handle, int deviceID, MidiCallback proc, int instance, int flags);

        [DllImport("winmm.dll")]
        protected static extern int midiOutShortMsg(int handle, int message);
        private static int handle = -1;


        public Sequencer()
        {
            initMidi();
        }

        public static void initMidi()
        {
            if (handle == -1)
            {
                // Opens device 0 without a callback, and the result code is only printed.
                int rsp = midiOutOpen(ref handle, 0, null, 0, 0);
                Console.WriteLine("midi: "+rsp.ToString());
            }
        }

        
        public void loadSong(Song song)
        {
            this.song = song;
            speed = song.speed;
            theme = song.theme;
            pos = 0;
            ti = 0;
            // Resets the clock and drops every queued message, so the new song starts cleanly at
            // step 0.
            commands.Clear();
        }

        public void update(double elapsed)
        {
            if (song == null) return;
            ti += elapsed;
            // At most one step runs per call. Example: with speed 3 and ti at 0.34, (int)1.02 = 1
            // > pos 0, so step 0 plays and pos becomes 1.
            if ((int)(ti * speed) > pos)
            {
                for (int n = 0; n < song.channels.Count; n++)
                {
                    song.channels[n].getPackages(pos,theme  , vol , commands);
                }

                string spos = pos.ToString();
                string logs = "";

                // Channels run first, so notes starting at this step are already queued when the
                // list for pos is sent.
                if ( commands.ContainsKey(pos))
                {
                    List<byte[]> cmds = commands[pos];
                    for (int n= 0; n < cmds.Count; n++) {
                        logs += cmds[n][0].ToString()+"/"+cmds[n][1].ToString()+"/"+cmds[n][2].ToString()+" ";
                        sendMidiMessage(cmds[n][0], cmds[n][1], cmds[n][2]);
                    }
                }

                // check for next theme 
                if ((pos+1) % song.interval == 0 && song.nextTheme  != "") 
                {
                    Console.WriteLine("new theme");
                    theme = song.nextTheme;
                    song.nextTheme = "";
                }

                pos++;
            }
        }





        public static void sound(byte channel, byte key, byte velocity, byte instrument)
        {

            if (handle == -1)
            {
                Console.WriteLine("no midi instance created");
                return;
            }

            sendMidiMessage((byte)((byte)Command.Instrument + channel), instrument, 0); // set instrument
            sendMidiMessage((byte)((byte)Command.NoteOn + channel), key, velocity);
        }

        // https://fmslogo.sourceforge.io/manual/midi-instrument.html

        private static void sendMidiMessage(byte command, byte p1, byte p2)
        {
            // Packs the status into the low byte, then the first and second data bytes, the layout
            // midiOutShortMsg expects.
            int message = (p2 << 16) + (p1 << 8) + (command);

            midiOutShortMsg(handle, message);
        }

    }
}
