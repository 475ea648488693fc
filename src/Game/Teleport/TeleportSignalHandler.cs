/*
 * Subscribes to TeleportRequestSignal in its constructor and runs each request through
 * TeleportService. Only a successful teleport is passed to the persistence service and saved; a
 * failed one just logs a warning.
 */
using UnityEngine;
using Zenject;
using Game.Teleport.Signals;

namespace Game.Teleport
{
    /// <summary>
    /// Handles teleport signals and executes teleportation
    /// </summary>
    public class TeleportSignalHandler
    {
        private readonly SignalBus _signalBus;
        private readonly TeleportService _teleportService;
        private readonly TeleportPersistenceService _persistenceService;

        public TeleportSignalHandler(
            SignalBus signalBus,
            TeleportService teleportService,
            TeleportPersistenceService persistenceService)
        {
            _signalBus = signalBus;
            _teleportService = teleportService;
            _persistenceService = persistenceService;

            _signalBus.Subscribe<TeleportRequestSignal>(OnTeleportRequested);
        }

        private void OnTeleportRequested(TeleportRequestSignal signal)
        {
            if (_teleportService.TryTeleport(signal))
            {
                _persistenceService.Remember(signal);
                // Flush follows every successful request, so each teleport triggers a full save.
                // This happens even for non-persistent requests, which Remember ignores.
                _persistenceService.Flush();
                return;
            }

            Debug.LogWarning("[TeleportSignalHandler] Телепорт по сигналу не выполнен");
        }
    }
}
