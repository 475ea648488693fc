/*
 * Routes an interaction to the one handler registered for the source's interactable type and, when
 * that handler succeeds, fires InteractCompletedSignal carrying the source's mapped Uid. Handlers
 * arrive through the constructor and are keyed by HandledType once. HandleInteraction builds the
 * data from the source, picks the handler, awaits it and turns any thrown exception into false.
 * GetHandler reads the same table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using Core.IdMapping;
using Game.Core.Uids;
using Game.Interactables.Data;
using Game.Characters.Interfaces;
using Game.Interactables.Signals;
using Cysharp.Threading.Tasks;

namespace Game.Interactables.Managers
{
	/// <summary>
	/// Менеджер взаимодействий с объектами окружения
	/// Обрабатывает взаимодействия через кэшированные обработчики
	/// </summary>
	public class InteractionManager : IInitializable
	{
		private readonly Dictionary<EInteractableType, IInteractionHandler> _handlers;
		
		private readonly SignalBus _signalBus;
		
		public InteractionManager(SignalBus signalBus, IEnumerable<IInteractionHandler> handlers)
		{
			_signalBus = signalBus;
			// ToDictionary throws if two handlers report the same HandledType, so each type may
			// have at most one handler.
			_handlers = handlers.ToDictionary(h => h.HandledType, h => h);
		}

		public void Initialize()
		{
			Debug.Log($"[{nameof(InteractionManager)}] Инициализирован с {_handlers.Count} обработчиками");
		}

		/// <summary>
		/// Обрабатывает взаимодействие с объектом
		/// </summary>
		/// <param name="character">Персонаж, инициирующий взаимодействие</param>
		/// <param name="source">Объект, с которым происходит взаимодействие</param>
		/// <returns>True если взаимодействие успешно</returns>
		public async Task<bool> HandleInteraction(ICharacter character, IInteractable source)
		{
			var interactionData = source.BuildInteractionData();
			if (interactionData == null)
			{
				Debug.LogError("[InteractionManager] InteractionData is null");
				return false;
			}

			// A type with no registered handler falls through to the warning below and returns
			// false, and no signal is fired.
			if (_handlers.TryGetValue(interactionData.Type, out var handler))
			{
				try
				{
					Debug.Log($"[{nameof(InteractionManager)}] Обрабатываю взаимодействие {interactionData.Type} с объектом {interactionData.Name}");
					var result = await handler.HandleInteraction(interactionData, character, source);
					if (result)
					{
						// Находим идентификатор взаимодействия: сначала на источнике, затем из данных
						Uid uidResult = Uid.Empty;
						// The source's Uid takes priority over the data Id. If both are blank, or
						// the mapping throws, the signal carries Uid.Empty.
						try
						{
							if (!string.IsNullOrWhiteSpace(source.Uid))
							{
								uidResult = UidMappingService.GetOrCreateUid(source.Uid);
							}
							else if (!string.IsNullOrWhiteSpace(interactionData.Id))
							{
								uidResult = UidMappingService.GetOrCreateUid(interactionData.Id);
							}
						}
						catch { /* no-op */ }

						// Fired only when the handler returned true, so listeners see successful
						// interactions only.
						_signalBus.Fire(new InteractCompletedSignal(uidResult, interactionData.Type));
					}
					return result;
				}
				catch (Exception e)
				{
					Debug.LogError($"[InteractionManager] Ошибка при обработке взаимодействия: {e.Message}");
					return false;
				}
			}

			Debug.LogWarning($"[{nameof(InteractionManager)}] Не найден обработчик для типа {interactionData.Type}");
			return false;
		}

		/// <summary>
		/// Получить обработчик для типа объекта
		/// </summary>
		public IInteractionHandler GetHandler(EInteractableType type)
		{
			// Returns null for an unhandled type instead of throwing.
			return _handlers.GetValueOrDefault(type);
		}
	}
}
