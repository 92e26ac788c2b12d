// Stand-in for the Unity engine (UnityEngine.Networking): a host that is always the server, NetworkBehaviour and a value-list NetworkWriter/Reader; a plain engine, not a renderer.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active = true;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool hasAuthority => true;
        public bool isServer => NetworkServer.active;
        public bool isClient => true;
        public bool isLocalPlayer => true;
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }

    // Keeps the written values in order; a reader made from it reads them back.
    public class NetworkWriter
    {
        internal readonly List<object> values = new List<object>();
        public void Write(int v) => values.Add(v);
        public void Write(uint v) => values.Add(v);
        public void Write(byte v) => values.Add(v);
        public void Write(float v) => values.Add(v);
        public void Write(bool v) => values.Add(v);
        public void Write(string v) => values.Add(v);
        public void Write(Vector3 v) => values.Add(v);
        public void Write(Quaternion v) => values.Add(v);
        public void WritePackedUInt32(uint v) => values.Add(v);
    }

    public class NetworkReader
    {
        private readonly List<object> values;
        private int pos;
        public NetworkReader(NetworkWriter writer) { values = new List<object>(writer.values); }
        private T Next<T>() => (T)values[pos++];
        public int ReadInt32() => Next<int>();
        public uint ReadUInt32() => Next<uint>();
        public byte ReadByte() => Next<byte>();
        public float ReadSingle() => Next<float>();
        public bool ReadBoolean() => Next<bool>();
        public string ReadString() => Next<string>();
        public Vector3 ReadVector3() => Next<Vector3>();
        public Quaternion ReadQuaternion() => Next<Quaternion>();
        public uint ReadPackedUInt32() => Next<uint>();
    }
}
