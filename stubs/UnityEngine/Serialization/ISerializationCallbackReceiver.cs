// Stand-in for UnityEngine.ISerializationCallbackReceiver (the engine's serializer is not here; nothing calls it).
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
