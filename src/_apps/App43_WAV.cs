/*
 * Sound check: the constructor starts piano2.wav through MciPlayer, and each frame that reports a
 * mouse click plays button.xps as a WAV sound. The class also declares winmm entry points
 * (PlaySound, two waveOutSetVolume overloads, mciSendString) and a flags enum for PlaySound.
 */
using System;
using System.Text;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using OTK3.basic;
using OTK3.mesh;
using OTK3.move;
using OTK3._main;
using System.Media;
using System.Runtime.InteropServices;
using OTK3.sound;

namespace OTK3._apps
{
    class App43_WAV : App
    {
        IntPtr device1;

        /// <summary>
        /// Marked Flags so these values can be combined with | for the flags argument of PlaySound.
        /// </summary>
        [Flags]
        public enum PlaySoundFlags : int
        {
            SND_SYNC = 0x0000,
            SND_ASYNC = 0x0001,
            SND_NODEFAULT = 0x0002,
            SND_LOOP = 0x0008,
            SND_NOSTOP = 0x0010,
            SND_NOWAIT = 0x00002000,
            SND_FILENAME = 0x00020000,
            SND_RESOURCE = 0x00040004
        }
        [DllImport("winmm.dll", EntryPoint = "PlaySound", SetLastError = true, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
        private static extern bool PlaySound(string szSound, IntPtr hMod, PlaySoundFlags flags);

        /// <summary>
        /// The two overloads differ only in the device id type, int or IntPtr; SetVolume uses the
        /// IntPtr one.
        /// </summary>
        [DllImport("winmm.dll", SetLastError = true)]
        public static extern uint waveOutSetVolume(int uDeviceID, uint dwVolume);

        [DllImport("winmm.dll", SetLastError = true)]
        public static extern uint waveOutSetVolume(IntPtr uDeviceID, uint dwVolume);

        [DllImport("winmm.dll")]
        private static extern int mciSendString(string command,
           System.Text.StringBuilder buffer, int bufferSize, IntPtr hwndCallback);


        MciPlayer player = new MciPlayer();

        public App43_WAV()
        {
            title = "soundcheck";


            player.playMusic(paths.ress + "piano2.wav");
        }

        public static void PlayMusic_Repeat(string p_FileName)
        {
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            if (input.mClick)
            {
                // Starts a new playback on each frame where the click is reported.
                player.playSound(paths.ress + "button.xps", SoundType.WAV);
            }
        }

        /// <summary>
        /// Skips the native call while device1 is IntPtr.Zero, the field's default value.
        /// </summary>
        void SetVolume(uint volume)
        {
            if (device1 != IntPtr.Zero)
            {
                waveOutSetVolume(device1, volume);
            }

        }
    }
}
