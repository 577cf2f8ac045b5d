// Stand-in for UnityEngine's ParticleSystem (the Unity 5 start* properties): keeps its settings and play state; draws nothing.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private bool m_Playing;

        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;

        public bool isPlaying { get { return m_Playing; } }

        public void Emit(int count)
        {
        }

        public void Play()
        {
            m_Playing = true;
        }

        // As Unity's default: stops emitting; particles already out live on.
        public void Stop()
        {
            m_Playing = false;
        }
    }
}
