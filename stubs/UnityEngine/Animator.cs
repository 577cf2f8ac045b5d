// Stand-in for UnityEngine's Animator: keeps the state it is told to play and its speed; animates nothing.
namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        private string m_State;

        public float speed { get; set; } = 1f;

        public void Play(string stateName)
        {
            m_State = stateName;
        }
    }
}
