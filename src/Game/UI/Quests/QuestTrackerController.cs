/*
 * Shows a HUD list of active quests and their objectives, built from a cloned item template and
 * kept in a dictionary keyed by the quest id string. Changes to the view model's active quest
 * collection rebuild or patch the list, with a rebuild capped at MaxVisibleQuests. The tracker
 * root is shown or hidden through CSS classes and delayed display changes. Enter and exit looks
 * use scheduled class swaps, so a removal takes effect only after 300 ms. Objective progress
 * arrives separately through UpdateObjectiveProgress, which edits the labels of an existing item
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Quests.Domain;
using UniRx;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Quests
{
    public class QuestTrackerController : IInitializable, IDisposable
    {
        private readonly QuestViewModel _questViewModel;

        private VisualElement _root;
        private VisualElement _trackerList;
        private VisualTreeAsset _trackerItemTemplate;
        private readonly CompositeDisposable _disposables = new();
        /// <summary>
        /// Maps quest id strings to the cloned wrapper for each quest. Its count decides whether
        /// the tracker is hidden after a removal.
        /// </summary>
        private Dictionary<string, VisualElement> _trackerItems = new();

        /// <summary>
        /// Only RefreshAllQuests applies this cap; OnQuestAdded adds an item without checking it.
        /// </summary>
        private const int MaxVisibleQuests = 5;

        public QuestTrackerController(QuestViewModel questViewModel)
        {
            _questViewModel = questViewModel;
        }

        public void Initialize()
        {
            EnsureTemplatesLoaded();
        }

        public void Dispose()
        {
            _disposables?.Dispose();
        }

        /// <summary>
        /// Called by the view with the tracker container. In UniRx a count change accompanies every
        /// add and remove, so the list is also fully rebuilt on each such change.
        /// </summary>
        public void InitializeUI(VisualElement root)
        {
            _root = root;
            _trackerList = _root.Q<VisualElement>("quest-tracker-list");

            EnsureTemplatesLoaded();

            _questViewModel.ActiveQuests
                .ObserveAdd()
                .Subscribe(change => OnQuestAdded(change.Value))
                .AddTo(_disposables);

            _questViewModel.ActiveQuests
                .ObserveRemove()
                .Subscribe(change => OnQuestRemoved(change.Value))
                .AddTo(_disposables);

            _questViewModel.ActiveQuests
                .ObserveReset()
                .Subscribe(_ => RefreshAllQuests())
                .AddTo(_disposables);

            _questViewModel.ActiveQuests
                .ObserveCountChanged()
                .Subscribe(_ => RefreshAllQuests())
                .AddTo(_disposables);

            // Fills the list with quests that were already active before the subscriptions were
            // made.
            RefreshAllQuests();
        }

        /// <summary>
        /// Skips quests that already have an item, which can happen when a rebuild for the same
        /// change has already created it.
        /// </summary>
        private void OnQuestAdded(Quest quest)
        {
            if (_trackerItems.ContainsKey(quest.QuestId.ToString()))
            {
                return;
            }

            CreateTrackerItem(quest);
            ShowTracker();
        }

        private void OnQuestRemoved(Quest quest)
        {
            RemoveTrackerItem(quest.QuestId.ToString());
        }

        /// <summary>
        /// Recreates items for at most the first MaxVisibleQuests active quests, then shows or
        /// hides the root based on whether any quest is active at all. For example, with 7 active
        /// quests, 5 items are created and the tracker is shown.
        /// </summary>
        private void RefreshAllQuests()
        {
            if (_trackerList == null)
            {
                return;
            }

            EnsureTemplatesLoaded();
            _trackerList.Clear();
            _trackerItems.Clear();
            var visibleQuests = _questViewModel.ActiveQuests.Take(MaxVisibleQuests);

            foreach (var quest in visibleQuests)
            {
                CreateTrackerItem(quest);
            }

            if (!_questViewModel.ActiveQuests.Any())
            {
                HideTracker();
            }
            else
            {
                ShowTracker();
            }
        }

        /// <summary>
        /// Builds one tracker item from a template with elements named tracker-item,
        /// tracker-quest-name and tracker-objectives-list. The item starts with the exit class and
        /// swaps to the enter class 50 ms after being added, so any USS transition between those
        /// classes can play as an entrance.
        /// </summary>
        private void CreateTrackerItem(Quest quest)
        {
            if (_trackerList == null)
            {
                return;
            }

            EnsureTemplatesLoaded();

            if (_trackerItemTemplate == null)
            {
                return;
            }

            var wrapper = _trackerItemTemplate.CloneTree();
            var trackerItem = wrapper.Q<VisualElement>("tracker-item");
            var questNameLabel = wrapper.Q<Label>("tracker-quest-name");
            var objectivesList = wrapper.Q<VisualElement>("tracker-objectives-list");

            questNameLabel.text = quest.Name;

            foreach (var objective in quest.Objectives)
            {
                CreateTrackerObjective(objectivesList, objective, quest.QuestId.ToString());
            }

            // The compact class depends on the active count at creation time. With 4 or more
            // active quests, each item created then is compact, while earlier items keep their
            // class until the next rebuild.
            if (_questViewModel.ActiveQuests.Count > 3)
            {
                trackerItem.AddToClassList("tracker-item-compact");
            }

            trackerItem.AddToClassList("tracker-item-exit");
            _trackerList.Add(wrapper);

            trackerItem.schedule.Execute(() =>
            {
                trackerItem.RemoveFromClassList("tracker-item-exit");
                trackerItem.AddToClassList("tracker-item-enter");
            }).StartingIn(50);

            // Stored under the same key form used for removal and for progress updates.
            _trackerItems[quest.QuestId.ToString()] = wrapper;
        }

        private void EnsureTemplatesLoaded()
        {
            if (_trackerItemTemplate != null)
            {
                return;
            }

            _trackerItemTemplate = Resources.Load<VisualTreeAsset>("Prefabs/Ui/Quests/QuestTrackerItem");
            if (_trackerItemTemplate == null)
            {
                Debug.LogWarning("[QuestTrackerController] QuestTrackerItem template not found in Resources");
            }
        }

        /// <summary>
        /// Rows are named objective-{ObjectiveId}, which is how UpdateObjectiveProgress finds them
        /// later. The three labels are told apart by their classes, and the progress label shows
        /// current over required, for example 3/10.
        /// </summary>
        private void CreateTrackerObjective(VisualElement container, QuestObjective objective, string questId)
        {
            var objectiveContainer = new VisualElement();
            objectiveContainer.AddToClassList("tracker-objective");
            objectiveContainer.name = $"objective-{objective.ObjectiveId}";

            var checkbox = new Label(objective.IsCompleted ? "☑" : "☐");
            checkbox.AddToClassList("tracker-objective-checkbox");

            if (objective.IsCompleted)
            {
                checkbox.AddToClassList("tracker-objective-checkbox-completed");
            }

            var objectiveText = new Label(objective.Description);
            objectiveText.AddToClassList("tracker-objective-text");

            if (objective.IsCompleted)
            {
                objectiveText.AddToClassList("tracker-objective-text-completed");
            }

            var progress = new Label($"{objective.CurrentProgress}/{objective.RequiredProgress}");
            progress.AddToClassList("tracker-objective-progress");

            objectiveContainer.Add(checkbox);
            objectiveContainer.Add(objectiveText);
            objectiveContainer.Add(progress);
            container.Add(objectiveContainer);
        }

        /// <summary>
        /// Applies the exit class at once, then removes the element and the dictionary entry after
        /// 300 ms. Until then the id still counts as present, so OnQuestAdded skips an add for the
        /// same quest in that window.
        /// </summary>
        private void RemoveTrackerItem(string questId)
        {
            if (!_trackerItems.TryGetValue(questId, out var itemElement))
            {
                return;
            }

            var trackerItem = itemElement.Q<VisualElement>("tracker-item");
            trackerItem.RemoveFromClassList("tracker-item-enter");
            trackerItem.AddToClassList("tracker-item-exit");

            trackerItem.schedule.Execute(() =>
            {
                _trackerList.Remove(itemElement);
                _trackerItems.Remove(questId);

                // Hides the tracker only when this was the last item.
                if (_trackerItems.Count == 0)
                {
                    HideTracker();
                }
            }).StartingIn(300);
        }

        /// <summary>
        /// Updates an existing row in place and ignores unknown quests or objectives. Completion
        /// only adds classes and never removes them, so a row keeps its completed look even if a
        /// later call passes isCompleted as false; only the checkbox text changes back.
        /// </summary>
        public void UpdateObjectiveProgress(string questId, string objectiveId, long currentProgress, long requiredProgress, bool isCompleted)
        {
            if (!_trackerItems.TryGetValue(questId, out var itemElement))
            {
                return;
            }

            var objectivesList = itemElement.Q<VisualElement>("tracker-objectives-list");
            var objectiveElement = objectivesList.Q<VisualElement>($"objective-{objectiveId}");

            if (objectiveElement == null)
            {
                return;
            }

            var checkbox = objectiveElement.Q<Label>(null, "tracker-objective-checkbox");
            var objectiveText = objectiveElement.Q<Label>(null, "tracker-objective-text");
            var progress = objectiveElement.Q<Label>(null, "tracker-objective-progress");

            checkbox.text = isCompleted ? "☑" : "☐";

            if (isCompleted)
            {
                checkbox.AddToClassList("tracker-objective-checkbox-completed");
                objectiveText.AddToClassList("tracker-objective-text-completed");
                objectiveElement.AddToClassList("tracker-objective-completed-glow");
            }

            progress.text = $"{currentProgress}/{requiredProgress}";

            // Adds a class for 500 ms so that an update can be highlighted. Each call schedules
            // its own removal.
            objectiveElement.AddToClassList("tracker-objective-updated");
            objectiveElement.schedule.Execute(() =>
            {
                objectiveElement.RemoveFromClassList("tracker-objective-updated");
            }).StartingIn(500);
        }

        /// <summary>
        /// Display is set to Flex at once. A pending hide sets None only if no items exist when it
        /// fires.
        /// </summary>
        private void ShowTracker()
        {
            if (_root == null)
            {
                return;
            }

            _root.RemoveFromClassList("quest-tracker-hide");
            _root.AddToClassList("quest-tracker-show");
            _root.style.display = DisplayStyle.Flex;
        }

        /// <summary>
        /// Swaps the classes at once but sets display to None only after 300 ms, and only if there
        /// are still no items. A quest added during that delay therefore keeps the tracker visible.
        /// </summary>
        private void HideTracker()
        {
            if (_root == null)
            {
                return;
            }

            _root.RemoveFromClassList("quest-tracker-show");
            _root.AddToClassList("quest-tracker-hide");

            _root.schedule.Execute(() =>
            {
                if (_trackerItems.Count == 0)
                {
                    _root.style.display = DisplayStyle.None;
                }
            }).StartingIn(300);
        }

        /// <summary>
        /// Public entry point for a full rebuild.
        /// </summary>
        public void Refresh()
        {
            RefreshAllQuests();
        }
    }
}
