/*
 * Forwards music play and stop requests to the one MciPlayer that each instance creates for
 * itself.
 */
namespace OTK3._main
{
    class AudioRenderer
    {
        OTK3.sound.MciPlayer mci = new OTK3.sound.MciPlayer();

        public AudioRenderer()
        {
        }

        public void playMusic(string path) { mci.playMusic(path); }
        public void stopMusic() { mci.stopMusic(); }
    }
}
