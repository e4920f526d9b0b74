// Stand-in for the engine's bone weight structs (plain data), not the engine itself.
using System;

namespace UnityEngine
{
    /// <summary>
    /// One bone's influence on a vertex.
    /// </summary>
    [Serializable]
    public partial struct BoneWeight1
    {
        public int boneIndex;
        public float weight;
    }

    /// <summary>
    /// Up to four bone influences on a vertex.
    /// </summary>
    [Serializable]
    public partial struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }
}
