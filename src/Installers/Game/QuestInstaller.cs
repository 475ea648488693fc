/*
 * Registers the quest system with Zenject. It binds tavern entrance and exit components found in
 * the scene hierarchy, then the quest factory, repository, services and objective trackers, and
 * finally declares the quest signals. BindInterfacesAndSelfTo exposes one shared instance under
 * its concrete type and all its interfaces. Bindings marked NonLazy are built when the container
 * starts, even if nothing injects them, while the rest are created on first resolve.
 */
using Db.Quests;
using Game.Quests.Application;
using Game.Quests.Factories;
using Game.Quests.Signals;
using Game.Quests.Trackers;
using Game.Tavern;
using Zenject;

namespace Installers.Game
{
    /// <summary>
    /// Инсталлер для регистрации сервисов и всех компонентов системы квестов
    /// </summary>
    public class QuestInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            // Bindings are only recorded here and instances are created later on resolve, so this
            // call order does not set construction order.
            BindTavernComponents();
            BindFactories();
            BindRepositories();
            BindServices();
            BindTrackers();
            BindSignals();
        }
        /// <summary>
        /// Регистрирует компоненты таверны
        /// </summary>
        private void BindTavernComponents()
        {
            // Точки входа в таверну (MonoBehaviour)
            Container.Bind<TavernEntranceController>()
                .FromComponentsInHierarchy()
                .AsSingle();

            // Триггер выхода из таверны (MonoBehaviour)
            Container.Bind<TavernExitTrigger>()
                .FromComponentsInHierarchy()
                .AsSingle();
        }

        /// <summary>
        /// Регистрирует фабрики для создания объектов
        /// </summary>
        private void BindFactories()
        {
            // This is lazy, so the factory is built only when something first requests it or one
            // of its interfaces.
            Container.BindInterfacesAndSelfTo<QuestFactory>().AsSingle();
        }

        /// <summary>
        /// Регистрирует репозитории для управления данными
        /// </summary>
        private void BindRepositories()
        {
            // The repository is a single shared instance, so all consumers see the same quest
            // data.
            Container.BindInterfacesAndSelfTo<QuestRepository>().AsSingle();
        }

        /// <summary>
        /// Регистрирует основные сервисы
        /// </summary>
        private void BindServices()
        {
            // QuestService is lazy and is created on its first injection.
            Container.BindInterfacesAndSelfTo<QuestService>().AsSingle();
            // The NonLazy services below exist from container start, even if no other class
            // depends on them.
            Container.BindInterfacesAndSelfTo<QuestRewardService>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<QuestTeleportCompletionService>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<TavernLocationService>().AsSingle().NonLazy();
            // Both resolvers are lazy singletons, created only when first injected.
            Container.BindInterfacesAndSelfTo<QuestTargetResolver>().AsSingle();
            Container.BindInterfacesAndSelfTo<QuestRuntimeMarkerTargetResolver>().AsSingle();
            Container.BindInterfacesAndSelfTo<QuestMarkerService>().AsSingle();
        }

        /// <summary>
        /// Регистрирует трекеры прогресса по квестам
        /// </summary>
        private void BindTrackers()
        {
            // Every tracker is NonLazy, so each is constructed at container start without anyone
            // injecting it.
            Container.BindInterfacesAndSelfTo<CollectObjectiveTracker>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<KillObjectiveTracker>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<DeliverObjectiveTracker>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<CookObjectiveTracker>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<CleanObjectiveTracker>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<TalkObjectiveTracker>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<InteractObjectiveTracker>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<PlaceableObjectiveTracker>().AsSingle().NonLazy();
        }

        /// <summary>
        /// Регистрирует сигналы для квестов
        /// </summary>
        private void BindSignals()
        {
            // Сигналы состояния квестов
            Container.DeclareSignal<QuestActivatedSignal>();
            // Zenject's SignalBus requires each signal type to be declared before it is fired or
            // subscribed.
            Container.DeclareSignal<QuestCompletedSignal>();
            Container.DeclareSignal<QuestFailedSignal>();
            Container.DeclareSignal<QuestCancelledSignal>();
            
            // Сигналы прогресса и наград
            Container.DeclareSignal<ObjectiveProgressUpdatedSignal>();
            // These are declared in the same container as the trackers and services bound above.
            Container.DeclareSignal<ObjectiveCompletedSignal>();
            Container.DeclareSignal<QuestRewardsGivenSignal>();
            Container.DeclareSignal<QuestAvailableSignal>();
        }
    }
}
