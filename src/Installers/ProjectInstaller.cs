/*
 * Sets up the application-wide container by installing the SignalBus, initializing the uid
 * generator, and registering the uid mapping service and twelve data bases as eagerly created
 * singletons. It then registers the save system, the order menu service and the station services
 * as singletons that are created on demand. Every binding exposes the concrete type and all the
 * interfaces it implements, so consumers can inject either one.
 */
using Core.IdMapping;
using Core.SaveSystem;
using Core.SaveSystem.Impls;
using Db.Characters.Impls;
using Db.Containers.Impls;
using Db.Currencies.Impls;
using Db.Dialogs.Impls;
using Db.DishMenu.Impls;
using Db.Gatherable.Impls;
using Db.Inventories.Impls;
using Db.MeatRecycling;
using Db.MeatRecycling.Impls;
using Db.OrderStation.Impls;
using Db.Quests.Impls;
using Db.Stations.Impls;
using Db.Weapons.Impls;
using Game.Core.Uids;
using Game.Services.TavernOrderMenu;
using Zenject;

namespace Installers
{
    public class ProjectInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            // Installed first so that signals can be declared on this container and on any
            // container beneath it.
            SignalBusInstaller.Install(Container);
            
            // This static call runs during binding, before the container constructs any of the
            // objects registered below.
            UidGenerator.Init();

            // NonLazy makes the container build this instance as soon as installation finishes,
            // rather than waiting for its first injection.
            Container.BindInterfacesAndSelfTo<UidMappingService>().AsSingle().NonLazy();
            
            Container.BindInterfacesAndSelfTo<WeaponsBase>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<CharacterBase>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<CurrenciesBase>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<GatherableBase>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<InventoryBase>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<DishMenuBase>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<StationsBase>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<ContainersBase>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<QuestsBase>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<DialogBase>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<MeatRecyclingBase>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<OrderStationTimingsBase>().AsSingle().NonLazy();
            
            InstallSaveSystem();
            InstallStations();
        }

        /// <summary>
        /// These bindings have no NonLazy, so each instance is constructed only when something
        /// resolves it.
        /// </summary>
        private void InstallSaveSystem()
        {
            Container.BindInterfacesAndSelfTo<FileService>().AsSingle();
            Container.BindInterfacesAndSelfTo<AesEncryptionService>().AsSingle();
            Container.BindInterfacesAndSelfTo<SaveService>().AsSingle();
            Container.BindInterfacesAndSelfTo<GameDataProvider>().AsSingle();
            
            Container.BindInterfacesAndSelfTo<OrderMenuService>().AsSingle();
        }

        /// <summary>
        /// The global prefix is needed because, inside namespace Installers, the name Game would
        /// resolve to Installers.Game rather than to the root Game namespace.
        /// </summary>
        private void InstallStations()
        {
            Container.BindInterfacesAndSelfTo<global::Game.Stations.StationRepository>().AsSingle();
            Container.BindInterfacesAndSelfTo<global::Game.Stations.StationFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<global::Game.Stations.StationUnityAdapter>().AsSingle();
            Container.BindInterfacesAndSelfTo<global::Game.Stations.RecipeCookingDomain>().AsSingle();
            Container.BindInterfacesAndSelfTo<global::Game.Stations.OrderStationDomain>().AsSingle();
        }
    }
}
