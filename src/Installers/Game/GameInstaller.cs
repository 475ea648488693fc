/*
 * Registers the scene's game-level dependencies with the Zenject container: services, UI
 * controllers and their scene views, the player and resident characters, weapons, interaction
 * handlers and signals. InstallBindings calls the grouped Bind helpers, which only record
 * bindings. Instances are built later, when something resolves them, or at the end of installation
 * for bindings marked NonLazy. Plain classes are constructed by the container as shared
 * singletons, while views are existing scene components looked up with FromComponentsInHierarchy.
 * Resident characters are the exception: one controller is created for each view found in the
 * scene.
 */
using Core.FPC;
using Core.Utils.Debugs;
using Game;
using Game.AI;
using Game.Buffs;
using Game.Currency.Impls;
using Game.Inventory.Application;
using Game.Inventory.Debug;
using Game.Inventory.Signals;
using Game.UI;
using Game.UI.Quests;
using Game.UI.OrderMenu;
using Game.UI.MeatRecycling;
using Game.Quests.Signals;
using Game.Characters.Lilith;
using Game.Dishes;
using Game.Tavern;
using Game.Wallets.Impls;
using Game.Characters.Interfaces;
using UnityEngine;
using Zenject;
using Game.Interactables.Managers;
using Game.Interactables.Signals;
using Game.Inventory.Domain;
using Game.Placeables;
using Game.Placeables.Signals;
using Game.Shop.Impls;
using Game.Stations;
using Game.Stations.Signals;
using Game.PlayerHeldItem;
using Game.Teleport;
using Game.Teleport.Signals;
using Game.UI.Dialogs;
using Game.UI.DishMenu;
using Game.UI.Hud;
using Game.UI.PlayersBalance;
using Game.UI.QuitConfirm;
using Game.UI.Shop;
using Game.Interactables.Handlers;
using Game.Interactables.Handlers.StationTypes;
using Game.Characters.Player;
using Game.Characters.Resident.Controllers;
using Game.Characters.Resident.Views;
using Game.Services;
using Game.Services.PlayerInitialization;
using Game.UI.Inventory;
using Game.Weapons.Core;
using Game.Weapons.Signals;
using Game.Weapons.Views;
using System.Linq;
using Game.Characters.Resident;

namespace Installers.Game
{
    public class GameInstaller : MonoInstaller
    {
        private Transform _playerTransform;

        public override void InstallBindings()
        {
            // global:: is required because inside namespace Installers.Game the bare name Game
            // resolves to Installers.Game, not to the root Game namespace. NonLazy builds the
            // manager when installation finishes, even if nothing injects it.
            Container
                .BindInterfacesAndSelfTo<global::Game.GameManager>()
                .AsSingle()
                .NonLazy();

            // Nothing is constructed here: the DebugCommands component already in the scene
            // hierarchy is reused, and AsSingle gives every injection that same component.
            Container
                .Bind<DebugCommands>()
                .FromComponentsInHierarchy()
                .AsSingle();

            // These calls only record bindings, and resolution happens after installation. Their
            // order therefore does not decide whether one group's types can be injected into
            // another's.
            BindWindows();
            BindWeapon();
            BindCharacters();
            BindSignals();
            BindServices();
            BindInteractable();
            
            Container.BindInterfacesAndSelfTo<BuffSystem>().AsSingle();
            
        }

        private void BindInteractable()
        {
            // Each handler is one shared instance, reachable by its concrete type and by every
            // interface it implements.
            Container.BindInterfacesAndSelfTo<CookingStationHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<TeleportStationHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<EntityStateStationHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<OrderStationHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<MeatProcessingStationHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<ShopStationHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<ItemStationHandler>().AsSingle();

            Container.BindInterfacesAndSelfTo<StationInteractionHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<CharacterInteractionHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<TalkInteractionHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<ItemInteractionHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<WeaponInteractionHandler>().AsSingle();

            // InteractionManager is bound by its concrete type only, unlike the handlers above, so
            // none of its interfaces can be resolved from the container. NonLazy creates it and
            // the tick service at startup.
            Container.Bind<InteractionManager>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<StationTickService>().AsSingle().NonLazy();
        }

