// Stand-in for the Unity engine: networking. The run is its own server.
namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active => true;
    }

    public class NetworkIdentity : MonoBehaviour { }
}
