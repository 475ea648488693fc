/*
 * A behavior-graph condition that compares the distance between a resident and its threat target
 * against a threshold. IsTrue resolves the resident by Go on every evaluation, measures the
 * straight-line distance to the target, and applies the comparison chosen by CondType. OnStart
 * only logs an error when the registry or Id is missing and does not stop evaluation.
 */
using System;
using Game.Characters.Interfaces;
using Unity.Properties;
using UnityEngine;
using Unity.Behavior;
using ModestTree;

namespace Game.AI.Behaviors.Conditions
{
    [Serializable, GeneratePropertyBag]
    [Condition(name: "CheckDistanceBetweenResidentAndTargetCondition", story:
        "Is distance between resident with ID: [Id] and target [CondType] than [Threshold] . [ResidentsRegistry]",
        category: "Conditions", id: "6fef1df68f538a6b01a5f6b6fa48ad0f")]
    public partial class CheckDistanceBetweenResidentAndTargetCondition : Condition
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

        public override bool IsTrue()
        {
            IResident resident = ResidentsRegistry.Value.GetResidentById(Go.Value);

            // A missing resident yields false with an error log rather than an exception.
            if (resident == null)
            {
                Log.Error("ResidentController is null");

                return false;
            }

            var distanceValue =
                Vector3.Distance(resident.GetThreatTargetController().Position, resident.Position);

            // Equal uses Mathf.Approximately, so a distance of 5.0000001 against a threshold of 5
            // counts as equal. Any CondType outside the four handled values throws.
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

        public override void OnStart()
        {
            if (!ResidentsRegistry.Value || string.IsNullOrEmpty(Id.Value))
            {
                Log.Error("ResidentsRegistry or Id is null");
            }
        }
    }
}
