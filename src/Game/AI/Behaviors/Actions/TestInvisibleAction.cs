/*
 * Behavior-graph action that sets a resident's visibility from the Value blackboard flag in one
 * tick. Registry, Id and Value are checked in turn, and the first failed check returns Failure.
 * Otherwise the resident is looked up by the Go game object and SetVisibilityTo receives Value.
 */
using Game.AI.Extensions;
using Game.Characters.Interfaces;
using ModestTree;
using Unity.Behavior;
using UnityEngine;
using Action = Unity.Behavior.Action;
using Object = UnityEngine.Object;

namespace Game.AI.Behaviors.Actions
{
    [System.Serializable]
    [Unity.Properties.GeneratePropertyBag]
    [NodeDescription(name: "TestInvisible", story: "Set visibility to [Value] . [Id] [ResidentsRegistry]", category: "Action", id: "714316ead687025355ce16dc0641bf2b")]
    public class TestInvisibleAction : Action
    {
        [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;
        [SerializeReference] public BlackboardVariable<string> Id;
        [SerializeReference] public BlackboardVariable<GameObject> Go;
        [SerializeReference] public BlackboardVariable<bool> Value;
        protected override Status OnStart()
        {
            if (!ResidentsRegistry.CheckVar(nameof(ResidentsRegistry)))
            {
                return Status.Failure;
            }
            if (!Id.CheckVar(nameof(Id)))
            {
                return Status.Failure;
            }
            if (!Value.CheckVar(nameof(Value)))
            {
                return Status.Failure;
            }
            // Id is checked above, but the lookup key is Go.
            var resident = ResidentsRegistry.Value.GetResidentById(Go.Value);
            resident.SetVisibilityTo(Value.Value);
            return Status.Success;
        }
    }
}
