using System.Linq;
using System.Threading.Tasks;
using Core.IdMapping;
using Db.Stations;
using Game.Characters.Interfaces;
using Game.Interactables.Data;
using Game.Interactables.Impls;
using Game.Stations;
using UnityEngine;

namespace Game.Interactables.Handlers
{
    /// <summary>
    /// Обработчик взаимодействий со станциями - верстаки, крафты, столы
    /// </summary>
    public class StationInteractionHandler : IInteractionHandler
    {
        private readonly System.Collections.Generic.Dictionary<EStationType, IStationTypeHandler> _typeHandlers;
        private readonly IStationsBase _stationsBase;
        private readonly StationFacade _stationFacade;
        
        public EInteractableType HandledType => EInteractableType.Station;

        public StationInteractionHandler(
            System.Collections.Generic.IEnumerable<IStationTypeHandler> typeHandlers,
            IStationsBase stationsBase,
            StationFacade stationFacade)
        {
            // ToDictionary throws if two handlers declare the same station type, so each type may
            // have only one handler.
            _typeHandlers = typeHandlers.ToDictionary(h => h.HandledStationType);
            _stationsBase = stationsBase;
            _stationFacade = stationFacade;
            
            Debug.Log($"[{nameof(StationInteractionHandler)}] Зарегистрировано {_typeHandlers.Count} обработчиков типов станций");
        }

        public async Task<bool> HandleInteraction(InteractionData interactionData, ICharacter character, IInteractable source)
        {
            Debug.Log($"[{nameof(StationInteractionHandler)}] Обрабатываю взаимодействие со станцией: {interactionData.Name}, Id: {interactionData.Id}");
            
            try
            {
                // Получаем UID станции
                var stationUid = UidMappingService.GetOrCreateUid(interactionData.Id);
                Debug.Log($"[{nameof(StationInteractionHandler)}] StationUid: {stationUid}");
                
                // Получаем данные станции из БД
                var stationVo = _stationsBase.GetStation(stationUid);
                if (stationVo == null)
                {
                    Debug.LogWarning($"[{nameof(StationInteractionHandler)}] Не найдена станция с id '{interactionData.Id}' в БД");
                    return false;
                }
                
                Debug.Log($"[{nameof(StationInteractionHandler)}] Тип станции из БД: {stationVo.type}");
                Debug.Log($"[{nameof(StationInteractionHandler)}] Доступные обработчики: {string.Join(", ", _typeHandlers.Keys)}");
                
                // Находим обработчик для данного типа станции
                if (!_typeHandlers.TryGetValue(stationVo.type, out var typeHandler))
                {
                    Debug.LogWarning($"[{nameof(StationInteractionHandler)}] Не найден обработчик для типа станции: {stationVo.type}");
                    return false;
                }
                
                Debug.Log($"[{nameof(StationInteractionHandler)}] Найден обработчик: {typeHandler.GetType().Name}");
                
                // Получаем доменную модель станции. Для визуальных станций заказов - создаем/получаем модель станции с УНИКАЛЬНЫМ uid.
                IStation station;
                
                // Uses the source's own station model so one scene object never gets a second
                // model.
                var stationInteractable = source as StationInteractable;
                if (stationInteractable != null)
                {
                    // Если источник уже сам Station-контроллер — используем его, чтобы не создавать дубликат
                    // и не плодить разные экземпляры станции для одного и того же объекта в сцене.
                    station = stationInteractable.Station;
                    // Station is null until the controller's Start has run, so the same uid logic
                    // as Start is repeated here.
                    if (station == null)
                    {
                        // Fallback: создаем модель станции с уникальным uid
                        if (stationVo.type == EStationType.Order)
                        {
                            // Для станций заказов используем уникальный uid из StationInteractable
                            var orderUidString = stationInteractable.GetOrderUniqueIdString();
                            var orderUid = UidMappingService.GetOrCreateUid(orderUidString);
                            // For Order stations the uid comes from GetOrderUniqueIdString, which
                            // must match the uid used in StationInteractable.Start or two models
                            // are created.
                            station = _stationFacade.Resolve(orderUid);
                        }
                        else
                        {
                            // Для обычных станций используем UID из interactionData
                            station = _stationFacade.Resolve(stationUid);
                        }
                    }
                }
                else
                {
                    // Иначе создаем модель станции из того UID, который пришёл в interactionData.
                    station = _stationFacade.Resolve(stationUid);
                }
                // Assumes Resolve never returns null; a null would be caught below as a failure.
                Debug.Log($"[{nameof(StationInteractionHandler)}] Доменная модель станции получена: {station.StationId}");
                
                // Делегируем обработку конкретному обработчику типа станции
                var result = await typeHandler.Handle(interactionData, character, station);
                Debug.Log($"[{nameof(StationInteractionHandler)}] Результат обработки: {result}");
                return result;
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[{nameof(StationInteractionHandler)}] Ошибка при обработке взаимодействия: {e.Message}\n{e.StackTrace}");
                return false;
            }
        }
    }
}
