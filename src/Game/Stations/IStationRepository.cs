/*
 * Hands out stations by Uid, creating one on first request, and persists all of them.
 */
using System.Collections.Generic;
using Game.Core.Uids;

namespace Game.Stations
{
    public interface IStationRepository
    {
        IStation GetOrCreate(Uid stationId);
        IReadOnlyCollection<IStation> GetAll();
        void SaveAll();
        void LoadAll();
    }
}