        private void BindServices()
        {
            Container
                .BindInterfacesAndSelfTo<GameQuitService>()
                .AsSingle();
            
            // NonLazy makes this service exist from startup rather than on first injection.
            Container
                .BindInterfacesAndSelfTo<UiBlockingWindowsService>()
                .AsSingle()
                .NonLazy();

            Container
                .BindInterfacesAndSelfTo<CurrencyService>()
                .AsSingle();
            
            Container
                .BindInterfacesAndSelfTo<WalletService>()
                .AsSingle();

            Container
                .BindInterfacesAndSelfTo<DishPrefabProvider>()
                .AsSingle();

            // Each inventory type is a single instance, so any of the manipulator, the inventory
            // service and the held-item service that depend on InventoryStorage share the same
            // contents.
            Container.BindInterfacesAndSelfTo<InventoryStorage>().AsSingle();
            Container.BindInterfacesAndSelfTo<CurrencyStacker>().AsSingle();
            Container.BindInterfacesAndSelfTo<InventoryManipulator>().AsSingle();
            Container.BindInterfacesAndSelfTo<InventoryService>().AsSingle();
            Container.BindInterfacesAndSelfTo<PlayerHeldItemService>().AsSingle();

            Container.BindInterfacesAndSelfTo<TavernStateService>()
                .AsSingle()
                .NonLazy();

            Container.BindInterfacesAndSelfTo<PlacementModeState>().AsSingle();
            // Passing true makes FindObjectsOfType include inactive zones. Because the binding is
            // AsSingle, the search runs once, on first resolve, and the array is shared. Zones
            // added to the scene afterwards are missing from it, and a scene with no zones yields
            // an empty array.
            Container.Bind<PlaceableZone[]>().FromMethod(_ => GameObject.FindObjectsOfType<PlaceableZone>(true)).AsSingle();
            // NonLazy creates persistence and the placement and delete systems at startup even
            // when nothing injects them.
            Container.BindInterfacesAndSelfTo<PlaceablesPersistenceService>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<PlaceablePlacementSystem>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<PlaceableDeleteSystem>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<ShopService>().AsSingle();
            Container.BindInterfacesAndSelfTo<TeleportTargetResolver>().AsSingle();
            Container.BindInterfacesAndSelfTo<TeleportService>().AsSingle();
            Container.BindInterfacesAndSelfTo<TeleportPersistenceService>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<TeleportSignalHandler>().AsSingle().NonLazy();
            
            Container.BindInterfacesAndSelfTo<PlayerInitializationService>().AsSingle();
            Container.BindInterfacesAndSelfTo<InventoryDebugMenuItems>().AsSingle();
        }

        private void BindSignals()
        {
            // Each signal type must be declared with the container before SignalBus will accept
            // firing or subscribing to it. Otherwise Zenject fails at runtime.
            Container.DeclareSignal<UpdateVacuumContainerCapacitySignal>();
            Container.DeclareSignal<AutoSelectPickedResourceSignal>();
            Container.DeclareSignal<VacuumContainerBarVisibleSignal>();
            Container.DeclareSignal<WalletCurrencyChangedSignal>();
            Container.DeclareSignal<TavernStateChangedSignal>();
            Container.DeclareSignal<DishCookedSignal>();
            Container.DeclareSignal<InteractCompletedSignal>();
            Container.DeclareSignal<OrderDishDeliveredSignal>();
            Container.DeclareSignal<MonsterKilledSignal>();
            Container.DeclareSignal<PlaceablePlacedSignal>();
            Container.DeclareSignal<TeleportRequestSignal>();
        }

