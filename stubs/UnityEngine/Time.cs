// Stand-in for UnityEngine.Time: game time advanced by the player loop, one fixed step a frame.
namespace UnityEngine
{
    public sealed class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; } = 1f / 30f;

        public static int frameCount { get; internal set; }
    }
}
