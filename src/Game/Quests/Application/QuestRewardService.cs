/*
 * Pays out a quest's rewards once the quest is completed. The constructor subscribes to
 * QuestCompletedSignal, so each completion fired on the bus triggers GiveRewards; the method can
 * also be called directly. Each reward not yet marked given is sent by its type to a handler. It
 * is marked given on success and left unmarked on failure, so a later call retries only the failed
 * ones. QuestRewardsGivenSignal fires only when every reward attempted in that call succeeded.
 */
using System.Linq;
using Db.Quests;
using Game.Core.Uids;
using Game.Currency;
using Game.Quests.Domain;
using Game.Quests.Signals;
using UnityEngine;
using Zenject;

namespace Game.Quests.Application
{
    /// <summary>
    /// Сервис выдачи наград за квесты
    /// </summary>
    public class QuestRewardService : IQuestRewardService
    {
        private readonly ICurrencyService _currencyService;
        private readonly SignalBus _signalBus;

        public QuestRewardService(ICurrencyService currencyService, SignalBus signalBus)
        {
            _currencyService = currencyService;
            _signalBus = signalBus;

            // Completion handling is active as soon as the service is constructed, without a
            // separate initialise step.
            _signalBus.Subscribe<QuestCompletedSignal>(OnQuestCompleted);
        }

        /// <summary>
        /// Выдать все награды за квест
        /// </summary>
        public bool GiveRewards(Quest quest)
        {
            // This single check covers a null quest, a quest that is not Completed, and one whose
            // rewards were all given already. The log uses quest?.Name because quest may be null
            // here.
            if (!CanGiveRewards(quest))
            {
                Debug.LogWarning($"[QuestRewardService] Невозможно выдать награды за квест '{quest?.Name}'");
                return false;
            }

            // Starts true and is only ever cleared by a failed reward, so a call with nothing left
            // to attempt would report success.
            bool allSuccess = true;

            foreach (QuestReward reward in quest.Rewards)
            {
                // Skipping given rewards prevents double payment when GiveRewards runs again after
                // a partial failure, or through both the signal and a direct call.
                if (reward.IsGiven)
                    continue;

                bool success = GiveReward(reward);
                if (success)
                {
                    reward.MarkAsGiven();
                }
                else
                {
                    allSuccess = false;
                    Debug.LogWarning($"[QuestRewardService] Не удалось выдать награду типа {reward.Type} (ID: {reward.RewardId})");
                }
            }

            // Example: with two rewards where the first succeeds and the second fails, the first
            // is marked, no signal fires and false is returned. A second call tries only the
            // second reward and fires the signal if it succeeds then.
            if (allSuccess)
            {
                _signalBus.Fire(new QuestRewardsGivenSignal(quest));
                Debug.Log($"[QuestRewardService] Все награды за квест '{quest.Name}' выданы игроку");
            }

            return allSuccess;
        }

        /// <summary>
        /// Проверить, можно ли выдать награды по квесту
        /// </summary>
        public bool CanGiveRewards(Quest quest)
        {
            if (quest == null)
                return false;

            if (quest.Status != QuestStatus.Completed)
                return false;

            // A completed quest with no rewards gives false here, so GiveRewards logs a warning
            // and fires no signal for it.
            return quest.Rewards.Any(r => !r.IsGiven);
        }

        /// <summary>
        /// Обработчик завершения квеста - выдача наград
        /// </summary>
        private void OnQuestCompleted(QuestCompletedSignal signal)
        {
            GiveRewards(signal.Quest);
        }

        /// <summary>
        /// Выдать конкретную награду
        /// </summary>
        private bool GiveReward(QuestReward reward)
        {
            // An unknown type returns false, which leaves the reward unmarked and retriable.
            switch (reward.Type)
            {
                case RewardType.Currency:
                    return GiveCurrencyReward(reward);
                case RewardType.Item:
                    return GiveItemReward(reward);
                case RewardType.Reputation:
                    return GiveReputationReward(reward);
                case RewardType.Experience:
                    return GiveExperienceReward(reward);
                default:
                    Debug.LogWarning($"[QuestRewardService] Неизвестный тип награды: {reward.Type}");
                    return false;
            }
        }

        /// <summary>
        /// Выдать валютную награду
        /// </summary>
        private bool GiveCurrencyReward(QuestReward reward)
        {
            // RewardId serves as the currency id and Amount as the quantity.
            CurrencyAmount amount = new(reward.RewardId, reward.Amount);
            // The reward counts as given exactly when the currency service reports success.
            bool success = _currencyService.AddPlayer(amount);
            
            if (success)
            {
                Debug.Log($"[QuestRewardService] Выдано {reward.Amount} валюты {reward.RewardId} игроку");
            }

            return success;
        }

        /// <summary> 
        /// Выдать награду-предмет в инвентарь
        /// </summary>
        private bool GiveItemReward(QuestReward reward)
        {
            Debug.Log($"[QuestRewardService] Выдача предмета {reward.RewardId} (x{reward.Amount}) - пока не реализовано");
            
            CurrencyAmount amount = new(reward.RewardId, reward.Amount);
            return _currencyService.AddPlayer(amount);
        }

        /// <summary>
        /// Выдать награду репутации
        /// </summary>
        private bool GiveReputationReward(QuestReward reward)
        {
            Debug.Log($"[QuestRewardService] Выдача репутации {reward.Amount} - пока не реализовано");
            return true;
        }

        /// <summary>
        /// Выдать награду в виде опыта
        /// </summary>
        private bool GiveExperienceReward(QuestReward reward)
        {
            Debug.Log($"[QuestRewardService] Выдача опыта {reward.Amount} - пока не реализовано");
            return true;
        }
    }
}
