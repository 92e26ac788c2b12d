// Stand-in for the Unity engine (UnityEngine.Networking): a host that is always the server, and NetworkWriter/Reader; a plain engine, not a renderer.
namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active = true;
    }

    public class NetworkWriter
    {
        public void Write(int v) { }
    }

    public class NetworkReader
    {
        public int ReadInt32() => 0;
    }
}
