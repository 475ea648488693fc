/*
 * Moves a target transform to the position and rotation of a registered teleport point. One
 * overload takes a character directly; the other takes a TeleportRequestSignal and finds its
 * target through TeleportTargetResolver. Both look up the destination in TeleportPointsRegistry
 * and return false, moving nothing, when the target or the destination is missing.
 * ApplyTeleportTransform chooses how to move the object based on its enabled movement component.
 */
using Db.Teleport;
using Game.Characters.Interfaces;
using Game.Interactables.Teleport;
using Game.Teleport.Signals;
using UnityEngine;
using UnityEngine.AI;

namespace Game.Teleport
{
    public class TeleportService
    {
        private readonly TeleportTargetResolver _targetResolver;

        public TeleportService(TeleportTargetResolver targetResolver)
        {
            _targetResolver = targetResolver;
        }

        /// <summary>
        /// Returns false for a null character, an unresolved destination, or a character without a
        /// GameObject, and logs nothing on any of these paths.
        /// </summary>
        public bool TryTeleport(ICharacter character, ETeleportLocationId destination, bool persistAfterTeleport = true)
        {
            if (character == null)
            {
                return false;
            }

            if (!TryResolveDestination(destination, out Transform destinationTransform))
            {
                return false;
            }

            Transform target = character.Go != null ? character.Go.transform : null;
            if (target == null)
            {
                return false;
            }

            ApplyTeleportTransform(target, destinationTransform);
            return true;
        }

        /// <summary>
        /// Unlike the character overload, this one logs a warning for each failure case before
        /// returning false.
        /// </summary>
        public bool TryTeleport(TeleportRequestSignal request)
        {
            if (!_targetResolver.TryResolveTargetTransform(request, out Transform target))
            {
                Debug.LogWarning($"[{nameof(TeleportService)}] Цель телепорта не найдена. kind={request.TargetKind}");
                return false;
            }

            if (!TryResolveDestination(request.Destination, out Transform destinationTransform))
            {
                Debug.LogWarning($"[{nameof(TeleportService)}] Точка телепорта не найдена: {request.Destination}");
                return false;
            }

            ApplyTeleportTransform(target, destinationTransform);
            return true;
        }

        private static void ApplyTeleportTransform(Transform target, Transform destinationTransform)
        {
            Vector3 destinationPosition = destinationTransform.position;
            Quaternion destinationRotation = destinationTransform.rotation;

            // An enabled NavMeshAgent is moved with Warp, which relocates the agent on the navmesh
            // instead of writing a position the agent would keep simulating from. Only the
            // rotation is set directly on the transform.
            if (target.TryGetComponent<NavMeshAgent>(out var agent) && agent.enabled)
            {
                agent.Warp(destinationPosition);
                target.rotation = destinationRotation;
                return;
            }

            if (target.TryGetComponent<CharacterController>(out var controller) && controller.enabled)
            {
                // An enabled controller is switched off around the move because it would otherwise
                // keep its stored position. A controller that is already disabled falls through to
                // the plain transform write at the end.
                controller.enabled = false;
                target.SetPositionAndRotation(destinationPosition, destinationRotation);
                controller.enabled = true;
                return;
            }

            target.SetPositionAndRotation(destinationPosition, destinationRotation);
        }

        /// <summary>
        /// None counts as no destination. When several points share an id, the first candidate from
        /// the registry is used, and a null first entry makes the lookup fail.
        /// </summary>
        private static bool TryResolveDestination(ETeleportLocationId destinationId, out Transform destinationTransform)
        {
            destinationTransform = null;
            if (destinationId == ETeleportLocationId.None)
            {
                return false;
            }

            Transform[] candidates = TeleportPointsRegistry.ResolveCandidates(new[] { destinationId });
            if (candidates == null || candidates.Length == 0)
            {
                return false;
            }

            destinationTransform = candidates[0];
            return destinationTransform != null;
        }
    }
}
