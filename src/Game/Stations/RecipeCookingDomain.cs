/*
 * Runs multi-dish cooking batches on a station and works out dish rewards. Starting a batch checks
 * ingredients against the station's Input for the whole count, deducts them, writes the batch
 * fields to StationState and then asks the station to start its timed process. If the station
 * refuses, the ingredients and the batch fields are put back. Each finished step later adds one
 * dish to Output through TryEmitResult. TryGetRewardForDish looks a dish up by its currency id and
 * turns its reward into a whole currency amount.
 */
using Db.DishMenu;
using Game.Currency;
using Game.Core.Uids;

namespace Game.Stations
{
    public class RecipeCookingDomain
    {
        private readonly IDishMenuBase _dishMenuBase;

        public RecipeCookingDomain(IDishMenuBase dishMenuBase)
        {
            _dishMenuBase = dishMenuBase;
        }

        public bool TryStartCooking(IStation station, Uid dishId, long durationMs, int count)
        {
            // A zero or negative count is rejected before any state is touched.
            if (count <= 0)
            {
                return false;
            }

            var dish = _dishMenuBase.GetDish(dishId);
            // A dish with an empty id counts as not found.
            if (dish == null || dish.id == Uid.Empty)
            {
                return false;
            }

            // This first pass only checks, so nothing is deducted unless every ingredient
            // suffices. Example: Value 2 and count 3 need at least 6 in Input, and a missing key
            // counts as nothing available.
            foreach (CurrencyAmount component in dish.ingredients)
            {
                long requiredTotal = component.Value * count;
                if (!station.State.Input.TryGetValue(component.Uid, out long available) || available < requiredTotal)
                {
                    return false;
                }
            }

            // The second pass deducts; every key is known to exist because the first pass passed.
            foreach (CurrencyAmount component in dish.ingredients)
            {
                station.State.Input[component.Uid] -= component.Value * count;
            }

            // The previous batch fields are kept so that they can be restored if the process does
            // not start.
            var previousTotalCount = station.State.ProcessTotalCount;
            var previousRemainingCount = station.State.ProcessRemainingCount;
            var previousStepDurationMs = station.State.ProcessStepDurationMs;
            var previousDishId = station.State.LastCookDishId;
            // These are written before TryStartProcess, so any state-change notification raised
            // when the process starts already carries the new batch values.
            station.State.ProcessTotalCount = count;
            station.State.ProcessRemainingCount = count;
            station.State.ProcessStepDurationMs = durationMs;
            station.State.LastCookDishId = dishId;
            // The ingredients are already spent here; if the station is busy or durationMs is not
            // positive, they are given back and the previous batch state is restored.
            if (station.TryStartProcess(dishId, durationMs))
            {
                return true;
            }

            // These direct edits to State raise no change event of their own.
            foreach (CurrencyAmount component in dish.ingredients)
            {
                station.State.Input[component.Uid] += component.Value * count;
            }

            station.State.ProcessTotalCount = previousTotalCount;
            station.State.ProcessRemainingCount = previousRemainingCount;
            station.State.ProcessStepDurationMs = previousStepDurationMs;
            station.State.LastCookDishId = previousDishId;
            return false;
        }

        public bool TryEmitResult(IStation station, Uid dishId)
        {
            // Looks up by dish id, unlike TryGetRewardForDish, which looks up by dish currency id.
            var dish = _dishMenuBase.GetDish(dishId);
            if (dish == null || dish.id == Uid.Empty)
            {
                return false;
            }

            // Output is keyed by the dish's currency id, not by the dish id. Each call adds
            // exactly one unit, one per finished batch step.
            Uid outputCurrency = dish.dishCurrencyId;
            if (!station.State.Output.ContainsKey(outputCurrency))
            {
                station.State.Output[outputCurrency] = 0;
            }

            station.State.Output[outputCurrency] += 1;
            return true;
        }

        public bool TryGetRewardForDish(Uid dishId, out CurrencyAmount reward)
        {
            reward = default;

            // The argument is treated as a dish currency id here.
            var dish = _dishMenuBase.GetDishByCurrencyId(dishId);
            if (dish == null || dish.id == Uid.Empty)
                return false;

            if (dish.rewardCurrencyId == Uid.Empty)
                return false;

            // Rounds halves away from zero: 2.5 becomes 3 and 0.4 becomes 0. Zero or negative
            // results give no reward.
            long rewardAmount = (long)System.Math.Round(dish.reward, System.MidpointRounding.AwayFromZero);
            if (rewardAmount <= 0)
                return false;

            reward = new CurrencyAmount(dish.rewardCurrencyId, rewardAmount);
            return true;
        }
    }
}
