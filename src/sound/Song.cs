/*
 * Collects up to eight named channels, each created on the MIDI channel equal to its index. It
 * queues theme and part changes that take effect on interval boundaries in Sequencer and Channel.
 */
using System;
using System.Collections.Generic;

namespace OTK3.sound
{
    class Song
    {
        internal List<Channel> channels = new List<Channel>();
        internal Dictionary<string, Channel> channelByName = new Dictionary<string, Channel>();
        public string theme = "T";
        public double speed = 1.0;
        internal
            int interval = 16;
        internal string nextTheme = "";

        public void addChannel(string name, byte instrument, int oct, byte velocity , Part initialPart)
        {
            if (channels.Count < 8)
            {
                Channel channel = new Channel((byte)channels.Count, instrument, oct, velocity, initialPart );
                channel.name = name;
                // Dictionary.Add throws on a duplicate name, which happens before the channel is
                // added to the list.
                channelByName.Add(name, channel);
                channels.Add(channel);
            }
            else
            {
                Console.WriteLine("too many channels for now.");
            }
        }

        public 
            void changeTheme(string newTheme  , int interval)
        {
            // Requesting the current theme only sets interval to the theme length, and nothing is
            // queued.
            if (theme == newTheme) { this.interval = theme.Length; }
            else 
            { 
                nextTheme = newTheme;
                this.interval = interval;
            }

        }

        public 
            void changePart(string channelName, Part nextPart , int interval)
        {
            if (channelByName.TryGetValue(channelName, out Channel channel))
            {
                // Interval 0 swaps the part at once, while any other value lets Channel.change
                // defer it.
                if (interval == 0)
                {
                    channel.part = nextPart;
                }
                else
                {
                    channel.change(nextPart, interval);
                }
            }
            else
            {
                Console.WriteLine("channel mising: " + channelName);
            }
        }

        /// <summary>
        /// The body is empty here, and a subclass can override it to react to mood values.
        /// </summary>
        public
            virtual void setMood(int mood)
        {

        }


    }
}
