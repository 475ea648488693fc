using System;
using System.Collections.Generic;
using Game.AI;
using Game.AI.Behaviors;
using UnityEngine;

namespace Db.AI.Residents
{
    /// <summary>
    /// Settings shared by every resident kind: the controllers set up the NavMeshAgent from them,
    /// and the behaviour nodes read movement, detection and shelter points.
    /// </summary>
    public abstract class AResidentAIData : ScriptableObject
    {
        [Header("Movement")]
        public float speed = 2f;
        /// <summary>
        /// Run speed is speed * speedMultiplier, which is also the cap of SetBaseSpeed.
        /// </summary>
        public float speedMultiplier = 2f;
        public float acceleration = 8f;
        public float angularSpeed = 120f;
        public float stopDistance = 0.5f;
        /// <summary>
        /// How fast QuickStopAction damps the agent's velocity, per second.
        /// </summary>
        public float stopSpeed = 10f;
        public MovementStyleType movementStyle = MovementStyleType.Sequential;
        public List<Transform> waypoints = new();

        [Header("Detection")]
        public DetectionArea detectionArea = new() { detectionAngle = 90f, detectionRadius = 10f };

        /// <summary>
        /// Filled by InitializeShelterPoints from the scene's ShelterPoint markers.
        /// </summary>
        [Header("Shelter")]
        public List<Transform> shelterPoints = new();

        /// <summary>
        /// Finds every ShelterPoint in the scene, inactive ones included, and replaces the list
        /// with their transforms.
        /// </summary>
        public void InitializeShelterPoints()
        {
            shelterPoints.Clear();
            foreach (var point in FindObjectsOfType<ShelterPoint>(true))
            {
                if (point != null)
                {
                    shelterPoints.Add(point.transform);
                }
            }
        }
    }

    /// <summary>
    /// detectionAngle is the full width of the view cone in degrees.
    /// </summary>
    [Serializable]
    public struct DetectionArea
    {
        public float detectionAngle;
        public float detectionRadius;
    }
}
