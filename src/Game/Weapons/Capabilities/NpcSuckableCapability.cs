/*
 * Extends SuckableCapability for NPCs. While the behavior graph's villager-state variable reads
 * Hide, suction is ignored at the start and reset during progress. A successful capture disables
 * the NavMeshAgent, moves the whole hierarchy onto the Caught layer, sets the graph's IsCaught
 * flag and fires the animator's floating trigger. UpdateInitialTransform reverses this, and
 * ResetState restores the Gatherable layer before the base reset. Awake caches the components and
 * layer indices after the base Awake has run.
 */
using UnityEngine;
using Zenject;
using Cysharp.Threading.Tasks;
using Unity.Behavior;
using Game.AI.Extensions;
using Game.Characters.Interfaces;
using Game.Audio;
using Game.Characters;
using DG.Tweening;
using UnityEngine.AI;

namespace Game.Weapons.Capabilities
{
    /// <summary>
    /// NPC'ye özel suckable capability - FSM ve Animator entegrasyonu ile
    /// </summary>
    public class NpcSuckableCapability : SuckableCapability
    {
        /// <summary>
        /// The hash is computed once so SetTrigger does not look up the string on each capture.
        /// </summary>
        private static readonly int FloatingTriggerHash = Animator.StringToHash("FloatingTrigger");

        private BehaviorGraphAgent _behaviorAgent;
        private Animator _animator;
        private NavMeshAgent _navMeshAgent;
        /// <summary>
        /// These are blackboard variable names in the behavior graph; the graph's variables must
        /// carry exactly these names.
        /// </summary>
        private const string VillagerStateVarName = "EVillagerState";
        private const string IsCaughtVarName = "IsCaught";

        /// <summary>
        /// NameToLayer returns -1 for an undefined layer name, and SetLayerRecursiveSafe then
        /// leaves layers untouched.
        /// </summary>
        private int _gatherableLayer;
        private int _caughtLayer;

        protected override void Awake()
        {
            base.Awake();
            _behaviorAgent = GetComponent<BehaviorGraphAgent>();
            // includeInactive is true, so an Animator on a disabled child is still found.
            _animator = GetComponentInChildren<Animator>(true);
            _navMeshAgent = GetComponent<NavMeshAgent>();

            _gatherableLayer = LayerMask.NameToLayer("Gatherable");
            _caughtLayer = LayerMask.NameToLayer("Caught");
        }

        #region NPC Overrides

        bool IsInHideState()
        {
            if (_behaviorAgent == null) return false;
            // A missing agent, a missing variable or a failed read all count as not hiding.
            if (_behaviorAgent.TryGetVarFromBoard<TmVillagerState>(VillagerStateVarName, out var state)
                && state == TmVillagerState.Hide) return true;
            return false;
        }

        public override void OnSuctionStart()
        {
            // A hiding NPC ignores the start of suction entirely; the base is not called.
            if (IsInHideState()) return;
            base.OnSuctionStart();
        }

        public override void OnSuctionStart(Transform target)
        {
            if (IsInHideState()) return;
            base.OnSuctionStart(target);
        }

        public override void OnSuctionProgress(float current, float required)
        {
            if (IsInHideState())
            {
                // Hiding mid-suction discards progress through ResetSuction instead of passing it
                // to the base.
                ResetSuction();                
                return;
            }
            base.OnSuctionProgress(current, required);
        }

        public override void OnSuctionEnd(bool captured)
        {
            if (captured)
            {
                // The agent is disabled and the layer changed before the base end logic runs; the
                // graph flag and animator trigger follow after it.
                if (_navMeshAgent != null) _navMeshAgent.enabled = false;
                SetLayerRecursiveSafe(_caughtLayer);
            }

            base.OnSuctionEnd(captured);
            if (captured)
            {
                // Assumes the animator exists on captured NPCs; unlike the NavMeshAgent and the
                // behavior agent it is not null-checked.
                if (_behaviorAgent != null) _behaviorAgent.SetVariableValue<bool>(IsCaughtVarName, true);
                _animator.SetTrigger(FloatingTriggerHash);
            }
        }

        /// <summary>
        /// Same sequence as the one-argument overload, with weaponRange passed through to the base.
        /// </summary>
        public override void OnSuctionEnd(bool captured, float weaponRange)
        {
            if (captured)
            {
                if (_navMeshAgent != null) _navMeshAgent.enabled = false;
                SetLayerRecursiveSafe(_caughtLayer);
            }

            base.OnSuctionEnd(captured, weaponRange);
            if (captured)
            {
                if (_behaviorAgent != null) _behaviorAgent.SetVariableValue<bool>(IsCaughtVarName, true);
                _animator.SetTrigger(FloatingTriggerHash);
            }
        }

        /// <summary>
        /// Undoes a capture: the base runs first, then IsCaught is cleared, the agent re-enabled
        /// and the Gatherable layer restored.
        /// </summary>
        public override void UpdateInitialTransform()
        {
            base.UpdateInitialTransform();
            if (_behaviorAgent != null) _behaviorAgent.SetVariableValue<bool>(IsCaughtVarName, false);
            if (_navMeshAgent != null) _navMeshAgent.enabled = true;
            SetLayerRecursiveSafe(_gatherableLayer);
        }

        public override void ResetState()
        {
            // The layer is restored before the base reset runs, the reverse of the order in
            // UpdateInitialTransform.
            SetLayerRecursiveSafe(_gatherableLayer);
            base.ResetState();
        }

        void SetLayerRecursiveSafe(int layer)
        {
            if (layer < 0) return;
            SetLayerRecursive(gameObject, layer);
        }

        /// <summary>
        /// Recurses depth-first over every descendant; childCount includes inactive children, so
        /// they change layer too.
        /// </summary>
        static void SetLayerRecursive(GameObject root, int layer)
        {
            root.layer = layer;
            var t = root.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                SetLayerRecursive(t.GetChild(i).gameObject, layer);
            }
        }
        #endregion
    }
}
