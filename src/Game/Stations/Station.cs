/*
 * Holds one station's mutable StationState and changes it only through guarded operations. These
 * are inserting input, extracting output, and starting, cancelling or completing a single timed
 * process. After each successful change it raises OnStateChanged, passing the live State object.
 * Process timing uses wall-clock UTC Unix milliseconds, not frame time.
 */
using Game.Core.Uids;
using System;

namespace Game.Stations
{
    public class Station : IStation
    {
        public Uid StationId { get; }
        public StationState State { get; private set; }

        public event Action<StationState> OnStateChanged;

        public Station(Uid stationId, StationState initialState = null)
        {
            StationId = stationId;
            // With no initial state, a fresh one is created with a matching id. A supplied state
            // is used as it is, including its own StationId.
            State = initialState ?? new StationState { StationId = stationId };
        }

        public bool TryInsert(Uid currencyId, long value)
        {
            // Zero and negative amounts are rejected, and no event is raised.
            if (value <= 0)
            {
                return false;
            }

            // A currency not seen before starts at zero and then receives the amount.
            if (!State.Input.ContainsKey(currencyId))
            {
                State.Input[currencyId] = 0;
            }

            State.Input[currencyId] += value;
            RaiseChanged();
            return true;
        }

        public bool TryExtractOutput(Uid currencyId, long value)
        {
            if (value <= 0)
            {
                return false;
            }

            // Extraction is all or nothing. With 3 available and 5 requested, nothing is taken.
            if (!State.Output.TryGetValue(currencyId, out long available) || available < value)
            {
                return false;
            }

            State.Output[currencyId] = available - value;
            RaiseChanged();
            return true;
        }

        public bool TryStartProcess(Uid processId, long durationMs)
        {
            // Only one process can run at a time. A busy station returns false, and
            // RecipeCookingDomain treats that as its signal to roll back.
            if (State.IsProcessing)
            {
                return false;
            }

            if (durationMs <= 0)
            {
                return false;
            }

            State.IsProcessing = true;
            State.ActiveProcessId = processId;
            // Example: now 1,000,000 ms and a duration of 5000 give a finish time of 1,005,000.
            State.FinishUnixTimeMs = NowUnixMs() + durationMs;
            RaiseChanged();
            return true;
        }

        public void CancelProcess()
        {
            State.IsProcessing = false;
            // Clears the process but leaves the batch counters and LastCookDishId as they are.
            State.ActiveProcessId = default;
            State.FinishUnixTimeMs = 0;
            RaiseChanged();
        }

        /// <summary>
        /// The caller supplies the current time. Unlike CancelProcess, this keeps ActiveProcessId.
        /// </summary>
        public void CompleteIfReady(long nowUnixMs)
        {
            if (!State.IsProcessing)
            {
                return;
            }

            if (nowUnixMs < State.FinishUnixTimeMs)
            {
                return;
            }

            State.IsProcessing = false;
            State.FinishUnixTimeMs = 0;
            RaiseChanged();
        }

        public void SetHasVacuum(bool hasVacuum)
        {
            State.HasVacuum = hasVacuum;
            RaiseChanged();
        }

        private void RaiseChanged()
        {
            // Listeners receive the same State reference the station holds.
            OnStateChanged?.Invoke(State);
        }

        private static long NowUnixMs()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
