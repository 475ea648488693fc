/*
 * Picks up a weapon. After the source's interaction succeeds, it credits the weapon's currency to
 * the character, fires a signal to equip the weapon at stage 1, and records a scene-placed pickup
 * as removed so that it does not return on reload.
 */
using System.Threading.Tasks;
using Core.IdMapping;
using Db.Weapons;
using Game.Characters.Interfaces;
using Game.Core.Uids;
using Game.Currency;
using Game.Interactables.Data;
using Game.Placeables;
using Game.Weapons.Signals;
using UnityEngine;
using Zenject;

namespace Game.Interactables.Handlers
{
    /// <summary>
    /// Обработчик взаимодействий с оружием (подбор оружия)
    /// </summary>
    public class WeaponInteractionHandler : IInteractionHandler
    {
        private readonly SignalBus _signalBus;
        private readonly IWeaponsBase _weaponsBase;
        private readonly ICurrencyService _currencyService;
        private readonly PlaceablesPersistenceService _placeablesPersistenceService;
        
        public WeaponInteractionHandler(
            SignalBus signalBus, 
            IWeaponsBase weaponsBase,
            ICurrencyService currencyService,
            PlaceablesPersistenceService placeablesPersistenceService)
        {
            _signalBus = signalBus;
            _weaponsBase = weaponsBase;
            _currencyService = currencyService;
            _placeablesPersistenceService = placeablesPersistenceService;
        }

        public EInteractableType HandledType => EInteractableType.Weapon;

        public async Task<bool> HandleInteraction(InteractionData interactionData, ICharacter character, IInteractable source)
        {
            Debug.Log($"[{nameof(WeaponInteractionHandler)}] Подбираю оружие: {interactionData.Name}");
            
            // An Empty Uid ends the call with false before the source's interaction runs, so
            // nothing changes.
            var weaponUid = UidMappingService.GetOrCreateUid(interactionData.Id);
            if (weaponUid == Uid.Empty)
            {
                Debug.Log($"[{nameof(WeaponInteractionHandler)}] weaponUid почему-то Empty: {interactionData.Name}");
                return false;
            }

            // On failure nothing is granted and the pickup is not recorded as scene-removed, so
            // the object stays and comes back on reload.
            if (!await source.Interact(character))
                return false;
            
            // Сначала добавляем в инвентарь, чтобы показывалось в UI
            int stage = 1;
            // Stage is fixed at 1 for both this lookup and the equip signal below.
            WeaponVo weaponData = _weaponsBase.GetWeapon(weaponUid, stage);
            
            // Currency is granted only when the stage-1 record has a non-empty id and a non-empty
            // currency id; otherwise only a warning is logged, and the equip signal still fires.
            if (weaponData.id != Uid.Empty && weaponData.currencyId != Uid.Empty)
            {
                var characterUid = character.Uid;
                var currencyAmount = new CurrencyAmount(weaponData.currencyId, 1);
                _currencyService.Add(characterUid, currencyAmount);
            }
            else
            {
                Debug.LogWarning($"[{nameof(WeaponInteractionHandler)}] Не удалось найти валюту для оружия {interactionData.Name} ({weaponUid}).");
            }
            
            // Firing the signal to equip the weapon
            _signalBus.Fire(new EquipWeaponSignal(weaponUid, stage));

            // Recording the removal needs a scene object. The PlaceableView is searched on the
            // source and its parents first, then among its children including inactive ones, and
            // only a scene-placed view is marked removed.
            if (source is Component sourceComponent)
            {
                var placeable = sourceComponent.GetComponentInParent<PlaceableView>() ?? sourceComponent.GetComponentInChildren<PlaceableView>(true);
                if (placeable != null && placeable.IsScenePlaced)
                    _placeablesPersistenceService.MarkSceneRemoved(placeable.PersistentId);
            }

            // True means the source interacted successfully; it does not mean that currency was
            // granted.
            return true;
        }
    }
}
