namespace OTK3._main
{
    class AudioRenderer
    {
        public AudioRenderer()
        {
        }

    }
}
