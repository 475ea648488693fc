/*
 * Handles a teleport station in four steps: it uses the interaction's Id to find a teleport entry
 * in TeleportData, resolves that entry's target point ids to scene points through
 * TeleportPointsRegistry, picks one point at random, and moves the character there with
 * TeleportService. Failures in the lookup and teleport steps, including exceptions thrown there,
 * are logged and reported as false.
 */
using System.Threading.Tasks;
using Db.Stations;
using Db.Teleport;
using Game.Characters.Interfaces;
using Game.Interactables.Data;
using Game.Interactables.Teleport;
using Game.Stations;
using Game.Teleport;
using UnityEngine;

namespace Game.Interactables.Handlers.StationTypes
{
    /// <summary>
    /// Обработчик станции телепорта: перемещает персонажа в одну из точек назначения.
    /// </summary>
    public class TeleportStationHandler : IStationTypeHandler
    {
        private readonly TeleportData _teleportData;
        private readonly TeleportService _teleportService;

        public EStationType HandledStationType => EStationType.Teleport;

        public TeleportStationHandler(TeleportData teleportData, TeleportService teleportService)
        {
            _teleportData = teleportData;
            _teleportService = teleportService;
        }

        public async Task<bool> Handle(InteractionData interactionData, ICharacter character, IStation station)
        {
            Debug.Log($"[{nameof(TeleportStationHandler)}] Телепортирую {character.Type}");
            try
            {
                if (_teleportData == null)
                {
                    Debug.LogWarning("[TeleportStationHandler] Не внедрён TeleportData");
                    return false;
                }

                // The interaction id doubles as the teleport's key in TeleportData.
                var teleportId = interactionData.Id;
                if (!_teleportData.TryGetTeleportData(teleportId, out var teleport))
                {
                    Debug.LogWarning("[TeleportStationHandler] Не найден телепорт с id '" + teleportId + "' в TeleportData");
                    return false;
                }

                var candidates = TeleportPointsRegistry.ResolveCandidates(teleport.targetPointIds);
                if (candidates == null || candidates.Length == 0)
                {
                    Debug.LogWarning("[TeleportStationHandler] Для телепорта '" + teleportId + "' не заданы валидные точки назначения");
                    return false;
                }

                // Random.Range with int arguments excludes the maximum, so with 3 candidates the
                // index is 0, 1 or 2.
                var index = candidates.Length == 1 ? 0 : Random.Range(0, candidates.Length);
                // Each candidate is expected to carry a TeleportPoint component, whose PointId is
                // passed to TeleportService.
                var targetPointId = candidates[index].GetComponent<TeleportPoint>().PointId;
                if (!_teleportService.TryTeleport(character, targetPointId, false))
                {
                    Debug.LogWarning($"[{nameof(TeleportStationHandler)}] Не удалось телепортировать '{character.Type}' в '{targetPointId}'");
                    return false;
                }

                // Yielding makes the true result arrive asynchronously, after the teleport call
                // has already finished.
                await Task.Yield();
                return true;
            }
            catch (System.Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                Debug.LogError("[TeleportStationHandler] Ошибка телепортации: " + ex.Message);
                return false;
            }
        }
    }
}
