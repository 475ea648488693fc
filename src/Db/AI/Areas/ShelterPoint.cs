/*
 * Serializable shelter data. Each ShelterPoint wraps one Transform, and ShelterPointsDataVo groups
 * them in a list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Db.AI.Areas
{
    [Serializable]
    public struct ShelterPoint
    {
        public Transform transform;
    }
    
    [Serializable]
    public struct ShelterPointsDataVo
    {
        public List<ShelterPoint> points;
    }
}
