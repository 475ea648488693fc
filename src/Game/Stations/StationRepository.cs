/*
 * Keeps every station in memory by id, loads them from the game data provider at construction and
 * writes them back as a whole. GetOrCreate adds stations with empty state on demand, and these
 * reach storage only on the next SaveAll.
 */
using Game.Core.Uids;
using System.Collections.Generic;
using Core.SaveSystem;

namespace Game.Stations
{
    public class StationRepository : IStationRepository
    {
        private readonly IGameDataProvider _gameDataProvider;
        /// <summary>
        /// Holds one shared instance per id, so every caller sees the same station and its changes.
        /// </summary>
        private readonly Dictionary<Uid, IStation> _stations = new();

        public StationRepository(IGameDataProvider gameDataProvider)
        {
            _gameDataProvider = gameDataProvider;
            LoadAll();
        }

        public IStation GetOrCreate(Uid stationId)
        {
            // В single-player режиме просто создаем станцию по требованию
            if (_stations.TryGetValue(stationId, out var station))
            {
                return station;
            }

            // The new station is not persisted until SaveAll runs.
            var created = new Station(stationId);
            _stations[stationId] = created;
            return created;
        }

        public IReadOnlyCollection<IStation> GetAll()
        {
            return _stations.Values;
        }

        public void SaveAll()
        {
            var data = _gameDataProvider.Data;
            // The stored station list is replaced entirely by the stations currently in memory.
            data.stations.Clear();

            foreach (var station in _stations.Values)
            {
                var stationData = StationMapper.ToSaveData(station.State);
                data.stations.Add(stationData);
            }

            _gameDataProvider.Save();
        }

        public void LoadAll()
        {
            // Reloading drops the in-memory stations and any unsaved changes, and references held
            // by callers become detached from the repository.
            _stations.Clear();

            var data = _gameDataProvider.Data;
            foreach (var stationData in data.stations)
            {
                var state = StationMapper.FromSaveData(stationData);
                // Keyed by the state's own StationId; when saved ids repeat, the last one is kept.
                _stations[state.StationId] = new Station(state.StationId, state);
            }

            // The provider is also told to save right after loading.
            _gameDataProvider.Save();
        }
    }
}
