using Db.OrderStation;
using Game.Core.Uids;
using Game.Services.TavernOrderMenu;
using UnityEngine;
using Zenject;
using Core.IdMapping;

namespace Game.Stations
{
    /// <summary>
    /// Доменная логика станции заказа.
    /// Управляет состояниями и выбором блюд.
    /// </summary>
    public class OrderStationDomain
    {
        /// <summary>
        /// The same uid is used as a key in both dictionaries. In Input it means the order is
        /// accepted; in Output it means cleaning.
        /// </summary>
        private const string ORDER_ACCEPTED_FLAG = "order_accepted"; // 1 = заказ принят

        private readonly IOrderMenuService _orderMenuService;
        private readonly IOrderStationTimingsBase _timings;
        private readonly Uid _orderAcceptedFlag;

        public OrderStationDomain(
            IOrderMenuService orderMenuService,
            IOrderStationTimingsBase timings)
        {
            _orderMenuService = orderMenuService;
            _timings = timings;
            _orderAcceptedFlag = UidMappingService.GetOrCreateUid(ORDER_ACCEPTED_FLAG);
        }

        /// <summary>
        /// Инициализирует станцию в состояние "ожидание посетителя".
        /// </summary>
        public void StartWaitingForVisitor(IStation station)
        {
            station.State.Input.Clear();
            station.State.Output.Clear();
            // Starts an endless process so IsProcessing stays true. The process id and timer are
            // then reset by hand to mark "waiting for visitor".
            station.TryStartProcess(Uid.Empty, long.MaxValue);
            station.State.ActiveProcessId = Uid.Empty; // Нет блюда
            station.State.FinishUnixTimeMs = 0;

            Debug.Log($"[{nameof(OrderStationDomain)}] Станция {station.StationId} начала ожидание посетителя");
        }

        /// <summary>
        /// Выбирает случайное блюдо и переходит в состояние "ожидание сбора заказа".
        /// </summary>
        public Uid SelectRandomDish(IStation station)
        {
            var availableDishes = _orderMenuService.GetAvailableDishes();
            
            if (availableDishes == null || availableDishes.Count == 0)
            {
                Debug.LogWarning("[OrderStationDomain] Нет доступных блюд в меню!");
                return Uid.Empty;
            }

            // Выбираем случайное блюдо
            var randomIndex = Random.Range(0, availableDishes.Count);
            var selectedDishUid = availableDishes[randomIndex];

            // Сохраняем выбранное блюдо в состоянии
            station.State.ActiveProcessId = selectedDishUid; // Блюдо выбрано

            // Очищаем вход
            station.State.Input.Clear();

            // Переходим в состояние "ожидание сбора заказа"
            // Это состояние определяется по ActiveProcessId != Empty && ORDER_ACCEPTED == false

            Debug.Log($"[{nameof(OrderStationDomain)}] Посетитель выбрал блюдо: {selectedDishUid}");

            return selectedDishUid;
        }

        /// <summary>
        /// Принимает заказ (ORDER_ACCEPTED = 1).
        /// </summary>
        public void AcceptOrder(IStation station)
        {
            if (station.State.ActiveProcessId == Uid.Empty)
            {
                Debug.LogWarning("[OrderStationDomain] Попытка принять заказ, но блюдо не выбрано!");
                return;
            }

            // Only the key's presence is checked, so the value 1 is informational.
            station.State.Input[_orderAcceptedFlag] = 1;
            
            // Переходим в состояние "ожидание доставки блюда"
            // Это состояние определяется по ActiveProcessId != Empty && ORDER_ACCEPTED == true

            Debug.Log($"[{nameof(OrderStationDomain)}] Заказ принят: {station.State.ActiveProcessId}");
        }

        /// <summary>
        /// Проверяет, правильное ли блюдо принесено.
        /// </summary>
            public bool DeliverDish(IStation station, Uid deliveredDishId)
        {
            var expectedDishId = station.State.ActiveProcessId;
            
            // The dish is checked before acceptance, so a wrong dish is reported even for an
            // unaccepted order.
            if (deliveredDishId != expectedDishId)
            {
                Debug.LogWarning($"[{nameof(OrderStationDomain)}] Принесено не то блюдо! Ожидается: {expectedDishId}, принесено: {deliveredDishId}");
                return false;
            }

            if (!IsOrderAccepted(station))
            {
                Debug.LogWarning("[OrderStationDomain] Заказ еще не принят!");
                return false;
            }

            var nowMs = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            station.State.FinishUnixTimeMs = nowMs + _timings.EatingDurationMs;
            // Clearing Input removes the accepted flag. From here the state is defined only by the
            // timer and the Output flag.
            station.State.Input.Clear();

            Debug.Log($"[{nameof(OrderStationDomain)}] Блюдо доставлено, начинается прием пищи ({_timings.EatingDurationMs} мс)");
            return true;
        }

