/*
 * Owns the equipped weapon and drives firing from the left mouse button each frame. Initialize
 * subscribes to the equip and vacuum-block signals and builds the shared WeaponContext, so it must
 * run before any EquipWeaponSignal is handled. Equip retires the previous weapon, creates the new
 * one through WeaponFactory, registers it for ticking when it implements ITickable, and activates
 * only the view whose Uid matches. Tick stops firing while a blocking UI window is open, refuses
 * to start while a vacuum block flag is set, and clears those flags on button release.
 */
using System.Collections.Generic;
using Game.Characters.Interfaces;
using Game.Currency;
using Game.Inventory.Abstractions;
using Game.Services;
using Game.Weapons.Signals;
using Game.Core.Uids;
using Game.Weapons.Views;
using UnityEngine;
using Zenject;
using IInventoryRepository = Game.Inventory.Abstractions.IInventoryRepository;

namespace Game.Weapons.Core
{
    public sealed class WeaponController : IInitializable, ITickable
    {
        private readonly Db.Weapons.IWeaponsBase _weaponsDb;
        private readonly List<IWeaponView> _weaponViews;
        private readonly IPlayer _player;
        private readonly SignalBus _signalBus;
        private readonly ResidentsRegistry _residents;
        private readonly ICurrencyService _currency;
        private readonly Db.Gatherable.IGatherableBase _gatherableDb;
        private readonly IInventoryRepository _inventoryRepo;
        private readonly Db.Containers.IContainersBase _containersDb;
        private readonly Buffs.BuffSystem _buffs;
        /// <summary>
        /// Weapons are created with new in WeaponFactory, so ticking ones are added to and removed
        /// from this manager by hand.
        /// </summary>
        private readonly TickableManager _tickableManager;
        private readonly IUiBlockingWindowsService _uiBlockingWindowsService;

        private WeaponContext _context;
        private IWeapon _current;
        private Uid _currentUid;
        private int _currentLevel;
        private bool _isFiring;
        /// <summary>
        /// These block flags are set by vacuum signals. They stop a press from starting fire and
        /// are cleared on mouse release; the busy flag is also cleared by its release signal.
        /// </summary>
        private bool _vacuumNoSpaceBlocked;
        private bool _vacuumBusyBlocked;

        public WeaponController(
            Db.Weapons.IWeaponsBase weaponsDb,
            List<IWeaponView> weaponViews,
            IPlayer player,
            SignalBus signalBus,
            ICurrencyService currency,
            IInventoryRepository inventoryRepo,
            Db.Containers.IContainersBase containersDb,
            [InjectOptional] Db.Gatherable.IGatherableBase gatherableDb,
            Buffs.BuffSystem buffs,
            TickableManager tickableManager,
            IUiBlockingWindowsService uiBlockingWindowsService)
        {
            _weaponsDb = weaponsDb;
            _weaponViews = weaponViews;
            _player = player;
            _signalBus = signalBus;
            _currency = currency;
            _inventoryRepo = inventoryRepo;
            _containersDb = containersDb;
            // gatherableDb is an optional injection, so WeaponContext.GatherableDb may be null.
            _gatherableDb = gatherableDb;
            _buffs = buffs;
            _tickableManager = tickableManager;
            _uiBlockingWindowsService = uiBlockingWindowsService;
        }

        public bool HasWeapon => _current != null;
        public IWeapon Current => _current;
        public Uid CurrentWeaponUid => _currentUid;

        public void Initialize()
        {
            _signalBus.Subscribe<EquipWeaponSignal>(Equip);
            _signalBus.Subscribe<VacuumContainerHasNoSpaceSignal>(OnVacuumContainerHasNoSpace);
            _signalBus.Subscribe<VacuumWeaponBusySignal>(OnVacuumWeaponBusy);
            _signalBus.Subscribe<VacuumWeaponBusyReleasedSignal>(OnVacuumWeaponBusyReleased);

            Transform defaultMuzzle = null;
            IWeaponView defaultView = null;
            if (_weaponViews != null && _weaponViews.Count > 0)
            {
                // The first view supplies the default view and muzzle until an equip matches a
                // view.
                defaultView = _weaponViews[0];
                defaultMuzzle = defaultView.Muzzle;
            }

            // DefaultTargetsMask has only bit 12 set (value 4096), which selects layer index 12.
            _context = new WeaponContext
            {
                WeaponsDb = _weaponsDb,
                Muzzle = defaultMuzzle,
                Player = _player,
                Signals = _signalBus,
                Currency = _currency,
                GatherableDb = _gatherableDb,
                InventoryRepo = _inventoryRepo,
                ContainersDb = _containersDb,
                Buffs = _buffs,
                DefaultTargetsMask = 1 << 12,
                MeleeTargetsMask = LayerMask.GetMask("MeleeAttackable"),
                CurrentView = defaultView
            };

            // GetMask returns 0 when no layer named MeleeAttackable exists, and melee targeting
            // then falls back to the default mask.
            if (_context.MeleeTargetsMask == 0)
            {
                _context.MeleeTargetsMask = _context.DefaultTargetsMask;
            }
        }

