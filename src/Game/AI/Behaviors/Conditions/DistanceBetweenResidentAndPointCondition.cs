/*
 * A behavior-graph condition that compares the distance between a resident and a blackboard
 * Transform against a threshold. IsTrue resolves the resident by Go each time, measures the
 * straight-line distance to Point, and applies the CondType comparison. OnStart validates the
 * registry, Id and Point through CheckVar, guarded by _isInitialized. OnEnd resets that flag, so
 * the next run checks again.
 */
using System;
using Game.Characters.Interfaces;
using Game.AI.Extensions;
using Unity.Properties;
using UnityEngine;
using Unity.Behavior;
using ModestTree;

namespace Game.AI.Behaviors.Conditions
{
    [Serializable, GeneratePropertyBag]
    [Condition(name: "DistanceBetweenResidentAndPoint", story:
        "Is distance between resident with ID: [Id] and [Point] [CondType] than [Threshold] . [ResidentsRegistry]",
        category: "Conditions", id: "080fd7c8f3e59b25aeeb3919704a1d88")]
    public partial class DistanceBetweenResidentAndPointCondition : Condition
    {
        [SerializeReference]
        public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;
        
        [SerializeReference]
        public BlackboardVariable<float> Threshold;
        [SerializeReference]
        public BlackboardVariable<CondType> CondType;

        [SerializeReference]
        public BlackboardVariable<string> Id;

        [SerializeReference]
        public BlackboardVariable<GameObject> Go;
        
        [SerializeReference]
        public BlackboardVariable<Transform> Point;

        /// <summary>
        /// This is set only when all three blackboard checks pass, so a failed check leaves it
        /// false and the next OnStart repeats the validation.
        /// </summary>
        private bool _isInitialized;

        public override bool IsTrue()
        {
            var target = ResidentsRegistry.Value.GetResidentById(Go.Value);
            
            var pos = Point.Value.position;
            var targetPos = target.Position;

            float distanceValue = Vector3.Distance(pos, targetPos);

            // For example, LowerOrEqual with a threshold of 2 is true at 2.0 and false at 2.1.
            // Unhandled CondType values throw.
            return CondType.Value switch
            {
                Behaviors.CondType.GreaterOrEqual => distanceValue >=
                                                     Threshold.Value,
                Behaviors.CondType.LowerOrEqual => distanceValue <=
                                                   Threshold.Value,
                Behaviors.CondType.Equal => Mathf.Approximately(distanceValue,
                    Threshold.Value),
                Behaviors.CondType.Greater => distanceValue > Threshold.Value,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Being void, OnStart cannot stop evaluation, so a failed check only leaves _isInitialized
        /// false.
        /// </summary>
        public override void OnStart()
        {
            if (_isInitialized)
            {
                return;
            }

            if (!ResidentsRegistry.CheckVar(nameof(ResidentsRegistry)))
            {
                return;
            }

            if (!Id.CheckVar(nameof(Id)))
            {
                return;
            }

            if (!Point.CheckVar(nameof(Point)))
            {
                return;
            }

            _isInitialized = true;
        }

        public override void OnEnd()
        {
            _isInitialized = false;
        }
    }
}
