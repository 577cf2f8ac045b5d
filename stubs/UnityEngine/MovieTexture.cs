// Stand-in for UnityEngine's MovieTexture: a movie that is always ready; shows no frames.
namespace UnityEngine
{
    public sealed class MovieTexture : Texture
    {
        public bool loop { get; set; }
        public bool isReadyToPlay { get { return true; } }

        public void Play()
        {
        }

        public void Pause()
        {
        }
    }
}