        private void OnVacuumContainerHasNoSpace(VacuumContainerHasNoSpaceSignal _)
        {
            // The no-space flag stays set through later presses until the button is released.
            _vacuumNoSpaceBlocked = true;
            StopFire();
        }

        private void OnVacuumWeaponBusy(VacuumWeaponBusySignal _)
        {
            _vacuumBusyBlocked = true;
            StopFire();
        }

        private void OnVacuumWeaponBusyReleased(VacuumWeaponBusyReleasedSignal _)
        {
            // Only the busy flag is cleared here; the no-space flag waits for a mouse release.
            _vacuumBusyBlocked = false;
        }

        private void Equip(EquipWeaponSignal signal)
        {
            var id = signal.Id;
            var level = signal.Level;

            // Dispose eski silahı
            if (_current != null)
            {
                // The old weapon is removed from the TickableManager before Unequip so it stops
                // receiving Tick.
                if (_current is ITickable tickable)
                {
                    _tickableManager.Remove(tickable);
                }
                _current.Unequip();
            }

            // Yeni silahı oluştur ve ekipman yap
            var newWeapon = WeaponFactory.Create(_context, id, level);
            // Equip receives the context before the view loop below runs, so at this point Muzzle
            // and CurrentView still belong to the previous view.
            newWeapon.Equip(_context, id, level);
            _current = newWeapon;
            _currentUid = id;
            _currentLevel = level;

            if (_current is ITickable newTickable)
            {
                _tickableManager.Add(newTickable);
            }

            // View'ları güncelle
            IWeaponView activeView = null;
            if (_weaponViews != null)
            {
                for (int i = 0; i < _weaponViews.Count; i++)
                {
                    // Views are matched by Uid. With no match every view is hidden, and the
                    // context keeps its previous view and muzzle.
                    bool active = _weaponViews[i].Uid.Equals(id);
                    _weaponViews[i].SetActive(active);
                    if (active) activeView = _weaponViews[i];
                }
            }

            if (activeView != null)
            {
                _context.CurrentView = activeView;
                _context.Muzzle = activeView.Muzzle;
            }
        }

        public void Unequip()
        {
            if (_current == null) return;

            if (_current is ITickable tickable)
            {
                _tickableManager.Remove(tickable);
            }

            _current.Unequip();
            _current = null;
            _currentUid = Uid.Empty;

            if (_weaponViews != null)
            {
                for (int i = 0; i < _weaponViews.Count; i++)
                {
                    _weaponViews[i].SetActive(false);
                }
            }

            // Unequip does not restore the Initialize defaults; both values stay null until the
            // next equip finds a matching view.
            _context.CurrentView = null;
            _context.Muzzle = null;
        }

        private void StartFire()
        {
            if (_current == null) return;
            _isFiring = true;
            _current.StartFire();
        }

        private void StopFire()
        {
            if (_current == null) return;
            _current.StopFire();
            _isFiring = false;
        }

        public void Tick()
        {
             // Input is read only while a weapon is equipped.
             if (_current == null) return;

             // Block input if any UI window is open
             if (_uiBlockingWindowsService.IsAnyBlockingWindowOpen())
             {
                 // Returning here also skips the release check below. A button released while a
                 // window is open therefore leaves the block flags set until the next release.
                 if (_isFiring)
                 {
                     StopFire();
                 }
                 return;
             }

             // GetMouseButtonDown is true only on the press frame, so once a block flag clears, a
             // new press is needed to start firing.
             if (Input.GetMouseButtonDown(0)) // Mouse Left Button
             {
                 // Check if any blocking flags are active
                 if (_vacuumNoSpaceBlocked || _vacuumBusyBlocked)
                 {
                     return;
                 }
                 
                 // This guard prevents a second StartFire while the weapon is already firing.
                 if (!_isFiring)
                 {
                     StartFire();
                 }
             }

             if (Input.GetMouseButtonUp(0)) // Mouse Left Button
             {
                 // Always reset blocked flags when input is released
                 _vacuumNoSpaceBlocked = false;
                 _vacuumBusyBlocked = false;
                 
                 if (_isFiring)
                 {
                     StopFire();
                 }
             }
        }
    }
}
