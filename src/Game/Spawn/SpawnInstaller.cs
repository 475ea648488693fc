/*
 * Zenject installer that binds the list of spawn configs, a single SpawnService behind
 * ISpawnService and an AutoSpawnController by its interfaces. It then resolves the service and
 * builds all pools immediately.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Game.Spawn
{
    /// <summary>
    /// Инсталлер для системы спавна через Zenject
    /// </summary>
    public class SpawnInstaller : MonoInstaller
    {
        [Header("Конфигурации спавна")]
        [Tooltip("Список всех конфигураций спавна")]
        [SerializeField] private List<SpawnData> _spawnConfigs = new();

        public override void InstallBindings()
        {
            Container.Bind<List<SpawnData>>().FromInstance(_spawnConfigs).AsSingle();
            
            Container.Bind<ISpawnService>()
                .To<SpawnService>()
                .AsSingle()
                .NonLazy();

            Container.BindInterfacesTo<AutoSpawnController>()
                .AsSingle()
                .NonLazy();

            // Инициализируем пулы после привязки
            var spawnService = Container.Resolve<ISpawnService>();
            // Resolve relies on the bindings above; calling Initialize here means the pools exist
            // once installation finishes.
            spawnService.Initialize();
        }
    }
}
