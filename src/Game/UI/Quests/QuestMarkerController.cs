/*
 * Places one absolutely positioned UI Toolkit marker over the screen point of each active quest's
 * world target. Markers are cloned from a template and kept in a dictionary keyed by the quest id
 * string. Add, remove, reset and count-change notifications from the view model's active quest
 * collection keep that dictionary and the container in step. Each late tick projects every target
 * through the player's camera. It hides markers that have no target, lie behind the camera or fall
 * off screen, and writes rounded left/top pixel offsets for the rest. InitializeUI must run before
 * any marker can exist, because the container and subscriptions are set up there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Db.Quests;
using Game.Characters.Interfaces;
using Game.Quests.Application;
using Game.Quests.Domain;
using UniRx;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Quests
{
    public class QuestMarkerController : IInitializable, IDisposable, ILateTickable
    {
        private readonly QuestViewModel _questViewModel;
        private readonly IQuestMarkerService _markerService;
        private readonly IQuestsBase _questsBase;
        private readonly IPlayer _player;

        private VisualElement _root;
        private VisualElement _markerContainer;
        private VisualTreeAsset _markerTemplate;
        private Camera _camera;
        /// <summary>
        /// Holds the collection subscriptions made in InitializeUI; Dispose releases them together.
        /// </summary>
        private readonly CompositeDisposable _disposables = new();

        /// <summary>
        /// Per-quest marker state. TargetPosition is the unrounded top-left computed this frame,
        /// CurrentPosition is the rounded value last written to the style, and IsVisible decides
        /// whether the element is shown.
        /// </summary>
        private class MarkerData
        {
            public VisualElement Element;
            public Vector2 CurrentPosition;
            public Vector2 TargetPosition;
            public bool IsVisible;
        }

        /// <summary>
        /// Keyed by QuestId.ToString(). The same key form is used on add, on remove and in the
        /// per-frame lookup, so all three must agree.
        /// </summary>
        private Dictionary<string, MarkerData> _markers = new();
        /// <summary>
        /// Root size in UI units, used to scale screen pixels to panel coordinates. It stays zero
        /// until UpdateUISizes runs, and CalculateTargetPositions does nothing while either
        /// dimension is not positive.
        /// </summary>
        private float _uiWidth;
        private float _uiHeight;

        /// <summary>
        /// Marker edge length in UI units. Half of it is subtracted so that the marker's centre,
        /// not its corner, lands on the target.
        /// </summary>
        private const float MARKER_SIZE = 24f;

        public QuestMarkerController(
            QuestViewModel questViewModel,
            IQuestMarkerService markerService,
            IQuestsBase questsBase,
            IPlayer player)
        {
            _questViewModel = questViewModel;
            _markerService = markerService;
            _questsBase = questsBase;
            _player = player;
        }

        /// <summary>
        /// Loads the template and caches the player's camera; LateTick draws nothing until the
        /// camera is set.
        /// </summary>
        public void Initialize()
        {
            EnsureTemplatesLoaded();
            _camera = _player.GetCamera();
        }

        /// <summary>
        /// The geometry callback is unregistered only if InitializeUI has set a root; the
        /// collection subscriptions are then dropped.
        /// </summary>
        public void Dispose()
        {
            if (_root != null)
            {
                _root.UnregisterCallback<GeometryChangedEvent>(OnRootGeometryChanged);
            }

            _disposables?.Dispose();
        }

        /// <summary>
        /// Called by the view with its document root. Sizes are read before the geometry callback
        /// is registered, so a size is available at once when layout is already resolved. Later
        /// layout changes update it through the callback.
        /// </summary>
        public void InitializeUI(VisualElement root)
        {
            _root = root;
            UpdateUISizes();
            _root.RegisterCallback<GeometryChangedEvent>(OnRootGeometryChanged);
            _markerContainer = _root.Q<VisualElement>("quest-marker-container");

            // When the document has no container with this name, one is built to cover the whole
            // root. Its picking is ignored so that it does not catch pointer events.
            if (_markerContainer == null)
            {
                _markerContainer = new VisualElement();
                _markerContainer.name = "quest-marker-container";
                _markerContainer.style.position = Position.Absolute;
                _markerContainer.style.width = new Length(100, LengthUnit.Percent);
                _markerContainer.style.height = new Length(100, LengthUnit.Percent);
                _markerContainer.pickingMode = PickingMode.Ignore;
                _root.Add(_markerContainer);
            }

            // Repeats the load, which does nothing once the template is cached. Without a
            // template, both RefreshAllMarkers and CreateMarker return early.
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
                .Subscribe(_ => RefreshAllMarkers())
                .AddTo(_disposables);

            // In UniRx a count change also fires on each add and remove, so every such change also
            // triggers a full rebuild of all markers.
            _questViewModel.ActiveQuests
                .ObserveCountChanged()
                .Subscribe(_ => RefreshAllMarkers())
                .AddTo(_disposables);

            // Builds markers for quests that were already active before the subscriptions existed.
            RefreshAllMarkers();
        }

        /// <summary>
        /// Runs once per frame after the update pass. Nothing happens until the container, the
        /// camera and at least one marker exist.
        /// </summary>
        public void LateTick()
        {
            if (_markerContainer == null || _camera == null || _markers.Count == 0)
            {
                return;
            }

            // Targets must be computed first, because ApplyMarkerPositionsUI only reads IsVisible
            // and TargetPosition.
            CalculateTargetPositions();
            ApplyMarkerPositionsUI();
        }

        private void OnQuestAdded(Quest quest)
        {
            CreateMarker(quest);
        }

        private void OnQuestRemoved(Quest quest)
        {
            // Uses the same string key form as CreateMarker. A quest without a marker is ignored.
            RemoveMarker(quest.QuestId.ToString());
        }

        /// <summary>
        /// Rebuilds from scratch. Clearing the container removes every marker element, and clearing
        /// the dictionary lets CreateMarker add each active quest again instead of skipping it as a
        /// duplicate.
        /// </summary>
        private void RefreshAllMarkers()
        {
            if (_markerContainer == null || _markerTemplate == null)
            {
                return;
            }

            _markerContainer.Clear();
            _markers.Clear();

            foreach (var quest in _questViewModel.ActiveQuests)
            {
                CreateMarker(quest);
            }
        }

        private void CreateMarker(Quest quest)
        {
            if (_markerContainer == null || _markerTemplate == null)
            {
                return;
            }

            var questId = quest.QuestId.ToString();

            // A second add for the same quest keeps the existing marker, for example when the add
            // handler runs after a rebuild has already created it.
            if (_markers.ContainsKey(questId))
            {
                return;
            }

            // The wrapper returned by CloneTree is what gets positioned, shown and removed. If the
            // template lacks the named inner element, a plain element with the same name and class
            // is added so that styling still applies.
            var wrapper = _markerTemplate.CloneTree();
            var markerElement = wrapper.Q<VisualElement>("quest-marker");

            if (markerElement == null)
            {
                markerElement = new VisualElement();
                markerElement.name = "quest-marker";
                markerElement.AddToClassList("quest-marker");
                wrapper.Add(markerElement);
            }

            // Absolute positioning makes the left and top values set in ApplyMarkerPositionsUI
            // offsets from the container's corner.
            wrapper.style.position = Position.Absolute;
            wrapper.pickingMode = PickingMode.Ignore;

            _markerContainer.Add(wrapper);

            // IsVisible starts false, so the next late tick either hides the element or moves it
            // to its target.
            var markerData = new MarkerData
            {
                Element = wrapper,
                CurrentPosition = Vector2.zero,
                TargetPosition = Vector2.zero,
                IsVisible = false
            };

            _markers[questId] = markerData;
        }

        private void RemoveMarker(string questId)
        {
            if (!_markers.TryGetValue(questId, out var markerData))
            {
                return;
            }

            // The element is removed only when a container is set; the dictionary entry is dropped
            // either way.
            _markerContainer?.Remove(markerData.Element);
            _markers.Remove(questId);
        }

        /// <summary>
        /// Converts each quest's world target into a top-left position in UI units. Example: on a
        /// 1920x1080 screen with a 960x540 root, a target at screen point (960, 270) gives uiX =
        /// 960/1920*960 = 480 and uiY = (1080-270)/1080*540 = 405. Subtracting half of 24 from each
        /// gives a top-left of (468, 393).
        /// </summary>
        private void CalculateTargetPositions()
        {
            if (_uiWidth <= 0 || _uiHeight <= 0)
            {
                return;
            }

            foreach (var kvp in _markers)
            {
                var questId = kvp.Key;
                var markerData = kvp.Value;

                // A linear search for every marker, so each frame costs markers times active
                // quests. A quest that has left the collection hides its marker but does not
                // remove it.
                var quest = _questViewModel.ActiveQuests.FirstOrDefault(q => q.QuestId.ToString() == questId);

                if (quest == null)
                {
                    markerData.IsVisible = false;
                    continue;
                }

                // The service chooses the world point; a null result hides the marker.
                var worldPosition = _markerService.GetMarkerTargetPosition(quest, _questsBase);

                if (!worldPosition.HasValue)
                {
                    markerData.IsVisible = false;
                    continue;
                }

                var screenPosition = _camera.WorldToScreenPoint(worldPosition.Value);

                // A negative depth means the point is behind the camera, where the projected x and
                // y do not correspond to a visible spot, so the marker is hidden.
                if (screenPosition.z < 0)
                {
                    markerData.IsVisible = false;
                    continue;
                }

                var screenX = screenPosition.x;
                var screenY = screenPosition.y;

                // Points exactly on an edge count as on screen. Anything outside the screen
                // rectangle is hidden, with no clamping to the border.
                bool isOnScreen = screenX >= 0 && screenX <= Screen.width &&
                                  screenY >= 0 && screenY <= Screen.height;

                if (!isOnScreen)
                {
                    markerData.IsVisible = false;
                    continue;
                }

                var uiX = screenX / Screen.width * _uiWidth;
                // Screen y grows upward from the bottom, while UI Toolkit's top grows downward, so
                // y is flipped before scaling.
                var uiY = (Screen.height - screenY) / Screen.height * _uiHeight;

                var centeredX = uiX - MARKER_SIZE / 2f;
                var centeredY = uiY - MARKER_SIZE / 2f;

                markerData.TargetPosition = new Vector2(centeredX, centeredY);
                markerData.IsVisible = true;
            }
        }

        /// <summary>
        /// Writes the computed state into styles. A hidden marker's display is written only when it
        /// is not already None, which avoids a style write every frame. Visible markers are rounded
        /// to whole pixels and shown.
        /// </summary>
        private void ApplyMarkerPositionsUI()
        {
            foreach (var kvp in _markers)
            {
                var markerData = kvp.Value;

                if (!markerData.IsVisible)
                {
                    if (markerData.Element.style.display != DisplayStyle.None)
                    {
                        markerData.Element.style.display = DisplayStyle.None;
                    }

                    continue;
                }

                // Rounding keeps the marker on whole pixels, so 468.4 becomes 468. CurrentPosition
                // mirrors the values written to left and top.
                var snappedX = Mathf.Round(markerData.TargetPosition.x);
                var snappedY = Mathf.Round(markerData.TargetPosition.y);
                markerData.CurrentPosition = new Vector2(snappedX, snappedY);

                markerData.Element.style.display = DisplayStyle.Flex;
                markerData.Element.style.left = new Length(markerData.CurrentPosition.x, LengthUnit.Pixel);
                markerData.Element.style.top = new Length(markerData.CurrentPosition.y, LengthUnit.Pixel);
            }
        }

        /// <summary>
        /// Prefers the root's resolved layout size. When either dimension is not positive, for
        /// example before layout has run, the screen size is used instead.
        /// </summary>
        private void UpdateUISizes()
        {
            if (_root == null)
            {
                return;
            }

            var rootWidth = _root.resolvedStyle.width;
            var rootHeight = _root.resolvedStyle.height;

            if (rootWidth > 0 && rootHeight > 0)
            {
                _uiWidth = rootWidth;
                _uiHeight = rootHeight;
            }
            else
            {
                _uiWidth = Screen.width;
                _uiHeight = Screen.height;
            }
        }

        /// <summary>
        /// Keeps _uiWidth and _uiHeight in step when the root is resized.
        /// </summary>
        private void OnRootGeometryChanged(GeometryChangedEvent evt)
        {
            UpdateUISizes();
        }

        /// <summary>
        /// Loads the template only while the field is null. A missing asset leaves it null, and
        /// marker creation is then skipped.
        /// </summary>
        private void EnsureTemplatesLoaded()
        {
            if (_markerTemplate == null)
            {
                _markerTemplate = Resources.Load<VisualTreeAsset>("Prefabs/Ui/Quests/QuestMarker");
            }
        }

        /// <summary>
        /// Public entry point for a full rebuild of all markers.
        /// </summary>
        public void Refresh()
        {
            RefreshAllMarkers();
        }
    }
}