        /// <summary>
        /// Завершает прием пищи и начинает уборку.
        /// </summary>
        public void FinishEating(IStation station)
        {
            var nowMs = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            station.State.FinishUnixTimeMs = nowMs + _timings.CleaningDurationMs;
            // The Output flag is what separates cleaning from eating. Both use FinishUnixTimeMs >
            // 0.
            station.State.Output[_orderAcceptedFlag] = 1;

            Debug.Log($"[{nameof(OrderStationDomain)}] Прием пищи завершен, начинается уборка ({_timings.CleaningDurationMs} мс)");
        }

        /// <summary>
        /// Завершает уборку и возвращает станцию в состояние ожидания.
        /// </summary>
        public void FinishCleaning(IStation station)
        {
            // FinishUnixTimeMs is reset to 0 while IsProcessing stays true, so the station falls
            // back to "waiting for visitor".
            station.State.Output.Clear();
            station.State.ActiveProcessId = Uid.Empty; // Блюдо не выбрано
            station.State.FinishUnixTimeMs = 0;

            Debug.Log($"[{nameof(OrderStationDomain)}] Уборка завершена");
        }

        /// <summary>
        /// Переводит станцию в неактивное состояние.
        /// </summary>
        public void Deactivate(IStation station)
        {
            // The process is cancelled, so IsInactive becomes true. FinishUnixTimeMs is left
            // unchanged.
            station.CancelProcess();
            station.State.Input.Clear();
            station.State.Output.Clear();
            station.State.ActiveProcessId = Uid.Empty;

            Debug.Log($"[{nameof(OrderStationDomain)}] Станция {station.StationId} деактивирована");
        }

        /// <summary>
        /// Проверяет, находится ли станция в неактивном состоянии.
        /// </summary>
        public bool IsInactive(IStation station)
        {
            return station.State.IsProcessing == false;
        }

        /// <summary>
        /// Проверяет, это состояние "ожидание посетителя".
        /// </summary>
        public bool IsWaitingForVisitor(IStation station)
        {
            return station.State.IsProcessing &&
                   station.State.ActiveProcessId == Uid.Empty; // Нет выбранного блюда
        }

        /// <summary>
        /// Проверяет, это состояние "ожидание сбора заказа".
        /// </summary>
        public bool IsWaitingForPlayer(IStation station)
        {
            var orderNotAccepted = !IsOrderAccepted(station);

            return station.State.IsProcessing &&
                   station.State.ActiveProcessId != Uid.Empty && // Блюдо выбрано
                   orderNotAccepted &&                 // Заказ не принят
                   station.State.FinishUnixTimeMs <= 0; // Нет таймера
        }

        /// <summary>
        /// Проверяет, это состояние "ожидание доставки блюда".
        /// </summary>
            public bool IsWaitingForDish(IStation station)
        {
            // Unlike IsWaitingForPlayer, the selected dish is not checked here, only the flag and
            // the absence of a timer.
            var orderAccepted = IsOrderAccepted(station);

            return station.State.IsProcessing &&
                   orderAccepted &&                     // Заказ принят
                   station.State.FinishUnixTimeMs <= 0; // Нет таймера
        }

        /// <summary>
        /// Проверяет, это состояние "прием пищи".
        /// </summary>
                public bool IsEating(IStation station)
        {
            return station.State.IsProcessing &&
                   station.State.FinishUnixTimeMs > 0 &&
                   !IsCleaning(station);
        }

        /// <summary>
        /// Проверяет, это состояние "уборка".
        /// </summary>
                public bool IsCleaning(IStation station)
        {
            return station.State.IsProcessing &&
                   station.State.FinishUnixTimeMs > 0 &&
                   station.State.Output.ContainsKey(_orderAcceptedFlag);
        }

        /// <summary>
        /// Проверяет, принят ли заказ.
        /// </summary>
                private bool IsOrderAccepted(IStation station)
        {
            return station.State.Input.ContainsKey(_orderAcceptedFlag);
        }
    }
}
