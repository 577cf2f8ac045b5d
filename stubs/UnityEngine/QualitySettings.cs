// Stand-in for UnityEngine.QualitySettings: the quality level names and the chosen level, vSync count.
namespace UnityEngine
{
    public sealed class QualitySettings : Object
    {
        static int s_level = 5;

        public static int vSyncCount { get; set; } = 1;

        public static string[] names
        {
            // Fixed list here; Unity reads the names from the project's quality settings.
            get { return new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; }
        }

        public static int GetQualityLevel()
        {
            return s_level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index < 0)
                index = 0;
            if (index >= names.Length)
                index = names.Length - 1;
            s_level = index;
        }
    }
}
