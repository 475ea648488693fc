// Stand-in for UnityEngine.UIElements.UIDocument (UnityEngine.UIElementsModule): a root element built from
// visualTreeAsset, attached to the runtime panel while the component is enabled and active.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public class UIDocument : MonoBehaviour
    {
        [SerializeField] private VisualTreeAsset _visualTreeAsset;
        [SerializeField] private float _sortingOrder;
        private VisualElement _root;

        // Stand-in only: the documents on the panel (enabled and active), bottom to top.
        public static IEnumerable<UIDocument> All => Panel.Default.Documents.Where(d => d != null && d.isActiveAndEnabled).ToList();

        // Setting the asset rebuilds the tree at once once it exists, as Unity does for an enabled document.
        public VisualTreeAsset visualTreeAsset
        {
            get => _visualTreeAsset;
            set
            {
                _visualTreeAsset = value;
                if (_root != null)
                {
                    Rebuild();
                }
            }
        }

        public float sortingOrder
        {
            get => _sortingOrder;
            set
            {
                _sortingOrder = value;
                if (_root?.panel != null)
                {
                    Panel.Default.Attach(this, _root);
                }
            }
        }

        // Built on first use (OnEnable at the latest); it has a panel while the document is enabled and active.
        public VisualElement rootVisualElement
        {
            get
            {
                if (_root == null)
                {
                    _root = new VisualElement { name = name + "-container", pickingMode = PickingMode.Ignore, _document = this };
                    Rebuild();
                }

                return _root;
            }
        }

        private void Rebuild()
        {
            _root.Clear();
            if (_visualTreeAsset != null)
            {
                _visualTreeAsset.CloneTree(_root);
            }
        }

        private void OnEnable() => Panel.Default.Attach(this, rootVisualElement);

        private void OnDisable() => _root?.RemoveFromHierarchy();

        private void OnDestroy()
        {
            if (_root != null)
            {
                _root.RemoveFromHierarchy();
                ScheduledItem.All.RemoveAll(item => item.element.Top == _root);
            }
        }
    }
}
