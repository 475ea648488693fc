// Stand-in for Zenject's installers (Extenject: IInstaller, InstallerBase, Installer<T>, MonoInstaller, ScriptableObjectInstaller).
using UnityEngine;

namespace Zenject
{
    public interface IInstaller
    {
        void InstallBindings();
    }

    /// <summary>A plain-class installer; the container that instantiates it injects Container.</summary>
    public abstract class InstallerBase : IInstaller
    {
        [Inject] private DiContainer _container;

        protected DiContainer Container => _container;

        public abstract void InstallBindings();
    }

    public abstract class Installer<TDerived> : InstallerBase where TDerived : Installer<TDerived>
    {
        public static void Install(DiContainer container) => container.Install<TDerived>();
    }

    /// <summary>An installer component; the context that runs it injects Container first.</summary>
    public class MonoInstaller : MonoBehaviour, IInstaller
    {
        [Inject] private DiContainer _container;

        protected DiContainer Container => _container;

        public virtual void InstallBindings()
        {
        }
    }

    /// <summary>An installer asset; the context that runs it injects Container first.</summary>
    public class ScriptableObjectInstaller : ScriptableObject, IInstaller
    {
        [Inject] private DiContainer _container;

        protected DiContainer Container => _container;

        public virtual void InstallBindings()
        {
        }
    }
}
