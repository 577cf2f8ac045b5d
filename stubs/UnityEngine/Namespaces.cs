// Stand-in for the UnityEngine namespaces the game only imports (Rendering, Assertions, Networking, SocialPlatforms): nothing in them is used.
namespace UnityEngine.Rendering
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Assertions
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Networking
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class NamespacePlaceholder
    {
    }
}
