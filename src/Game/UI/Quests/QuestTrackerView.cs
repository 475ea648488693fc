/*
 * Loads the tracker HUD layout into the attached UIDocument in Awake. In Start it hands the
 * layout's quest-tracker-container element to the injected controller and subscribes to objective
 * signals. Progress and completion signals become UpdateObjectiveProgress calls keyed by quest and
 * objective id strings. The subscriptions are removed when the object is destroyed.
 */
using Game.Quests.Signals;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Quests
{
    [RequireComponent(typeof(UIDocument))]
    public class QuestTrackerView : MonoBehaviour
    {
        private UIDocument _uiDocument;
        private QuestTrackerController _controller;
        private SignalBus _signalBus;

        [Inject]
        public void Construct(QuestTrackerController controller, SignalBus signalBus)
        {
            _controller = controller;
            _signalBus = signalBus;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
            {
                Debug.LogError("[QuestTrackerView] UIDocument component not found!");
                return;
            }

            var uxmlAsset = Resources.Load<VisualTreeAsset>("Prefabs/Ui/Quests/QuestTrackerHud");
            if (uxmlAsset == null)
            {
                Debug.LogError("[QuestTrackerView] QuestTrackerHud.uxml not found in Resources!");
                return;
            }

            // Assigning the asset makes the document build its root from this layout, which Start
            // then searches for the container.
            _uiDocument.visualTreeAsset = uxmlAsset;
        }

        private void Start()
        {
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[QuestTrackerView] Missing required components!");
                return;
            }

            // Start runs after Awake, so the layout assigned there is in place by the time the
            // container is looked up.
            var trackerRoot = _uiDocument.rootVisualElement.Q<VisualElement>("quest-tracker-container");

            if (trackerRoot != null)
            {
                _controller.InitializeUI(trackerRoot);
            }
            else
            {
                Debug.LogError("[QuestTrackerView] quest-tracker-container not found in UXML!");
            }

            // Signals are subscribed even when the container was not found. In that case no
            // tracker items exist, and updates return without effect.
            SubscribeToSignals();
        }

        private void OnDestroy()
        {
            UnsubscribeFromSignals();
        }

        private void SubscribeToSignals()
        {
            if (_signalBus == null)
            {
                return;
            }

            _signalBus.Subscribe<ObjectiveProgressUpdatedSignal>(OnObjectiveProgressUpdated);
            _signalBus.Subscribe<ObjectiveCompletedSignal>(OnObjectiveCompleted);
        }

        private void UnsubscribeFromSignals()
        {
            if (_signalBus == null)
            {
                return;
            }

            // TryUnsubscribe tolerates handlers that were never subscribed, as happens when Start
            // returned early.
            _signalBus.TryUnsubscribe<ObjectiveProgressUpdatedSignal>(OnObjectiveProgressUpdated);
            _signalBus.TryUnsubscribe<ObjectiveCompletedSignal>(OnObjectiveCompleted);
        }

        private void OnObjectiveProgressUpdated(ObjectiveProgressUpdatedSignal signal)
        {
            _controller?.UpdateObjectiveProgress(
                signal.QuestId.ToString(),
                signal.ObjectiveId.ToString(),
                signal.CurrentProgress,
                signal.RequiredProgress,
                signal.CurrentProgress >= signal.RequiredProgress
            );
        }

        private void OnObjectiveCompleted(ObjectiveCompletedSignal signal)
        {
            _controller?.UpdateObjectiveProgress(
                signal.QuestId.ToString(),
                signal.Objective.ObjectiveId.ToString(),
                signal.Objective.CurrentProgress,
                signal.Objective.RequiredProgress,
                true
            );
        }

        public void Refresh()
        {
            _controller?.Refresh();
        }
    }
}
