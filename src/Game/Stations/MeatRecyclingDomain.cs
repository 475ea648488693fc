/*
 * Keeps meat briquettes in a station's BriquetteWeights dictionary, mapping slot index to
 * remaining weight, and turns that weight into player currency. Slot 0 is the active briquette:
 * extraction reads and lowers only its weight, and when it is disposed the highest-indexed
 * briquette moves into slot 0. AddBriquette takes one briquette currency from an inventory, adds a
 * 100-weight briquette after the highest index and raises a briquette counter kept in station
 * Input. DisposeBriquette lowers that counter. Capacity and ingredient lists come from per-level
 * data, and the state-changing methods call StationFacade.Save after they change the state.
 */
using System.Linq;
using Db.MeatRecycling;
using Game.Core.Uids;
using Game.Currency;
using Game.Inventory.Abstractions;
using UnityEngine;
using Core.IdMapping;

namespace Game.Stations
{
    /// <summary>
    /// Доменная логика станции переработки мяса
    /// </summary>
    public class MeatRecyclingDomain
    {
        /// <summary>
        /// Mapped to a Uid whenever needed, both to charge the inventory and as the station Input
        /// key that counts briquettes.
        /// </summary>
        private const string MEAT_BRIQUETTE_CURRENCY_ID = "C_MeatBriquette";
        /// <summary>
        /// Every new briquette starts at this weight, and CalculateExtractableAmount divides it by
        /// ingredient weight.
        /// </summary>
        private const int INITIAL_BRIQUETTE_WEIGHT = 100;
        /// <summary>
        /// In AddBriquette, an active briquette of weight 30 or less is disposed before the new one
        /// is placed, while one at 31 is kept.
        /// </summary>
        private const int MIN_WEIGHT_THRESHOLD = 31;
        private const int ACTIVE_BRIQUETTE_INDEX = 0;

        private readonly IMeatRecyclingBase _meatRecyclingBase;
        private readonly ICurrencyInventoryService _currencyInventoryService;
        private readonly ICurrencyService _currencyService;
        private readonly StationFacade _stationFacade;

        public MeatRecyclingDomain(
            IMeatRecyclingBase meatRecyclingBase,
            ICurrencyInventoryService currencyInventoryService,
            ICurrencyService currencyService,
            StationFacade stationFacade)
        {
            _meatRecyclingBase = meatRecyclingBase;
            _currencyInventoryService = currencyInventoryService;
            _currencyService = currencyService;
            _stationFacade = stationFacade;
        }

