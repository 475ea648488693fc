using Game.Core.Uids;
using Game.Currency;
using Game.Quests.Application;
using Game.Quests.Domain;
using Game.Wallets;
using Game.Wallets.Impls;
using Game.Quests.Signals;
using System;
using Zenject;
using System.Linq;
using Game.Inventory;

namespace Game.Quests.Trackers
{
    /// <summary>
    /// Трекер целей Collect - работает напрямую с кошельком игрока
    /// </summary>
    public class CollectObjectiveTracker : IInitializable, IDisposable
    {
        /// <summary>
        /// Counts positive wallet changes toward Collect objectives. It also raises progress to the
        /// current wallet amount when the tracker starts and when a quest is activated, so items
        /// held earlier still count.
        /// </summary>
        private readonly IQuestService _questService;
        private readonly SignalBus _signalBus;
        private readonly IWalletService _walletService;

        public CollectObjectiveTracker(
            IQuestService questService,
            SignalBus signalBus,
            IWalletService walletService)
        {
            _questService = questService;
            _signalBus = signalBus;
            _walletService = walletService;
        }

        public void Initialize()
        {
            // Подписываемся на изменения кошелька игрока
            _signalBus.Subscribe<WalletCurrencyChangedSignal>(OnWalletCurrencyChanged);
            // Подписываемся на событие активации квеста для синхронизации прогресса
            _signalBus.Subscribe<QuestActivatedSignal>(OnQuestActivated);
            // Синхронизируем прогресс для уже активных квестов
            SyncAllActiveCollectObjectivesFromWallet();
            
            UnityEngine.Debug.Log("[CollectObjectiveTracker] Инициализирован (подписка на события кошелька)");
        }

        /// <summary>
        /// TryUnsubscribe does not throw if a subscription is already gone.
        /// </summary>
        public void Dispose()
        {
            _signalBus.TryUnsubscribe<WalletCurrencyChangedSignal>(OnWalletCurrencyChanged);
            _signalBus.TryUnsubscribe<QuestActivatedSignal>(OnQuestActivated);
        }

        private void OnQuestActivated(QuestActivatedSignal signal)
        {
            if (signal?.Quest == null)
            {
                return;
            }

            // Синхронизируем прогресс Collect-целей для только что активированного квеста
            SyncCollectObjectivesForQuestFromWallet(signal.Quest);
        }

        private void OnWalletCurrencyChanged(WalletCurrencyChangedSignal signal)
        {
            var evt = signal?.Event;
            if (evt == null)
            {
                return;
            }

            // Учитываем только увеличения, чтобы уменьшения времени/распада не ломали Collect-цели
            if (evt.Delta <= 0)
            {
                return;
            }

            OnItemAdded(evt.CurrencyId, evt.Delta);
        }

        private void OnItemAdded(Core.Uids.Uid itemId, long amount)
        {
            // Автоматически обновляем прогресс квестов при сборе предметов
            var activeQuests = _questService.GetActiveQuests();
            foreach (var quest in activeQuests)
            {
                var collectObjectives = quest.Objectives;
                foreach (var objective in collectObjectives)
                {
                    // Обрабатываем целевые объекты Collect, если целевой предмет совпадает и цель еще не завершена
                    if (objective.Type == Db.Quests.ObjectiveType.Collect &&
                        objective.TargetId == itemId &&
                        !objective.IsCompleted)
                    {
                        // Amount is the change, not the new balance. Gaining 5 items adds 5
                        // progress.
                        _questService.AddObjectiveProgress(quest.QuestId, objective.ObjectiveId, amount);
                    }
                }
            }
        }

        /// <summary>
        /// Синхронизирует прогресс всех активных Collect-целей с текущим кошельком игрока.
        /// </summary>
        private void SyncAllActiveCollectObjectivesFromWallet()
        {
            var playerWallet = _walletService.GetOrCreatePlayer();
            var activeQuests = _questService.GetActiveQuests();

            foreach (var quest in activeQuests)
            {
                // Unlike the event path, completed objectives are included here. Max still keeps
                // their progress from going down.
                foreach (var objective in quest.Objectives
                    .Where(o => o.Type == Db.Quests.ObjectiveType.Collect))
                {
                    long currentInWallet = playerWallet.Get(objective.TargetId);
                    // Прогресс цели не должен быть меньше, чем сейчас лежит в кошельке,
                    // но и не должен быть уменьшен (чтобы не отменить уже выполненную цель)
                    if (currentInWallet > 0)
                    {
                        // Worked number: progress 7 with 4 in the wallet stays 7, while progress 2
                        // with 4 in the wallet becomes 4.
                        long newProgress = Math.Max(objective.CurrentProgress, currentInWallet);
                        _questService.UpdateObjectiveProgress(quest.QuestId, objective.ObjectiveId, newProgress);
                    }
                }
            }
        }

        /// <summary>
        /// Синхронизирует Collect-цели только для одного квеста.
        /// </summary>
        private void SyncCollectObjectivesForQuestFromWallet(Quest quest)
        {
            var playerWallet = _walletService.GetOrCreatePlayer();

            foreach (var objective in quest.Objectives
                .Where(o => o.Type == Db.Quests.ObjectiveType.Collect))
            {
                long currentInWallet = playerWallet.Get(objective.TargetId);
                if (currentInWallet > 0)
                {
                    long newProgress = Math.Max(objective.CurrentProgress, currentInWallet);
                    _questService.UpdateObjectiveProgress(quest.QuestId, objective.ObjectiveId, newProgress);
                }
            }
        }

        /// <summary>
        /// Проверяет инвентарь на наличие предметов для целей Collect
        /// </summary>
        public void CheckInventory(Core.Uids.Uid itemId, long currentAmount)
        {
            var activeQuests = _questService.GetActiveQuests();
            foreach (var quest in activeQuests)
            {
                var collectObjectives = quest.Objectives.Where(o => 
                    o.Type == Db.Quests.ObjectiveType.Collect && 
                    o.TargetId == itemId &&
                    !o.IsCompleted);

                foreach (var objective in collectObjectives)
                {
                    // Используем максимум между текущим прогрессом и количеством в инвентаре
                    long newProgress = Math.Max(objective.CurrentProgress, currentAmount);
                    _questService.UpdateObjectiveProgress(quest.QuestId, objective.ObjectiveId, newProgress);
                }
            }
        }
    }
}
