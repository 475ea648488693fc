/*
 * Pointer manipulator for one inventory slot that turns a left-button press, movement beyond 10
 * units, and a release into drag-and-drop calls on InventoryController. The press captures the
 * pointer so that move and up events keep reaching this slot after the pointer leaves it. On
 * release, a drop on another slot calls OnDrop, and a drop on the same slot or on an element with
 * no index calls OnEndDrag with that element. A drop over no slot is forwarded to a briquette or
 * ingredient drop zone if one is found, and otherwise ends with OnEndDrag(null).
 */
using Game.Currency;
using Game.Inventory.Signals;
using UnityEngine;
using UnityEngine.UIElements;

namespace Game.UI.Inventory
{
    /// <summary>
    /// Each instance stays bound to the single slot index it was constructed with.
    /// </summary>
    public class InventoryItemManipulator : Manipulator
    {
        private readonly InventoryController _controller;
        private readonly int _itemIndex;
        private bool _isDragging = false;
        private Vector2 _startPosition;

        public InventoryItemManipulator(InventoryController controller, int itemIndex)
        {
            _controller = controller;
            _itemIndex = itemIndex;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(OnPointerDown);
            target.RegisterCallback<PointerMoveEvent>(OnPointerMove);
            target.RegisterCallback<PointerUpEvent>(OnPointerUp);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(OnPointerDown);
            target.UnregisterCallback<PointerMoveEvent>(OnPointerMove);
            target.UnregisterCallback<PointerUpEvent>(OnPointerUp);
        }

        private void OnPointerDown(PointerDownEvent evt)
        {
            if (evt.button != 0) // ЛКМ
                return;

            _isDragging = false;
            _startPosition = evt.position;

            // Capture routes later events for this pointer to the target, and stopping propagation
            // keeps ancestors from handling the press.
            target.CapturePointer(evt.pointerId);
            evt.StopPropagation();
        }

        private void OnPointerMove(PointerMoveEvent evt)
        {
            // Ignores moves of pointers this slot has not captured, such as hovering without a
            // press.
            if (!target.HasPointerCapture(evt.pointerId))
                return;

            Vector2 delta = (Vector2)evt.position - _startPosition;
            float dragThreshold = 10f;

            // A press becomes a drag only after moving strictly more than 10 units, so a plain
            // click never calls OnBeginDrag; a move of (6, 8) has magnitude 10 and does not start
            // one.
            if (!_isDragging && delta.magnitude > dragThreshold)
            {
                _isDragging = true;
                _controller.OnBeginDrag(_itemIndex, target, (Vector2)evt.position);
            }

            if (_isDragging)
            {
                _controller.OnDrag(evt.position);
            }

            evt.StopPropagation();
        }

        private void OnPointerUp(PointerUpEvent evt)
        {
            if (!target.HasPointerCapture(evt.pointerId))
                return;

            // Capture is released on every captured up event, whether or not a drag happened.
            target.ReleasePointer(evt.pointerId);

            if (_isDragging)
            {
                VisualElement targetItem = _controller.FindItemElementAtPosition(evt.position);

                if (targetItem != null)
                {
                    int? targetIndex = _controller.GetItemIndex(targetItem);
                    if (targetIndex.HasValue)
                    {
                        if (targetIndex.Value != _itemIndex)
                        {
                            _controller.OnDrop(targetIndex.Value, targetItem);
                        }
                        else
                        {
                            _controller.OnEndDrag(targetItem);
                        }
                    }
                    else
                    {
                        _controller.OnEndDrag(targetItem);
                    }
                }
                else if (!TryHandleBriquetteDrop(evt) && !TryHandleIngredientDrop(evt))
                {
                    _controller.OnEndDrag(null);
                }
            }

            _isDragging = false;
            evt.StopPropagation();
        }

        /// <summary>
        /// Picks while ignoring the drag icon, so the icon under the pointer does not hide the
        /// zone. A pooled copy of the up event is retargeted and sent to the zone, disposed by
        /// using, and the controller is then told through DeferCancelDragWithoutInventoryAction.
        /// </summary>
        private bool TryHandleBriquetteDrop(PointerUpEvent evt)
        {
            VisualElement pickedElement = _controller.PickElementIgnoringDragIcon(evt.position);
            VisualElement briquetteDropZone = FindBriquetteDropZone(pickedElement);
            if (briquetteDropZone == null)
            {
                return false;
            }

            using (PointerUpEvent forwardedEvent = PointerUpEvent.GetPooled(evt))
            {
                forwardedEvent.target = briquetteDropZone;
                briquetteDropZone.SendEvent(forwardedEvent);
            }
            _controller.DeferCancelDragWithoutInventoryAction();

            return true;
        }

        private bool TryHandleIngredientDrop(PointerUpEvent evt)
        {
            VisualElement pickedElement = _controller.PickElementIgnoringDragIcon(evt.position);
            VisualElement ingredientDropZone = FindIngredientDropZone(pickedElement);
            if (ingredientDropZone == null)
            {
                return false;
            }

            using (PointerUpEvent forwardedEvent = PointerUpEvent.GetPooled(evt))
            {
                forwardedEvent.target = ingredientDropZone;
                ingredientDropZone.SendEvent(forwardedEvent);
            }
            _controller.DeferCancelDragWithoutInventoryAction();

            return true;
        }

        /// <summary>
        /// Walks from the picked element up its parents, so a drop on any descendant of the zone
        /// counts. A null start returns null.
        /// </summary>
        private VisualElement FindIngredientDropZone(VisualElement element)
        {
            VisualElement current = element;
            while (current != null)
            {
                if (current.name == "ingredient-drop-zone")
                {
                    return current;
                }

                current = current.parent;
            }

            return null;
        }

        /// <summary>
        /// Same parent walk as the ingredient search, matching "briquette-drop-zone" instead.
        /// </summary>
        private VisualElement FindBriquetteDropZone(VisualElement element)
        {
            VisualElement current = element;
            while (current != null)
            {
                if (current.name == "briquette-drop-zone")
                {
                    return current;
                }

                current = current.parent;
            }

            return null;
        }
    }
}
