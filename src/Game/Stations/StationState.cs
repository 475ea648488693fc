/*
 * Serializable data for one station. It holds process flags with a Unix-millisecond finish time,
 * batch counters for multi-dish cooking, and amounts per currency for input and output.
 */
using Game.Core.Uids;

using System;
using System.Collections.Generic;

namespace Game.Stations
{
    [Serializable]
    public class StationState
    {
        public Uid StationId;
        public bool IsProcessing;
        public Uid ActiveProcessId;
        /// <summary>
        /// Zero means no finish time, and StationTickService skips stations whose value is 0.
        /// </summary>
        public long FinishUnixTimeMs;
        public bool HasVacuum;
        public int ProcessTotalCount = 1;
        public int ProcessRemainingCount;
        public long ProcessStepDurationMs;
        public Uid LastCookDishId;

        public Dictionary<Uid, long> Input = new();

        public Dictionary<Uid, long> Output = new();
        
        // Состояние брикетов на столе: индекс → вес
        public Dictionary<int, int> BriquetteWeights = new();
    }
}
