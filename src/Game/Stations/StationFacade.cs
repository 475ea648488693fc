/*
 * Thin entry point over the station repository. Resolving an id returns the existing station or a
 * new empty one, and Save persists all stations in one call.
 */
using Game.Core.Uids;
using System.Collections.Generic;

namespace Game.Stations
{
    public class StationFacade
    {
        private readonly IStationRepository _repository;

        public StationFacade(IStationRepository repository)
        {
            _repository = repository;
        }

        public IStation Resolve(Uid stationId)
        {
            return _repository.GetOrCreate(stationId);
        }

        public IReadOnlyCollection<IStation> GetAll()
        {
            return _repository.GetAll();
        }

        public void Save()
        {
            _repository.SaveAll();
        }
    }
}