        private void BindWindows()
        {
            Container.BindInterfacesAndSelfTo<UiWindowStateService>().AsSingle();
            
            Container.BindInterfacesAndSelfTo<QuestViewModel>().AsSingle();
            Container.BindInterfacesAndSelfTo<QuestJournalController>().AsSingle();
            Container.BindInterfacesAndSelfTo<QuestTrackerController>().AsSingle();
            Container.BindInterfacesAndSelfTo<QuestMarkerController>().AsSingle();
            // BindInterfacesTo registers the input handler under its interfaces only, so it cannot
            // be injected by its concrete type. The same holds for the other input handler
            // bindings below.
            Container.BindInterfacesTo<QuestInputHandler>().AsSingle();

            Container.BindInterfacesAndSelfTo<DialogViewModel>().AsSingle();
            Container.BindInterfacesAndSelfTo<DialogController>().AsSingle();
            Container.BindInterfacesTo<DialogInputHandler>().AsSingle();

            Container.BindInterfacesAndSelfTo<QuitConfirmController>().AsSingle();
            // Views are components already placed in the scene, found rather than created. The
            // controllers bound beside them are constructed by the container.
            Container.Bind<QuitConfirmView>().FromComponentsInHierarchy().AsSingle();

            Container.BindInterfacesAndSelfTo<InventoryController>().AsSingle();
            Container.BindInterfacesAndSelfTo<InventoryFastController>().AsSingle();
            Container.BindInterfacesTo<InventoryInputHandler>().AsSingle();

            Container.BindInterfacesAndSelfTo<MeatRecyclingController>().AsSingle();
            Container.Bind<MeatRecyclingDomain>().AsSingle();
            Container.Bind<MeatRecyclingView>().FromComponentsInHierarchy().AsSingle();

            Container.BindInterfacesAndSelfTo<OrderMenuController>().AsSingle();
            Container.BindInterfacesTo<OrderMenuInputHandler>().AsSingle();
            Container.Bind<OrderMenuView>().FromComponentsInHierarchy().AsSingle();

            Container.BindInterfacesAndSelfTo<DishMenuController>().AsSingle();
            Container.BindInterfacesAndSelfTo<RecipeMenuController>().AsSingle();
            Container.Bind<DishMenuView>().FromComponentsInHierarchy().AsSingle();
            Container.Bind<RecipeMenuView>().FromComponentsInHierarchy().AsSingle();

            Container.BindInterfacesAndSelfTo<PlayersBalanceController>().AsSingle();
            Container.Bind<PlayersBalanceView>().FromComponentsInHierarchy().AsSingle();

            Container.BindInterfacesAndSelfTo<CrosshairController>().AsSingle();
            Container.Bind<CrosshairView>().FromComponentsInHierarchy().AsSingle();

            Container.BindInterfacesAndSelfTo<VersionController>().AsSingle();
            Container.Bind<VersionView>().FromComponentsInHierarchy().AsSingle();

            Container.BindInterfacesAndSelfTo<InteractHintController>().AsSingle();
            Container.Bind<InteractHintView>().FromComponentsInHierarchy().AsSingle();

            // The stamina bar controller and any other consumer receive the scene's existing
            // FirstPersonController rather than a new one.
            Container.Bind<FirstPersonController>().FromComponentsInHierarchy().AsSingle();
            Container.BindInterfacesAndSelfTo<StaminaBarController>().AsSingle();
            Container.Bind<StaminaBarView>().FromComponentsInHierarchy().AsSingle();
            
            Container.BindInterfacesAndSelfTo<VacuumContainerBarController>().AsSingle();
            Container.Bind<VacuumContainerBarView>().FromComponentsInHierarchy().AsSingle();


            Container.BindInterfacesAndSelfTo<ShopController>().AsSingle();
            Container.BindInterfacesTo<ShopInputHandler>().AsSingle();
            Container.Bind<ShopView>().FromComponentsInHierarchy().AsSingle();

        }

