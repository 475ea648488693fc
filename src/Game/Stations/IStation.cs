/*
 * A processing station keyed by Uid. Items go in and out as currency amounts, and timed processes
 * run in milliseconds. CompleteIfReady takes the current Unix time from the caller.
 */
using System;
using Game.Core.Uids;

namespace Game.Stations
{
    public interface IStation
    {
        Uid StationId { get; }
        StationState State { get; }
        event Action<StationState> OnStateChanged;
        
        // Основные операции
        bool TryInsert(Uid currencyId, long value);
        bool TryExtractOutput(Uid currencyId, long value);
        
        // Процессы
        bool TryStartProcess(Uid processId, long durationMs);
        void CancelProcess();
        void CompleteIfReady(long nowUnixMs);
        
        // Состояния
        void SetHasVacuum(bool hasVacuum);
    }
}
