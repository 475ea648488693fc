/*
 * View-side contract for a resident. It exposes AI data, the animator, navigation and behavior
 * graph agents, the name, Uid and GameObject, and it receives capture, look, suction progress,
 * shelter and visibility calls.
 */
using Db.AI.Residents;
using Game.Characters.Interfaces;
using Game.Core.Uids;
using Unity.Behavior;
using UnityEngine;
using UnityEngine.AI;

namespace Game.Characters.Resident
{
    public interface IResidentView
    {
        AResidentAIData Data { get; }
        Animator Animator { get; }
        NavMeshAgent NavMeshAgent { get; }
        BehaviorGraphAgent BehaviorAgent { get; }
        string Name { get; }
        Uid Uid { get; }
        GameObject Go { get; }

        void OnCapture(Transform muzzle);
        Transform GetTransform();
        void LookAt(Vector3 direction);
        /// <summary>
        /// Receives the current and required suction time along with the IPlayer involved.
        /// </summary>
        void UpdateSuctionTime(float current, float required, IPlayer target);
        void ResetSuctionBar();
        void JumpInShelterPoint(Transform point);
        void SetVisibilityTo(bool valueValue);
    }
}
