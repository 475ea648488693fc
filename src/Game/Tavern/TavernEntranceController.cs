/*
 * Teleports anything tagged as player or NPC that enters this object's trigger collider to a
 * configured interior point, then raises an event. On Start it checks whether a collider on the
 * same object is a trigger, and it only logs a warning if not. OnTriggerEnter filters by tag on
 * the hit collider or its hierarchy root, then moves the root. OnPlayerEnteredTavern is raised
 * only when a teleport point is assigned. The static Teleport helper chooses how to move the root
 * based on the movement component it finds.
 */
using UnityEngine;
using System;

namespace Game.Tavern
{
    /// <summary>
    /// Контроллер входа в таверну.
    /// Обрабатывает события входа игрока и телепортацию внутрь таверны.
    /// </summary>
    public class TavernEntranceController : MonoBehaviour
    {
        [Header("Настройки телепортации")]
        [Tooltip("Точка телепортации внутри таверны (куда телепортируется персонаж)")]
        public Transform interiorTeleportPoint;

        [Header("Настройки триггера")]
        [Tooltip("Тег игрока для определения входа")]
        [SerializeField] private string playerTag = "Player";

        [Tooltip("Тег NPC для определения входа")]
        [SerializeField] private string npcTag = "NPC";

        /// <summary>Событие срабатывает когда игрок входит в таверну.</summary>
        public event Action OnPlayerEnteredTavern;

        [Header("Настройки маркера")]
        [Tooltip("Позиция для показа маркера входа в таверну")]
        [SerializeField] public Transform markerPosition;

        private Collider entranceCollider;

        /// <summary>
        /// Checks both the collider's own transform and its hierarchy root, so a child collider
        /// still matches when only the root carries the tag.
        /// </summary>
        private bool IsPlayerOrNpc(Collider other)
        {
            Transform otherTransform = other.transform;
            Transform root = otherTransform.root;
            return otherTransform.CompareTag(playerTag)
                || root.CompareTag(playerTag)
                || otherTransform.CompareTag(npcTag)
                || root.CompareTag(npcTag);
        }

        /// <summary>
        /// The order of checks matters: a CharacterController is handled first, then a Rigidbody,
        /// and only then the bare transform.
        /// </summary>
        private static void Teleport(Transform target, Vector3 position)
        {
            if (target == null) return;

            CharacterController cc = target.GetComponent<CharacterController>();
            if (cc != null)
            {
                // The controller is disabled while moving, because an enabled CharacterController
                // keeps its own position and would override the direct transform write.
                // SyncTransforms pushes the new position to physics before the controller is
                // re-enabled.
                cc.enabled = false;
                target.position = position;
                Physics.SyncTransforms();
                cc.enabled = true;
                return;
            }

            Rigidbody rb = target.GetComponent<Rigidbody>();
            if (rb != null)
            {
                // Sets the Rigidbody position and clears both velocities, so the body does not
                // carry its momentum from the doorway into the interior.
                rb.position = position;
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                Physics.SyncTransforms();
                return;
            }

            target.position = position;
            Physics.SyncTransforms();
        }

        private void Start()
        {
            entranceCollider = GetComponent<Collider>();
            if (entranceCollider != null && !entranceCollider.isTrigger)
            {
                Debug.LogWarning(
                    $"[{name}] Коллайдер должен быть триггером (Is Trigger = true)",
                    this);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!IsPlayerOrNpc(other)) return;

            // The event is raised for any matching tag, NPCs included, and only after the teleport
            // call.
            if (interiorTeleportPoint != null)
            {
                // The root is moved rather than the collider's own object, so the whole character
                // travels even when a child collider triggered the entry.
                Teleport(other.transform.root, interiorTeleportPoint.position);
                OnPlayerEnteredTavern?.Invoke();
            }
            else
            {
                Debug.LogWarning(
                    $"[{name}] Точка телепортации внутри таверны не назначена!",
                    this);
            }
        }
    }
}
