// Stand-in for UnityEngine's MovieTexture: a movie that is always ready and keeps its play state; shows no frames.
namespace UnityEngine
{
    public sealed class MovieTexture : Texture
    {
        private bool m_Playing;

        public bool loop { get; set; }
        public bool isReadyToPlay { get { return true; } }
        public bool isPlaying { get { return m_Playing; } }

        public void Play()
        {
            m_Playing = true;
        }

        public void Pause()
        {
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }
}
