/*
 * When a collider tagged as player or NPC leaves this trigger, moves that object's hierarchy root
 * to entranceTeleportPoint and raises OnPlayerExitedTavern. The tag check does not tell players
 * from NPCs, so an NPC leaving also raises the event. Teleport picks how to move by component: a
 * CharacterController is disabled around the move, a Rigidbody gets its position set and its
 * velocities zeroed, and anything else has its transform set directly. Each path then calls
 * Physics.SyncTransforms. With no teleport point assigned, an exit only logs a warning.
 */
using System;
using UnityEngine;

namespace Game.Tavern
{
    /// <summary>
    /// Триггер выхода из таверны с системой телепортации
    /// </summary>
    public class TavernExitTrigger : MonoBehaviour
    {
        [Header("Настройки триггера")]
        [Tooltip("Тег игрока для определения выхода")]
        [SerializeField] private string playerTag = "Player";

        [Tooltip("Тег NPC для определения выхода")]
        [SerializeField] private string npcTag = "NPC";

        [Header("Настройки телепортации")]
        [Tooltip("Точка телепортации ко входу таверны (куда телепортируется персонаж при выходе)")]
        public Transform entranceTeleportPoint;

        [Header("Настройки маркера")]
        [Tooltip("Позиция для показа маркера выхода из таверны")]
        [SerializeField] public Transform markerPosition;

        private Collider triggerCollider;
        public event Action OnPlayerExitedTavern;

        /// <summary>
        /// Checks both the collider's own object and its root, so a tagged root with untagged child
        /// colliders still counts.
        /// </summary>
        private bool IsPlayerOrNpc(Collider other)
        {
            Transform otherTransform = other.transform;
            Transform rootTransform = otherTransform.root;

            return otherTransform.CompareTag(playerTag) ||
                   rootTransform.CompareTag(playerTag) ||
                   otherTransform.CompareTag(npcTag) ||
                   rootTransform.CompareTag(npcTag);
        }

        private static void Teleport(Transform target, Vector3 position)
        {
            if (target == null)
            {
                return;
            }

            var characterController = target.GetComponent<CharacterController>();
            if (characterController != null)
            {
                // A CharacterController overrides direct position changes while enabled, so it is
                // switched off for the move, and SyncTransforms updates physics before it is
                // switched back on.
                characterController.enabled = false;
                target.position = position;
                Physics.SyncTransforms();
                characterController.enabled = true;
                return;
            }

            var rigidBody = target.GetComponent<Rigidbody>();
            if (rigidBody != null)
            {
                rigidBody.position = position;
                // Velocities are zeroed so the body does not keep moving from its pre-teleport
                // speed after arriving.
                rigidBody.linearVelocity = Vector3.zero;
                rigidBody.angularVelocity = Vector3.zero;
                Physics.SyncTransforms();
                return;
            }

            target.position = position;
            Physics.SyncTransforms();
        }

        private void Awake()
        {
            triggerCollider = GetComponent<Collider>();

            // Only a warning is logged; OnTriggerExit is called only when the collider is a
            // trigger.
            if (triggerCollider != null && !triggerCollider.isTrigger)
            {
                Debug.LogWarning($"[{name}] Коллайдер должен быть триггером (Is Trigger = true)", this);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!IsPlayerOrNpc(other))
                return;

            if (entranceTeleportPoint != null)
            {
                // The root is moved, matching the root tag check in IsPlayerOrNpc, so the whole
                // character moves rather than just one child collider.
                Teleport(other.transform.root, entranceTeleportPoint.position);
                OnPlayerExitedTavern?.Invoke();
            }
            else
            {
                Debug.LogWarning($"[{name}] Точка телепортации ко входу таверны не назначена!", this);
            }
        }
    }
}
