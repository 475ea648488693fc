using Core.IdMapping;
using Game.Stations;
using Zenject;

namespace Game.Tavern
{
    /// <summary>
    /// Сервис отслеживания состояния таверны.
    /// Определяет, открыта ли таверна по состоянию станции.
    /// </summary>
    public sealed class TavernStateService : ITavernStateService, IInitializable
    {
        private const string TavernStationCustomId = "tavern_main";

        private readonly StationFacade _stationFacade;

        private IStation _tavernStation;

        /// <summary>
        /// Определяет, открыта ли таверна.
        /// Таверна считается открытой, когда станция в состоянии Process.
        /// </summary>
        public bool IsOpen { get; private set; }

        public TavernStateService(StationFacade stationFacade)
        {
            _stationFacade = stationFacade;
        }

        /// <summary>
        /// Инициализирует сервис и подписывается на изменения состояния станции таверны.
        /// </summary>
        public void Initialize()
        {
            // A failed lookup or a missing station leaves IsOpen false and unsubscribed, so the
            // tavern reads as closed from then on.
            var uid = UidMappingService.GetOrCreateUid(TavernStationCustomId);
            if (uid == Game.Core.Uids.Uid.Empty)
            {
                return;
            }

            _tavernStation = _stationFacade.Resolve(uid);
            if (_tavernStation == null)
            {
                return;
            }

            // The current state is read before subscribing, so IsOpen is correct even if no change
            // event ever arrives.
            IsOpen = _tavernStation.State.IsProcessing;
            _tavernStation.OnStateChanged += OnTavernStationChanged;
        }

        private void OnTavernStationChanged(StationState state)
        {
            IsOpen = state.IsProcessing;
        }
    }
}
