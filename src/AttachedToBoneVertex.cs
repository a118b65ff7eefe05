/*
 * Holds the bone weights collected for one vertex during skinning.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assimp
{
    public class AttachedToBoneVertex
    {
        public List<BoneWeight1> BonesWeight = new List<BoneWeight1>();
        
    }
}
