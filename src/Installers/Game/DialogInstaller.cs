/*
 * Registers the dialog feature's factory, repository and service as single shared instances, each
 * under its own type and every interface it implements. It also declares the three dialog signals
 * that can be fired and subscribed to through the SignalBus.
 */
using Game.Dialogs.Application;
using Game.Dialogs.Factories;
using Game.Dialogs.Signals;
using Zenject;

namespace Installers.Game
{
    public sealed class DialogInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            BindFactories();
            BindRepositories();
            BindServices();
            BindSignals();
        }

        private void BindFactories()
        {
            Container.BindInterfacesAndSelfTo<DialogFactory>()
                .AsSingle();
        }

        private void BindRepositories()
        {
            Container.BindInterfacesAndSelfTo<DialogRepository>()
                .AsSingle();
        }

        private void BindServices()
        {
            Container.BindInterfacesAndSelfTo<DialogService>()
                .AsSingle();
        }

        /// <summary>
        /// Declaring a signal relies on a SignalBus already being installed in this container or in
        /// a parent container.
        /// </summary>
        private void BindSignals()
        {
            Container.DeclareSignal<DialogStartedSignal>();
            Container.DeclareSignal<DialogLineChangedSignal>();
            Container.DeclareSignal<DialogEndedSignal>();
        }
    }
}
