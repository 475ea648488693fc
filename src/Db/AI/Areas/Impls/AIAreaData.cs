using System.Collections.Generic;
using Game.AI.Residents.SO;
using UnityEngine;

namespace Db.AI.Areas.Impls
{
    /// <summary>
    /// An area's shelter points, which RunToClosestSafePointAction reads from the blackboard.
    /// </summary>
    [CreateAssetMenu(menuName = SOPath.AI + "AIAreaData", fileName = "AIAreaData")]
    public class AIAreaData : ScriptableObject
    {
        [SerializeField] private ShelterPointsDataVo shelterPoints = new() { points = new List<ShelterPoint>() };

        /// <summary>
        /// Refills the points from the scene's ShelterPoint markers, inactive ones included.
        /// </summary>
        public ShelterPointsDataVo GetShelterPoints()
        {
            shelterPoints.points ??= new List<ShelterPoint>();
            shelterPoints.points.Clear();
            foreach (var point in FindObjectsOfType<Game.AI.ShelterPoint>(true))
            {
                shelterPoints.points.Add(new ShelterPoint { transform = point.transform });
            }
            return shelterPoints;
        }
    }
}
