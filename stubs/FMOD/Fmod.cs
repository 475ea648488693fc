// Stand-in for FMOD's core API types (fmod.cs, namespace FMOD): RESULT, GUID, VECTOR, ATTRIBUTES_3D.
using System;

namespace FMOD
{
    /// <summary>
    /// Only three codes. Their numbers match FMOD's only for OK, which is 0.
    /// </summary>
    public enum RESULT
    {
        OK,
        ERR_EVENT_NOTFOUND,
        ERR_INVALID_HANDLE
    }

    [Serializable]
    public struct GUID : IEquatable<GUID>
    {
        public int Data1;
        public int Data2;
        public int Data3;
        public int Data4;

        public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;

        public bool Equals(GUID other) => Data1 == other.Data1 && Data2 == other.Data2 && Data3 == other.Data3 && Data4 == other.Data4;

        public override bool Equals(object obj) => obj is GUID other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Data1, Data2, Data3, Data4);

        public override string ToString()
        {
            var bytes = new byte[16];
            BitConverter.GetBytes(Data1).CopyTo(bytes, 0);
            BitConverter.GetBytes(Data2).CopyTo(bytes, 4);
            BitConverter.GetBytes(Data3).CopyTo(bytes, 8);
            BitConverter.GetBytes(Data4).CopyTo(bytes, 12);
            return "{" + new Guid(bytes) + "}";
        }
    }

    [Serializable]
    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    /// <summary>
    /// This struct has no velocity field, unlike FMOD's ATTRIBUTES_3D.
    /// </summary>
    [Serializable]
    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR forward;
        public VECTOR up;
    }
}
