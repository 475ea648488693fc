/*
 * Binds the TeleportData and PlaceablesDatabase assets assigned to this installer asset in the
 * Inspector as shared instances in the container.
 */
using Db.Teleport;
using Game.Placeables;
using UnityEngine;
using Zenject;

namespace Installers.Game
{
    [CreateAssetMenu(menuName = "Installers/GameScriptablesInstaller", fileName = "GameScriptablesInstaller")]
    public class GameScriptablesInstaller : ScriptableObjectInstaller
    {
        [SerializeField] private TeleportData teleportData;
        [SerializeField] private PlaceablesDatabase placeablesDatabase;

        public override void InstallBindings()
        {
            // An unassigned asset is skipped with a warning instead of an exception. Installation
            // continues, and the failure appears only when something later resolves that type.
            if (teleportData != null)
            {
                Container
                    .Bind<TeleportData>()
                    .FromInstance(teleportData)
                    .AsSingle();
            }
            else
            {
                Debug.LogWarning("[GameScriptablesInstaller] TeleportData не назначен в инсталлере");
            }

            if (placeablesDatabase != null)
            {
                Container
                    .Bind<PlaceablesDatabase>()
                    .FromInstance(placeablesDatabase)
                    .AsSingle();
            }
            else
            {
                Debug.LogWarning("[GameScriptablesInstaller] PlaceablesDatabase не назначен в инсталлере");
            }
        }
    }
}
