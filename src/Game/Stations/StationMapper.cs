/*
 * Converts station state to and from its save form. The Input, Output and BriquetteWeights
 * dictionaries are flattened into lists of key/value entries for saving and rebuilt by key on
 * load. The scalar fields are copied straight across both ways, except ProcessTotalCount, which is
 * raised to at least 1 on load.
 */
using Game.Core.Uids;
using Core.SaveSystem;
using System.Collections.Generic;

namespace Game.Stations
{
    public static class StationMapper
    {
        public static StationSaveData ToSaveData(StationState state)
        {
            // New lists are always created, so the save data holds no nulls and shares no
            // collections with the state.
            var data = new StationSaveData
            {
                stationId = state.StationId,
                activeProcessId = state.ActiveProcessId,
                isProcessing = state.IsProcessing,
                finishUnixTimeMs = state.FinishUnixTimeMs,
                hasVacuum = state.HasVacuum,
                processTotalCount = state.ProcessTotalCount,
                processRemainingCount = state.ProcessRemainingCount,
                processStepDurationMs = state.ProcessStepDurationMs,
                lastCookDishId = state.LastCookDishId,
                input = new List<StationCurrencyData>(),
                output = new List<StationCurrencyData>(),
                briquetteWeights = new List<BriquetteWeightData>()
            };

            // List order follows dictionary enumeration and carries no meaning, because loading
            // rebuilds the dictionaries by key.
            foreach (var pair in state.Input)
            {
                data.input.Add(new StationCurrencyData { currencyId = pair.Key, value = pair.Value });
            }

            foreach (var pair in state.Output)
            {
                data.output.Add(new StationCurrencyData { currencyId = pair.Key, value = pair.Value });
            }

            foreach (var pair in state.BriquetteWeights)
            {
                data.briquetteWeights.Add(new BriquetteWeightData { index = pair.Key, weight = pair.Value });
            }

            return data;
        }

        public static StationState FromSaveData(StationSaveData save)
        {
            // The total count is forced to at least 1: a saved 0 or -2 loads as 1. The remaining
            // count is taken unchanged.
            var state = new StationState
            {
                StationId = save.stationId,
                ActiveProcessId = save.activeProcessId,
                IsProcessing = save.isProcessing,
                FinishUnixTimeMs = save.finishUnixTimeMs,
                HasVacuum = save.hasVacuum,
                ProcessTotalCount = save.processTotalCount <= 0 ? 1 : save.processTotalCount,
                ProcessRemainingCount = save.processRemainingCount,
                ProcessStepDurationMs = save.processStepDurationMs,
                LastCookDishId = save.lastCookDishId,
                Input = new Dictionary<Uid, long>(),
                Output = new Dictionary<Uid, long>(),
                BriquetteWeights = new Dictionary<int, int>()
            };

            // If two entries have the same key, the later one overwrites the earlier.
            foreach (var item in save.input)
            {
                state.Input[item.currencyId] = item.value;
            }

            foreach (var item in save.output)
            {
                state.Output[item.currencyId] = item.value;
            }

            foreach (var item in save.briquetteWeights)
            {
                // Restores the briquette index-to-weight pairs.
                state.BriquetteWeights[item.index] = item.weight;
            }

            return state;
        }
    }
}
