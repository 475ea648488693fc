/*
 * Injectable wrapper that hands out stations by id through the facade, creating an empty station
 * when none exists yet.
 */
using Game.Core.Uids;
using Zenject;

namespace Game.Stations
{
    public class StationUnityAdapter
    {
        private readonly StationFacade _facade;

        [Inject]
        public StationUnityAdapter(StationFacade facade)
        {
            _facade = facade;
        }

        public IStation GetStation(Uid stationId)
        {
            return _facade.Resolve(stationId);
        }
    }
}
