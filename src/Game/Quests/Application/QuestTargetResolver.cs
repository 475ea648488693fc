/*
 * Finds a world position for a quest objective's target, for a waypoint. Kill objectives name a
 * weapon currency, which is first mapped to a weapon uid; other objective types use the target id
 * directly. Both paths end in a scan of live scene objects for an interactable whose mapped uid
 * matches. Null means no position was found.
 */
using Db.Currencies;
using Db.Quests;
using Db.Weapons;
using UnityEngine;
using Core.IdMapping;
using Game.Core.Uids;
using Game.Currency;
using Game.Interactables;

namespace Game.Quests.Application
{
    /// <summary>
    /// Разрешает позицию цели квеста для отображения waypoint
    /// </summary>
    public class QuestTargetResolver : IQuestTargetResolver
    {
        private readonly ICurrenciesBase _currenciesBase;
        private readonly IWeaponsBase _weaponsBase;

        public QuestTargetResolver(
            ICurrenciesBase currenciesBase,
            IWeaponsBase weaponsBase)
        {
            _currenciesBase = currenciesBase;
            _weaponsBase = weaponsBase;
        }

        public Vector3? ResolveTargetPosition(Uid targetId, ObjectiveType type)
        {
            // The Kill target must be a Weapon-type currency that has a weapon. If either base is
            // null or a lookup fails, null is returned and the generic search is not tried.
            if (type == ObjectiveType.Kill)
            {
                // Враг: ищем currency типа Weapon, который является целью kill, затем находим оружие и его холдер
                if (_currenciesBase != null
                    && _currenciesBase.TryGetCurrency(targetId, out var currencyData)
                    && currencyData.type == ECurrencyType.Weapon
                    && _weaponsBase != null
                    && _weaponsBase.TryGetWeaponByCurrency(targetId, 1, out var weaponUid))
                {
                    return ResolveInteractablePositionByUid(weaponUid);
                }

                return null;
            }

            // Обычный поиск по interactable ID
            return ResolveInteractablePositionByUid(targetId);
        }

        private static Vector3? ResolveInteractablePositionByUid(Uid targetUid)
        {
            // Scans every active MonoBehaviour on each call, and the first interactable whose Uid
            // maps to the target wins.
            var monoBehaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (var mb in monoBehaviours)
            {
                if (mb is IInteractable interactable
                    && UidMappingService.GetOrCreateUid(interactable.Uid) == targetUid)
                {
                    return interactable.Position;
                }
            }

            return null;
        }
    }
}
