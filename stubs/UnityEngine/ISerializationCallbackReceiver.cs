// Stand-in for UnityEngine.ISerializationCallbackReceiver (the engine's serialization hooks; only implemented, never called here).
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
