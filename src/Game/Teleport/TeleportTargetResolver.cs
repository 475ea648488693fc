using Game.Characters;
using Game.Core.Uids;
using Game.Interactables.Impls;
using Game.Placeables;
using Game.Teleport.Signals;
using UnityEngine;

namespace Game.Teleport
{
    /// <summary>
    /// Resolves a teleport target by identity: player, character Uid, runtime Uid or persistent scene id.
    /// </summary>
    public class TeleportTargetResolver
    {
        private readonly Characters.Player.PlayerController _playerController;

        public TeleportTargetResolver(Characters.Player.PlayerController playerController)
        {
            _playerController = playerController;
        }

        public bool TryResolveTargetTransform(TeleportRequestSignal request, out Transform target)
        {
            target = null;

            switch (request.TargetKind)
            {
                case TeleportTargetKind.Player:
                    target = _playerController?.Go?.transform;
                    return target != null;

                case TeleportTargetKind.Uid:
                    return TryResolveCharacterByUid(request.TargetUid, out target);

                case TeleportTargetKind.PersistentSceneId:
                    return TryResolveByPersistentSceneId(request.PersistentSceneId, out target);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Characters are searched first and interactables after, so a character with the same Uid
        /// takes precedence. Each call scans the whole scene, inactive objects included.
        /// </summary>
        private static bool TryResolveCharacterByUid(Uid targetUid, out Transform target)
        {
            target = null;
            if (targetUid == Uid.Empty)
            {
                return false;
            }

            ACharacterView[] characters = UnityEngine.Object.FindObjectsByType<ACharacterView>(
                FindObjectsInactive.Include,
                FindObjectsSortMode.None);
            // Сначала ищем обычных персонажей по их идентификатору Uid.
            foreach (ACharacterView character in characters)
            {
                // Пропускаем пустые ссылки.
                if (character == null)
                {
                    continue;
                }

                // Если Uid совпадает с запрошенным, нашли искомого персонажа.
                if (character.Uid == targetUid)
                {
                    // Возвращаем трансформ найденного персонажа как итоговую цель телепортации.
                    target = character.transform;
                    return true;
                }
            }

            // Если обычный персонаж не найден, пробуем найти интерактивные объекты
            // с привязкой по строковому uid через общий маппинг Uid.
            ABaseInteractable[] interactables = UnityEngine.Object.FindObjectsByType<ABaseInteractable>(
                FindObjectsInactive.Include,
                FindObjectsSortMode.None);

            // Проходим по интерактивным объектам сцены.
            foreach (ABaseInteractable interactable in interactables)
            {
                // Пропускаем пустые ссылки и объекты, у которых не задан строковый идентификатор.
                if (interactable == null || string.IsNullOrWhiteSpace(interactable.Uid))
                {
                    continue;
                }

                // Преобразуем строковый uid интерактива в наш типизированный Uid и сравниваем
                // с тем Uid, который пришел в сигнале телепортации.
                if (global::Core.IdMapping.UidMappingService.GetOrCreateUid(interactable.Uid) == targetUid)
                {
                    // Если совпало, считаем интерактивный объект целью телепортации.
                    target = interactable.transform;
                    return true;
                }
            }

            return false;
        }

        private static bool TryResolveByPersistentSceneId(string persistentSceneId, out Transform target)
        {
            target = null;
            if (string.IsNullOrWhiteSpace(persistentSceneId))
            {
                return false;
            }

            PlaceableView[] placeables = UnityEngine.Object.FindObjectsByType<PlaceableView>(
                FindObjectsInactive.Include,
                FindObjectsSortMode.None);
            foreach (PlaceableView placeable in placeables)
            {
                if (placeable == null)
                {
                    continue;
                }

                // The persistent id counts only for scene-placed placeables, while a runtime
                // instance id matches regardless.
                if (placeable.IsScenePlaced && string.Equals(placeable.PersistentId, persistentSceneId))
                {
                    target = placeable.transform;
                    return true;
                }

                if (!string.IsNullOrEmpty(placeable.RuntimeInstanceId) &&
                    string.Equals(placeable.RuntimeInstanceId, persistentSceneId))
                {
                    target = placeable.transform;
                    return true;
                }
            }

            // TeleportableObjectId is consulted only when no placeable matched.
            TeleportableObjectId[] objects = UnityEngine.Object.FindObjectsByType<TeleportableObjectId>(
                FindObjectsInactive.Include,
                FindObjectsSortMode.None);
            foreach (TeleportableObjectId component in objects)
            {
                if (component == null)
                {
                    continue;
                }

                if (string.Equals(component.PersistentSceneId, persistentSceneId))
                {
                    target = component.transform;
                    return true;
                }
            }

            return false;
        }
    }
}
