// Stand-in for UnityEngine's ParticleSystem (the Unity 5 start* properties): keeps its settings and counts the particles alive by their lifetime in game time; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private bool m_Playing;
        private List<float> m_DeathTimes = new List<float>();

        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;

        public bool isPlaying { get { return m_Playing; } }

        public int particleCount
        {
            get
            {
                m_DeathTimes.RemoveAll(t => t <= Time.time);
                return m_DeathTimes.Count;
            }
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count; i++)
                m_DeathTimes.Add(Time.time + startLifetime);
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
