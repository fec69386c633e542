// Stand-in for the Unity engine: Addressables, serving the game's content by address (other keys give null).
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
            new AsyncOperationHandle<TObject>(RoR2.GameContent.Load(key?.ToString()) is TObject asset ? asset : default);
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    // The content is at hand, so every load has completed when it is returned.
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result) { Result = result; }

        public TObject Result { get; }
        public TObject WaitForCompletion() => Result;
    }
}