        private void BindCharacters()
        {
            // BindAICharacter's factory resolves PlayersManager and ResidentsRegistry for every
            // resident controller it creates, so both need to stay bound.
            Container.Bind<PlayersManager>().AsSingle().NonLazy();
            Container
                .BindInterfacesAndSelfTo<PlayerInteractionSystem>()
                .AsSingle()
                .NonLazy();
            Container.Bind<PlaceableZoneTracker>().FromComponentsInHierarchy().AsSingle();
            Container.Bind<PlayerView>().FromComponentsInHierarchy().AsSingle();
            Container.BindInterfacesAndSelfTo<PlayerController>().AsSingle();
            
            Container.Bind<LilithView>().FromComponentsInHierarchy().AsSingle();
            Container.BindInterfacesAndSelfTo<LilithController>().AsSingle();
            
            // The registry is a scene component, not a container-built class. NonLazy resolves it
            // at the end of installation.
            Container.BindInterfacesAndSelfTo<ResidentsRegistry>()
                .FromComponentsInHierarchy()
                .AsSingle()
                .NonLazy();
            
            // Each call is skipped when no object of that view type exists in the scene, so a
            // scene may contain any subset of these residents.
            BindAICharacter<VillagerView, VillagerController>();
            BindAICharacter<PrinceView, PrinceController>();
            BindAICharacter<WarriorView, WarriorController>();
        }

        /// <summary>
        /// Creates one TController per TView component in the scene. For example, two villager
        /// views yield two VillagerController instances, each given its own view plus the shared
        /// ResidentsRegistry and PlayersManager.
        /// </summary>
        private void BindAICharacter<TView, TController>() where TView : IResidentView where TController : IResident
        {
            // FindAnyObjectByType returns null when nothing matches, which converts to false. The
            // method then returns before binding anything, leaving TView and TController unbound.
            if (!FindAnyObjectByType(typeof(TView))) return;

            // With AsCached, FromComponentsInHierarchy registers every matching component, so
            // ResolveAll below returns all of them.
            Container.Bind<TView>().FromComponentsInHierarchy().AsCached();

            // FromMethodMultiple registers each controller in the returned list. AsCached runs the
            // lambda once and keeps the result, and NonLazy builds the controllers at the end of
            // installation.
            Container.Bind<TController>().FromMethodMultiple(context =>
            {
                var views = context.Container.ResolveAll<TView>();
                var registry = context.Container.Resolve<ResidentsRegistry>();
                var playersManager = context.Container.Resolve<PlayersManager>();
                
                // Instantiate matches the extra arguments to constructor parameters by type, so
                // each controller receives this view, the registry and the players manager. The
                // container injects any other dependency.
                return views
                    .Select(view => context.Container.Instantiate<TController>(new object[] { view, registry, playersManager  }))
                    .ToList();
            }).AsCached().NonLazy();
            
            // FromResolveAll points every interface of TController, including IResident, at the
            // controller instances created above instead of building new ones. Code asking for
            // those interfaces therefore gets the same objects.
            Container
                .BindInterfacesTo<TController>()
                .FromResolveAll()
                .AsCached();
        }

        private void BindWeapon()
        {
            Container.DeclareSignal<VacuumContainerHasNoSpaceSignal>();
            Container.DeclareSignal<VacuumWeaponBusySignal>();
            Container.DeclareSignal<VacuumWeaponBusyReleasedSignal>();
            Container.DeclareSignal<RemoveTargetSignal>();
            Container.DeclareSignal<EquipWeaponSignal>();
            Container.DeclareSignal<MeleeHitFrameSignal>();
            Container.BindInterfacesAndSelfTo<WeaponController>().AsSingle();
            // Registers each IWeaponView component in the scene hierarchy under that interface, so
            // a list injection of IWeaponView receives all of them.
            Container.Bind<IWeaponView>().FromComponentsInHierarchy().AsCached();
        }
    }
}
