/*
 * Runs a UI Toolkit quest journal: it shows the quests of one status tab as a list and shows the
 * selected quest's details, objectives and rewards in a side panel, building each part from
 * templates loaded from Resources. Zenject's Initialize loads the templates. InitializeUI must
 * then be called with the root to bind the named elements, hook up the buttons and subscribe to
 * the view model's three quest collections. Until that call, the refresh, Show and Toggle methods
 * do nothing, because the container and root are still null. Each refresh rebuilds the list from
 * scratch and selects its first quest, which redraws the details and notifies the view model. Show
 * and Hide switch the root's display and the cursor lock.
 */
using Game.Quests.Domain;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Quests
{
    /// <summary>
    /// Контроллер журнала квестов в стиле Ghost of Tsushima.
    /// Обрабатывает UI логику, навигацию и взаимодействие с ViewModel.
    /// </summary>
    public class QuestJournalController : IInitializable, System.IDisposable
    {
        private readonly QuestViewModel _questViewModel;
        /// <summary>
        /// Holds the three count-change subscriptions made in InitializeUI, which Dispose ends; the
        /// button click handlers are not added here.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        // UI элементы
        private VisualElement _root;
        private VisualElement _questListContainer;
        private VisualElement _questDetailsContent;
        private Button _tabAvailable;
        private Button _tabActive;
        private Button _tabCompleted;
        private Button _closeButton;

        // Templates
        private VisualTreeAsset _questListItemTemplate;
        /// <summary>
        /// Templates other than the list item are only null-checked where they are used, so a
        /// missing one leaves its part of the details empty with no warning.
        /// </summary>
        private VisualTreeAsset _questDetailsPanelTemplate;
        private VisualTreeAsset _questObjectiveItemTemplate;
        private VisualTreeAsset _questRewardItemTemplate;

        // Состояние
        private QuestStatus _currentTab = QuestStatus.Available;
        /// <summary>
        /// The quest whose details are shown; the row highlight in UpdateSelectedItemVisuals is
        /// found from this value.
        /// </summary>
        private Quest _selectedQuest;

        public QuestJournalController(QuestViewModel questViewModel)
        {
            _questViewModel = questViewModel;
        }

        /// <summary>
        /// Инициализация контроллера.
        /// </summary>
        public void Initialize()
        {
            // Loading templates here keeps every builder method to a null check, and each skips
            // its work when its template is absent.
            LoadTemplates();
        }

        public void Dispose()
        {
            _disposables?.Dispose();
        }

        /// <summary>
        /// Инициализация UI с root элементом.
        /// </summary>
        public void InitializeUI(VisualElement root)
        {
            _root = root;

            // Получаем элементы по именам
            _questListContainer = _root.Q<VisualElement>("quest-list-container");
            // Q returns the first descendant with that name or null; the UXML must contain all six
            // names, or the handler and subscription lines below throw.
            _questDetailsContent = _root.Q<VisualElement>("quest-details-content");
            _tabAvailable = _root.Q<Button>("tab-available");
            _tabActive = _root.Q<Button>("tab-active");
            _tabCompleted = _root.Q<Button>("tab-completed");
            _closeButton = _root.Q<Button>("close-button");

            // Настраиваем обработчики событий
            _tabAvailable.clicked += () => SwitchTab(QuestStatus.Available);
            // Each lambda captures its own status; calling InitializeUI a second time would add a
            // second set of handlers and subscriptions.
            _tabActive.clicked += () => SwitchTab(QuestStatus.Active);
            _tabCompleted.clicked += () => SwitchTab(QuestStatus.Completed);
            _closeButton.clicked += OnCloseClicked;

            // Подписываемся на изменения в ViewModel
            _questViewModel.AvailableQuests.ObserveCountChanged().Subscribe(_ => RefreshCurrentTab()).AddTo(_disposables);
            _questViewModel.ActiveQuests.ObserveCountChanged().Subscribe(_ => RefreshCurrentTab()).AddTo(_disposables);
            _questViewModel.CompletedQuests.ObserveCountChanged().Subscribe(_ => RefreshCurrentTab()).AddTo(_disposables);

            // Инициализируем UI
            RefreshCurrentTab();
        }

        /// <summary>
        /// Загружает VisualTreeAsset templates из Resources.
        /// </summary>
        private void LoadTemplates()
        {
            // Resources paths are relative to a Resources folder and omit the file extension.
            _questListItemTemplate = Resources.Load<VisualTreeAsset>("Prefabs/Ui/Quests/QuestListItem");
            _questDetailsPanelTemplate = Resources.Load<VisualTreeAsset>("Prefabs/Ui/Quests/QuestDetailsPanel");
            _questObjectiveItemTemplate = Resources.Load<VisualTreeAsset>("Prefabs/Ui/Quests/QuestObjectiveItem");
            _questRewardItemTemplate = Resources.Load<VisualTreeAsset>("Prefabs/Ui/Quests/QuestRewardItem");
            
            // Проверяем, что шаблоны загружены
            if (_questListItemTemplate == null)
            {

                // Only the list-item template is reported, since without it the quest list stays
                // empty.
                Debug.LogWarning("[QuestJournalController] QuestListItem template not found in Resources");
            }
        }

        /// <summary>
        /// Переключает вкладку.
        /// </summary>
        private void SwitchTab(QuestStatus status)
        {
            _currentTab = status;
            
            // Обновляем визуальное состояние кнопок
            _tabAvailable.RemoveFromClassList("quest-tab-active");
            _tabActive.RemoveFromClassList("quest-tab-active");
            _tabCompleted.RemoveFromClassList("quest-tab-active");

            // InProgress shares the Active button because RefreshCurrentTab and GetQuestIndex both
            // map it to ActiveQuests.
            switch (status)
            {
                case QuestStatus.Available:
                    _tabAvailable.AddToClassList("quest-tab-active");
                    break;
                case QuestStatus.Active:
                case QuestStatus.InProgress:
                    _tabActive.AddToClassList("quest-tab-active");
                    break;
                case QuestStatus.Completed:
                    _tabCompleted.AddToClassList("quest-tab-active");
                    break;
            }

            RefreshCurrentTab();
        }

        /// <summary>
        /// Обновляет текущую вкладку.
        /// </summary>
        private void RefreshCurrentTab()
        {
            // Guards calls made by Show or by a subscription before InitializeUI has bound the
            // container.
            if (_questListContainer == null) return;

            // Clearing removes the old rows together with their click callbacks, so rebuilding
            // does not pile up handlers.
            _questListContainer.Clear();

            // A tab outside the four known statuses gets an empty sequence, which leaves the list
            // empty and clears the details.
            var quests = _currentTab switch
            {
                QuestStatus.Available => _questViewModel.AvailableQuests,
                QuestStatus.Active => _questViewModel.ActiveQuests,
                QuestStatus.InProgress => _questViewModel.ActiveQuests,
                QuestStatus.Completed => _questViewModel.CompletedQuests,
                _ => Enumerable.Empty<Quest>()
            };

            // Rows are added in collection order, and GetQuestIndex relies on that order to match
            // a quest to its row.
            foreach (var quest in quests)
            {
                CreateQuestListItem(quest);
            }

            // Выбираем первый квест если есть
            var firstQuest = quests.FirstOrDefault();
            // Every rebuild reselects the first quest, so a quest the user picked is replaced
            // whenever any count changes.
            if (firstQuest != null)
            {
                SelectQuest(firstQuest);
            }
            else
            {
                ClearQuestDetails();
            }
        }

        /// <summary>
        /// Создает элемент списка квестов.
        /// </summary>
        private void CreateQuestListItem(Quest quest)
        {
            // With no template the row is skipped, but RefreshCurrentTab still selects the first
            // quest and shows its details.
            if (_questListItemTemplate == null) return;

            // CloneTree returns a wrapping container; the click is registered on the inner named
            // element, while the wrapper is what gets added to the list.
            var questItem = _questListItemTemplate.CloneTree();
            var questListItem = questItem.Q<VisualElement>("quest-list-item");
            
            // Настраиваем содержимое
            var questTypeLabel = questListItem.Q<Label>("quest-type");
            var questNameLabel = questListItem.Q<Label>("quest-name");
            var progressContainer = questListItem.Q<VisualElement>("quest-progress-container");
            var progressBarFill = questListItem.Q<VisualElement>("quest-progress-bar-fill");
            var progressText = questListItem.Q<Label>("quest-progress-text");

            questTypeLabel.text = $"[{GetQuestTypeString(quest.Type)}]";
            questNameLabel.text = quest.Name;

            // Показываем прогресс только для активных квестов
            if (_currentTab == QuestStatus.Active || _currentTab == QuestStatus.InProgress)
            {
                // The progress is treated as a fraction: 0.5 gives a 50% bar width and the text
                // "50%".
                var progress = quest.GetOverallProgress();
                progressBarFill.style.width = Length.Percent(progress * 100);
                progressText.text = $"{progress * 100:F0}%";
                progressContainer.style.display = DisplayStyle.Flex;
            }
            else
            {
                // Rows on the Available and Completed tabs hide the progress block entirely.
                progressContainer.style.display = DisplayStyle.None;
            }

            // Обработчик клика
            questListItem.RegisterCallback<ClickEvent>(evt => SelectQuest(quest));

            _questListContainer.Add(questItem);
        }

        /// <summary>
        /// Выбирает квест и отображает его детали.
        /// </summary>
        private void SelectQuest(Quest quest)
        {
            // Stored before the visuals update because UpdateSelectedItemVisuals reads this field
            // to find the row.
            _selectedQuest = quest;
            
            // Обновляем визуальное состояние выбранного элемента
            UpdateSelectedItemVisuals();
            
            // Отображаем детали квеста
            ShowQuestDetails(quest);
            
            // Уведомляем ViewModel
            _questViewModel.SelectQuest(quest);
        }

        /// <summary>
        /// Обновляет визуальное состояние выбранного элемента.
        /// </summary>
        private void UpdateSelectedItemVisuals()
        {
            if (_questListContainer == null) return;

            // Query by name gathers rows in tree order, which is the order CreateQuestListItem
            // added them.
            var questItems = _questListContainer.Query<VisualElement>("quest-list-item").ToList();
            
            // Убираем выделение у всех элементов
            foreach (var item in questItems)
            {
                item.RemoveFromClassList("quest-list-item-selected");
            }

            // Выделяем выбранный элемент
            if (_selectedQuest != null)
            {
                // If the selected quest is third in the current collection, the index is 2 and the
                // third row is highlighted; a -1 index or an empty row list leaves nothing
                // highlighted.
                var selectedIndex = GetQuestIndex(_selectedQuest);
                if (selectedIndex >= 0 && selectedIndex < questItems.Count)
                {
                    questItems[selectedIndex].AddToClassList("quest-list-item-selected");
                }
            }
        }

        /// <summary>
        /// Получает индекс квеста в текущем списке.
        /// </summary>
        private int GetQuestIndex(Quest quest)
        {
            var quests = _currentTab switch
            {
                QuestStatus.Available => _questViewModel.AvailableQuests,
                QuestStatus.Active => _questViewModel.ActiveQuests,
                QuestStatus.InProgress => _questViewModel.ActiveQuests,
                QuestStatus.Completed => _questViewModel.CompletedQuests,
                _ => Enumerable.Empty<Quest>()
            };

            // Matching by QuestId rather than by reference finds the quest even when the
            // collection holds a different object with the same id.
            return quests.ToList().FindIndex(q => q.QuestId == quest.QuestId);
        }

        /// <summary>
        /// Отображает детальную информацию о квесте.
        /// </summary>
        private void ShowQuestDetails(Quest quest)
        {
            // Returning before the Clear leaves any earlier details on screen when the panel
            // template is missing.
            if (_questDetailsPanelTemplate == null) return;

            // Clearing first keeps a single details panel in the content area.
            _questDetailsContent.Clear();

            var detailsPanel = _questDetailsPanelTemplate.CloneTree();
            
            // Заполняем основную информацию
            var titleLabel = detailsPanel.Q<Label>("quest-title");
            var typeLabel = detailsPanel.Q<Label>("quest-type");
            var descriptionLabel = detailsPanel.Q<Label>("quest-description");
            var questGiverLabel = detailsPanel.Q<Label>("quest-giver");
            var requiredLevelLabel = detailsPanel.Q<Label>("quest-level");

            titleLabel.text = quest.Name;
            typeLabel.text = $"[{GetQuestTypeString(quest.Type)}]";
            descriptionLabel.text = quest.Description;
            requiredLevelLabel.text = $"Требуемый уровень: {quest.RequiredPlayerLevel}";
            // The giver is shown by its raw id.
            questGiverLabel.text = $"Квестодатель: {quest.QuestGiverId}";

            // Заполняем цели квеста
            var objectivesContainer = detailsPanel.Q<VisualElement>("objectives-container");
            foreach (var objective in quest.Objectives)
            {
                CreateObjectiveItem(objectivesContainer, objective);
            }

            // Заполняем награды
            var rewardsContainer = detailsPanel.Q<VisualElement>("rewards-container");
            foreach (var reward in quest.Rewards)
            {
                CreateRewardItem(rewardsContainer, reward);
            }

            // The panel is attached only after all of its labels and lists are filled.
            _questDetailsContent.Add(detailsPanel);
        }

        /// <summary>
        /// Создает элемент цели квеста.
        /// </summary>
        private void CreateObjectiveItem(VisualElement container, QuestObjective objective)
        {
            if (_questObjectiveItemTemplate == null) return;

            var objectiveItem = _questObjectiveItemTemplate.CloneTree();
            // This inner element is used only to mark a completed objective.
            var objectiveContainer = objectiveItem.Q<VisualElement>("objective-item");
            
            var checkbox = objectiveItem.Q<Label>("objective-checkbox");
            var description = objectiveItem.Q<Label>("objective-description");
            var progressBar = objectiveItem.Q<VisualElement>("objective-progress-bar-fill");
            var progressText = objectiveItem.Q<Label>("objective-progress-text");

            checkbox.text = objective.IsCompleted ? "☑" : "☐";
            description.text = objective.Description;
            
            // The bar uses the fraction while the text shows raw counts; a value of 0.6 fills 60%
            // while the text reads, for example, 3/5.
            var progress = objective.GetProgressPercent();
            progressBar.style.width = Length.Percent(progress * 100);
            progressText.text = $"{objective.CurrentProgress}/{objective.RequiredProgress}";

            if (objective.IsCompleted)
            {
                checkbox.AddToClassList("objective-checkbox-completed");
                objectiveContainer.AddToClassList("objective-item-completed");
            }

            container.Add(objectiveItem);
        }

        /// <summary>
        /// Создает элемент награды.
        /// </summary>
        private void CreateRewardItem(VisualElement container, QuestReward reward)
        {
            // A missing template makes the rewards list empty without a warning.
            if (_questRewardItemTemplate == null) return;

            var rewardItem = _questRewardItemTemplate.CloneTree();
            
            var rewardName = rewardItem.Q<Label>("reward-name");
            var rewardAmount = rewardItem.Q<Label>("reward-amount");

            rewardName.text = GetRewardName(reward);
            // An amount of 100 is shown as "x100".
            rewardAmount.text = $"x{reward.Amount}";

            container.Add(rewardItem);
        }

        /// <summary>
        /// Очищает детали квеста.
        /// </summary>
        private void ClearQuestDetails()
        {
            // Null-conditional because the details element may be unbound when a refresh finds no
            // quests.
            _questDetailsContent?.Clear();
        }

        /// <summary>
        /// Получает строковое представление типа квеста.
        /// </summary>
        private string GetQuestTypeString(Db.Quests.QuestType type)
        {
            // Types not listed here fall back to the "Неизвестный" label.
            return type switch
            {
                Db.Quests.QuestType.Main => "Основной",
                Db.Quests.QuestType.Side => "Побочный",
                Db.Quests.QuestType.Daily => "Ежедневный",
                Db.Quests.QuestType.Gathering => "Сбор",
                Db.Quests.QuestType.Hunting => "Охота",
                Db.Quests.QuestType.Delivery => "Доставка",
                Db.Quests.QuestType.Cooking => "Готовка",
                Db.Quests.QuestType.Cleaning => "Уборка",
                Db.Quests.QuestType.Trading => "Торговля",
                Db.Quests.QuestType.Exploration => "Исследование",
                _ => "Неизвестный"
            };
        }

        /// <summary>
        /// Получает название награды.
        /// </summary>
        private string GetRewardName(QuestReward reward)
        {
            // Only item rewards include an id in their name; the other types use a fixed label.
            return reward.Type switch
            {
                Db.Quests.RewardType.Currency => "Золото",
                Db.Quests.RewardType.Item => $"Предмет ({reward.RewardId})",
                Db.Quests.RewardType.Reputation => "Репутация",
                Db.Quests.RewardType.Experience => "Опыт",
                _ => "Неизвестная награда"
            };
        }

        /// <summary>
        /// Обработчик нажатия кнопки закрытия.
        /// </summary>
        private void OnCloseClicked()
        {
            // Closing goes through Hide, so the cursor is locked again.
            Hide();
        }

        /// <summary>
        /// Показывает журнал квестов.
        /// </summary>
        public void Show()
        {
            // Before InitializeUI the root is null and opening does nothing.
            if (_root != null)
            {
                _root.style.display = DisplayStyle.Flex;
                // Refreshing on open picks up progress changes that the count-change subscriptions
                // never report.
                RefreshCurrentTab();
                
                // Разблокируем курсор при открытыии журнала
                Cursor.visible = true;
                // Unlocking here lets the cursor reach the journal's buttons; Hide reverses it.
                Cursor.lockState = CursorLockMode.None;
                
                Debug.Log("[QuestJournalController] Журнал открыт, курсор разблокирован");
            }
        }

        /// <summary>
        /// Скрывает журнал квестов.
        /// </summary>
        public void Hide()
        {
            // The None check makes a repeated Hide skip locking the cursor again and skip the log,
            // whereas Show has no such check.
            if (_root != null && _root.style.display != DisplayStyle.None)
            {
                _root.style.display = DisplayStyle.None;
                
                // Блокируем курсор при закрытии журнала
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
                
                Debug.Log("[QuestJournalController] Журнал закрыт, курсор заблокирован");
            }
        }

        /// <summary>
        /// Переключает отображение журнала.
        /// </summary>
        public void Toggle()
        {
            if (_root != null)
            {
                // This reads the inline display value set by Show and Hide, not the style resolved
                // from stylesheets.
                if (_root.style.display == DisplayStyle.None)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
            }
        }

        /// <summary>
        /// Проверяет, открыт ли журнал.
        /// </summary>
        public bool IsOpen()
        {
            // Only an inline Flex, as set by Show, counts as open.
            return _root != null && _root.style.display == DisplayStyle.Flex;
        }
    }
}