        /// <summary>
        /// Проверяет, можно ли добавить брикет в станцию
        /// </summary>
        public bool CanAddBriquette(Uid stationId, int stationLevel, out string errorMessage)
        {
            var station = _stationFacade.Resolve(stationId);
            var levelData = _meatRecyclingBase.GetLevelData(stationLevel);
            
            if (levelData == null)
            {
                errorMessage = "Неизвестный уровень станции";
                return false;
            }

            // Compares the number of briquettes, not their weight: capacity 3 with keys {0, 1, 2}
            // reports "3/3" and refuses.
            var currentCount = station.State.BriquetteWeights.Count;
            
            if (currentCount >= levelData.capacity)
            {
                errorMessage = $"Станция заполнена ({currentCount}/{levelData.capacity})";
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Добавляет брикет в станцию
        /// </summary>
        public bool AddBriquette(Uid stationId, Uid inventoryUid, int slotIndex)
        {
            var station = _stationFacade.Resolve(stationId);
            var meatBriquetteCurrencyId = UidMappingService.GetOrCreateUid(MEAT_BRIQUETTE_CURRENCY_ID);

            // Inventory is charged before the state changes; nothing changes if the charge fails.
            var cost = new CurrencyAmount(meatBriquetteCurrencyId, 1);
            if (!_currencyInventoryService.RemoveCurrency(inventoryUid, cost))
            {
                return false;
            }

            // Example: with {0: 20, 1: 100, 2: 100}, 20 is below 31, so slot 0 is removed and slot
            // 2 moves to 0, giving {0: 100, 1: 100}, and the new briquette then goes to index 2.
            if (HasActiveBriquette(station))
            {
                var activeWeight = GetBriquetteWeight(station, ACTIVE_BRIQUETTE_INDEX);
                if (activeWeight < MIN_WEIGHT_THRESHOLD)
                {
                    DisposeBriquette(station, ACTIVE_BRIQUETTE_INDEX);
                }
            }

            // With no briquettes the new one lands at index 0 and is active at once.
            var newIndex = GetNextFreeIndex(station);
            station.State.BriquetteWeights[newIndex] = INITIAL_BRIQUETTE_WEIGHT;

            // Creates the counter on first use so the increment below has an entry to raise.
            if (!station.State.Input.ContainsKey(meatBriquetteCurrencyId))
            {
                station.State.Input[meatBriquetteCurrencyId] = 0;
            }
            station.State.Input[meatBriquetteCurrencyId]++;

            _stationFacade.Save();

            Debug.Log($"[MeatRecyclingDomain] Брикет добавлен с индексом {newIndex}, всего брикетов: {station.State.BriquetteWeights.Count}");
            return true;
        }

        /// <summary>
        /// Получает следующий свободный индекс
        /// </summary>
        private int GetNextFreeIndex(IStation station)
        {
            if (station.State.BriquetteWeights.Count == 0)
            {
                return 0;
            }

            // Uses the highest index plus one rather than the first gap, so keys {0, 3} give 4.
            return station.State.BriquetteWeights.Keys.Max() + 1;
        }

        /// <summary>
        /// Получает вес брикета по индексу
        /// </summary>
        public int GetBriquetteWeight(IStation station, int index)
        {
            // A missing index reads as weight 0, so callers treat an absent briquette as empty.
            if (!station.State.BriquetteWeights.TryGetValue(index, out var weight))
            {
                return 0;
            }

            return weight;
        }

        /// <summary>
        /// Проверяет, есть ли активный брикет
        /// </summary>
        public bool HasActiveBriquette(IStation station)
        {
            return station.State.BriquetteWeights.ContainsKey(ACTIVE_BRIQUETTE_INDEX);
        }

        /// <summary>
        /// Получает список доступных ингредиентов для станции
        /// </summary>
        public HumanIngredientVo[] GetAvailableIngredients(int stationLevel)
        {
            var levelData = _meatRecyclingBase.GetLevelData(stationLevel);
            // An unknown level gives an empty array rather than null.
            return levelData?.humanIngredients ?? new HumanIngredientVo[0];
        }

        /// <summary>
        /// Рассчитывает максимальное количество ресурса для извлечения из активного брикета
        /// </summary>
        public int CalculateExtractableAmount(IStation station, HumanIngredientVo ingredient)
        {
            if (!HasActiveBriquette(station))
            {
                return 0;
            }

            // A weight of zero or less is rejected here, which keeps the division below from using
            // zero.
            if (ingredient == null || ingredient.weight <= 0)
            {
                return 0;
            }

            var briquetteWeight = GetBriquetteWeight(station, ACTIVE_BRIQUETTE_INDEX);
            // Integer division rounds down: weight 100 with ingredient weight 30 gives 3, and the
            // remaining 10 cannot be extracted.
            return Mathf.Max(0, briquetteWeight / ingredient.weight);
        }

        /// <summary>
        /// Получает начальный вес брикета
        /// </summary>
        public int GetInitialBriquetteWeight()
        {
            return INITIAL_BRIQUETTE_WEIGHT;
        }

        /// <summary>
        /// Проверяет возможность извлечения ресурса
        /// </summary>
        public bool CanExtract(IStation station, HumanIngredientVo ingredient, int amount)
        {
            if (!HasActiveBriquette(station))
            {
                return false;
            }

            var currentWeight = GetBriquetteWeight(station, ACTIVE_BRIQUETTE_INDEX);
            // A zero or negative amount gives a required weight of zero or less and fails the
            // final check; at weight 100 with ingredient weight 30, amount 3 needs 90 and passes,
            // amount 4 needs 120 and fails.
            var requiredWeight = ingredient.weight * amount;

            return currentWeight >= requiredWeight && requiredWeight > 0;
        }

        /// <summary>
        /// Извлекает ресурс из активного брикета
        /// </summary>
        public bool ExtractResource(Uid stationId, HumanIngredientVo ingredient, int amount)
        {
            var station = _stationFacade.Resolve(stationId);

            if (!CanExtract(station, ingredient, amount))
            {
                Debug.LogWarning("[MeatRecyclingDomain] Невозможно извлечь ресурс: недостаточно веса");
                return false;
            }

            var extractionWeight = ingredient.weight * amount;
            var currentWeight = GetBriquetteWeight(station, ACTIVE_BRIQUETTE_INDEX);
            var newWeight = currentWeight - extractionWeight;

            // The weight is lowered before crediting so it can be restored if the credit fails.
            station.State.BriquetteWeights[ACTIVE_BRIQUETTE_INDEX] = newWeight;

            var currencyAmount = new CurrencyAmount(ingredient.currencyId, ingredient.currencyAmount * amount);
            var success = _currencyService.AddPlayer(currencyAmount);

            if (!success)
            {
                // Restores the previous weight and returns without saving, so the state is as it
                // was before the call.
                station.State.BriquetteWeights[ACTIVE_BRIQUETTE_INDEX] = currentWeight;
                Debug.LogWarning("[MeatRecyclingDomain] Не удалось начислить ресурс игроку");
                return false;
            }

            Debug.Log($"[MeatRecyclingDomain] Извлечено {amount}x {ingredient.currencyId}, новый вес активного брикета: {newWeight}");

            // CanExtract keeps the new weight from going negative, so this is reached only when
            // the briquette is exactly drained; 100 minus 3 × 30 leaves 10, and that briquette
            // stays active.
            if (newWeight <= 0)
            {
                Debug.Log($"[MeatRecyclingDomain] Активный брикет истощен, утилизируем");
                DisposeBriquette(station, ACTIVE_BRIQUETTE_INDEX);
            }

            _stationFacade.Save();
            return true;
        }

        /// <summary>
        /// Утилизирует указанный брикет
        /// </summary>
        public void DisposeBriquette(IStation station, int index)
        {
            // An unknown index changes neither the weights nor the Input counter and does not
            // save.
            if (!station.State.BriquetteWeights.ContainsKey(index))
            {
                Debug.LogWarning($"[MeatRecyclingDomain] Брикет с индексом {index} не найден");
                return;
            }

            station.State.BriquetteWeights.Remove(index);

            // Promoting the highest index keeps slot 0 filled while any briquette remains;
            // removing 0 from {0, 1, 2} leaves slot 0 holding the old slot 2 weight, plus slot 1.
            if (index == ACTIVE_BRIQUETTE_INDEX && station.State.BriquetteWeights.Count > 0)
            {
                var maxIndex = station.State.BriquetteWeights.Keys.Max();
                var maxWeight = station.State.BriquetteWeights[maxIndex];
                
                station.State.BriquetteWeights.Remove(maxIndex);
                station.State.BriquetteWeights[ACTIVE_BRIQUETTE_INDEX] = maxWeight;

                Debug.Log($"[MeatRecyclingDomain] Брикет с индексом {maxIndex} переместился на индекс 0 (стал активным)");
            }

            // Lowers the briquette counter and removes the key at zero, so Input never keeps a
            // zero count for briquettes.
            var meatBriquetteCurrencyId = UidMappingService.GetOrCreateUid(MEAT_BRIQUETTE_CURRENCY_ID);
            if (station.State.Input.TryGetValue(meatBriquetteCurrencyId, out var count) && count > 0)
            {
                station.State.Input[meatBriquetteCurrencyId] = count - 1;
                
                if (station.State.Input[meatBriquetteCurrencyId] == 0)
                {
                    station.State.Input.Remove(meatBriquetteCurrencyId);
                }
            }

            Debug.Log($"[MeatRecyclingDomain] Брикет с индексом {index} утилизирован, осталось брикетов: {station.State.BriquetteWeights.Count}");

            _stationFacade.Save();
        }

        /// <summary>
        /// Получает количество брикетов в станции
        /// </summary>
        public long GetBriquetteCount(IStation station)
        {
            return station.State.BriquetteWeights.Count;
        }

        /// <summary>
        /// Получает вместимость станции по уровню
        /// </summary>
        public int GetStationCapacity(int stationLevel)
        {
            var levelData = _meatRecyclingBase.GetLevelData(stationLevel);
            // An unknown level reports capacity 0.
            return levelData?.capacity ?? 0;
        }
    }
}
