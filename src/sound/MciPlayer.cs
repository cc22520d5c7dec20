/*
 * Plays sound files through two Windows paths: a SoundPlayer for looping background music, and MCI
 * command strings sent to winmm.dll for one-shot effects.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Media;

namespace OTK3.sound
{
    class MciPlayer
    {
        [DllImport("winmm.dll")]
        private static extern int mciSendString(
          string strCommand, StringBuilder strReturn
        , int iReturnLength, IntPtr hwndCallback);

        [DllImport("winmm.dll")]
        public static extern int mciGetErrorString(
          int errCode, StringBuilder errMsg, int buflen);

        [DllImport("winmm.dll")]
        public static extern int mciGetDeviceID(
          string lpszDevice);


        public SoundPlayer music = new SoundPlayer();
        public MciPlayer()
        {
        }

        public void playMusic(string musicFile)
        {
            // An empty file name stops the music instead of loading a new file.
            if ( musicFile == "" ) {
                music.Stop();
                return;
            }
            music.SoundLocation = musicFile;
            try
            {
                music.PlayLooping();
            }
            catch
            {
                Console.WriteLine("ERROR PLAYING " + musicFile);
            }
        }

        public void stopMusic()
        {
            music.Stop();
        }

        public void playSound(string filename, SoundType type)
        {
            try
            {

                string typeS = " ";
                // Types other than MP3 and WAV pass a blank device type.
                if (type == SoundType.MP3) typeS = "mpegvideo";
                if (type == SoundType.WAV) typeS = "waveaudio";

                // Quotes are stripped from the name and the result is wrapped in quotes, so a path
                // with spaces forms one MCI device name. A null name becomes empty.
                string device = "\"" + (filename ?? "").Replace("\"", "") + "\"";

                // Closing first lets an already open file be opened again and played from the
                // start.
                mciSendString("close " + device, null, 0, IntPtr.Zero);
                mciSendString("open " + device + " type " + typeS, null, 0, IntPtr.Zero);
                mciSendString("play " + device, null, 0, IntPtr.Zero);

            }
            catch
            {
                Console.WriteLine("ERROR PLAYING " + filename);
            }

        }
    }
}
