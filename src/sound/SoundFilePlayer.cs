/*
 * Exposes a static init method whose body is empty, so calling it has no effect.
 */
namespace OTK3.sound
{
    class SoundFilePlayer
    {

        public static void init() {
        }
    }
}
