/*
 * Behavior-graph action that fires an Animator trigger on a resident and keeps running until a
 * named animation finishes. OnStart sets the trigger, raises TriggerActive and starts an
 * asynchronous wait. The wait's callback lowers TriggerActive and sets _isCompleted. OnUpdate
 * polls that flag and returns Success once it is set, and OnEnd clears it.
 */
using Game.AI.Extensions;
using Game.Characters.Interfaces;
using ModestTree;
using Unity.Behavior;
using Unity.Properties;
using UnityEngine;
using Action = Unity.Behavior.Action;
using Object = UnityEngine.Object;

namespace Game.AI.Behaviors.Actions
{
    [System.Serializable]
    [GeneratePropertyBag]
    [NodeDescription(name: "SetTriggerToAnimatorAndWaitCompletition", story: "Set [Trigger] to resident with ID: [Id] animar and wait completition. Anim name: [AnimationName] / Trigger active: [TriggerActive] / [ResidentsRegistry]", category: "TM/Act/", id: "0033dbf2d9a0ae797af21b7669c4817b")]
    public class SetTriggerToAnimatorAndWaitCompletitionAction : Action
    {
        [SerializeReference] public BlackboardVariable<string> Trigger;
        [SerializeReference] public BlackboardVariable<string> AnimationName;
        [SerializeReference] public BlackboardVariable<bool> TriggerActive;
        [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;
        [SerializeReference] public BlackboardVariable<string> Id;
        [SerializeReference] public BlackboardVariable<GameObject> Go;
        private bool _isCompleted;

        protected override Status OnStart()
        {
            // Values are checked directly here rather than through CheckVar. A missing registry or
            // an empty Id, Trigger or AnimationName fails the node before the animator is touched.
            if (!ResidentsRegistry.Value || string.IsNullOrEmpty(value: Id.Value) ||
                string.IsNullOrEmpty(value: Trigger.Value) ||
                string.IsNullOrEmpty(value: AnimationName.Value))
            {
                LogFailure(message: "ResidentsRegistry or Id or Trigger or AnimationName is null", true);
                return Status.Failure;
            }
            var animator = ResidentsRegistry.Value.GetResidentById(Go.Value).Animator;
            animator.SetTrigger(name: Trigger.Value);
            // TriggerActive stays true from here until OnComplete runs.
            TriggerActive.Value = true;
            animator.WaitForAnimationCompleteAsync(animationName: AnimationName, onComplete: OnComplete);
            return Status.Running;
        }

        protected override Status OnUpdate()
        {
            // Set only by OnComplete, so Success depends entirely on the asynchronous wait calling
            // back.
            if (_isCompleted)
            {
                return Status.Success;
            }
            return Status.Running;
        }
        
        private void OnComplete()
        {
            TriggerActive.Value = false;
            _isCompleted = true;
        }

        protected override void OnEnd()
        {
            // Cleared so that a later run of this node waits for its own completion and doesn't
            // succeed on its first update.
            _isCompleted = false;
        }
    }
}
