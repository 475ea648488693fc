/*
 * Player scene view. Awake indexes weapon views by Uid and item visuals by the Uid mapped from
 * their currency id, then hides them all along with the interaction hint. SetActiveWeapon and the
 * held-item service's HeldItemChanged event then decide which visuals show. Start subscribes and
 * applies the current item, and OnDestroy unsubscribes.
 */
using System;
using System.Collections.Generic;
using Core.IdMapping;
using Game.Core.Uids;
using Game.PlayerHeldItem;
using Game.Weapons.Views;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using Label = UnityEngine.UIElements.Label;

namespace Game.Characters.Player
{
  public sealed class PlayerView : ACharacterView
  {


    public Camera playerCamera;
    
    public UIDocument interactionHint;
    
    [SerializeField]
    private AWeapon[] weaponViews;
    
    [Serializable]
    private struct HeldItemVisual
    {
      // currency id как в конфигах (например "soul_currency")
      public string currencyId;
      // Корневой GameObject, который включается, когда игрок держит valuable с этим id.
      public GameObject root;
    }
    
    [SerializeField]
    private HeldItemVisual[] heldItemViews;
    
    private readonly Dictionary<Uid, AWeapon> _weaponsByUid = new();
    /// <summary>
    /// Keys are Uids mapped from currencyId; SetActiveHeldItem only uses this map to check whether
    /// a Uid has any visual.
    /// </summary>
    private readonly Dictionary<Uid, GameObject> _heldItemsByUid = new();
    
    private Label _hintLabel;
    private VisualElement _hintContainer;
    private IPlayerHeldItemService _playerHeldItemService;

    [Inject]
    private void Construct(IPlayerHeldItemService playerHeldItemService)
    {
      _playerHeldItemService = playerHeldItemService;
    }

    private void Awake()
    {
      // WEAPON VIEWS
      if (weaponViews != null)
      {
        for (var i = 0; i < weaponViews.Length; i++)
        {
          var weaponView = weaponViews[i];
          // Null slots are skipped, so gaps in the serialized array are allowed.
          if (weaponView == null) continue;
          _weaponsByUid[weaponView.Uid] = weaponView;
          weaponView.SetActive(false);
        }
      }
      
      // HELD ITEM VIEWS
      if (heldItemViews != null)
      {
        for (var i = 0; i < heldItemViews.Length; i++)
        {
          var visual = heldItemViews[i];
          if (visual.root == null) continue;
          // Entries with a blank currency id are hidden and never indexed, and SetActiveHeldItem
          // can never turn them on.
          if (string.IsNullOrWhiteSpace(visual.currencyId))
          {
            visual.root.SetActive(false);
            continue;
          }

          var uid = UidMappingService.GetOrCreateUid(visual.currencyId);
          _heldItemsByUid[uid] = visual.root;
          visual.root.SetActive(false);
        }
      }
      
      // Unity's bool check treats a destroyed UIDocument as missing too, and the view throws
      // before the hint lookups below.
      if (!interactionHint)
      {
        throw new NullReferenceException("InteractionHint ui doc is null on " + name);
      }
      var root = interactionHint.rootVisualElement;
      _hintContainer = root.Q<VisualElement>("container");
      _hintLabel = _hintContainer.Q<Label>("hint-label");
      _hintContainer.style.display = DisplayStyle.None;
    }

    private void Start()
    {
      // Without the service nothing is subscribed, and every item visual stays hidden as Awake
      // left it.
      if (_playerHeldItemService == null)
      {
        return;
      }
      
      _playerHeldItemService.HeldItemChanged += OnHeldItemChanged;
      // Applying once after subscribing shows an item that was already held before this view
      // started.
      ApplyHeldItemState();
    }

    private void OnDestroy()
    {
      if (_playerHeldItemService == null)
      {
        return;
      }
      
      _playerHeldItemService.HeldItemChanged -= OnHeldItemChanged;
    }
    
    public void UpdateCapacityBar(int signalCurrent, int signalMax)
    {
      ModestTree.Log.Info($"UpdateCapacityBar {signalCurrent} {signalMax}");
    }

    public void TakeDamage(float damage)
    {
      ModestTree.Log.Info($"TakeDamage {damage}");
    }

    public void HideInteractionHint()
    {
      _hintLabel.text = string.Empty;
      _hintContainer.style.display = DisplayStyle.None;
    }

    public void ShowInteractionHint(string text)
    {
      _hintLabel.text = text;
      _hintContainer.style.display = DisplayStyle.Flex;
    }

    
    /// <summary>
    /// GetKeyDown is true only on the frame Escape is pressed, so Shift must already be held at
    /// that moment; Application.Quit has no effect inside the editor.
    /// </summary>
    private void Update()
    {
      if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Escape))
      {
        Application.Quit();
      }
    }

    public void TpTo(Vector3 tpToPosition)
    {
      transform.position = tpToPosition;
    }

    private void OnHeldItemChanged()
    {
      ApplyHeldItemState();
    }

    private void ApplyHeldItemState()
    {
      // A missing service, no held item or an empty HeldItem all map to Uid.Empty, which hides
      // every item visual.
      if (_playerHeldItemService == null || !_playerHeldItemService.HasHeldItem || !_playerHeldItemService.HeldItem.HasValue)
      {
        SetActiveHeldItem(Uid.Empty);
        return;
      }

      SetActiveHeldItem(_playerHeldItemService.HeldItem.Value.Uid);
    }

    private void SetActiveHeldItem(Uid currencyUid)
    {
      if (heldItemViews == null)
      {
        return;
      }

      // Unless the Uid is non-empty and indexed, every root is turned off; holding a currency that
      // has no configured visual hides all of them.
      var hasAnyView = !currencyUid.Equals(Uid.Empty) && _heldItemsByUid.ContainsKey(currencyUid);
      for (var i = 0; i < heldItemViews.Length; i++)
      {
        var visual = heldItemViews[i];
        var go = visual.root;
        if (go == null)
        {
          continue;
        }

        // Each entry's id is mapped again and compared, so if several entries share an id they all
        // show together, not just the one kept in the dictionary.
        var active = hasAnyView && !string.IsNullOrWhiteSpace(visual.currencyId) &&
                     UidMappingService.GetOrCreateUid(visual.currencyId).Equals(currencyUid);
        go.SetActive(active);
      }
    }

    /// <summary>
    /// Enables each non-null weapon view whose Uid equals uid and disables the rest; if several
    /// views share that Uid, all of them are shown.
    /// </summary>
    public void SetActiveWeapon(Uid uid)
    {
      var found = false;
      
      if (weaponViews != null)
      {
        for (var i = 0; i < weaponViews.Length; i++)
        {
          var w = weaponViews[i];
          if (w == null) continue;

          var active = w.Uid.Equals(uid);
          w.SetActive(active);
          if (active)
          {
            found = true;
          }
        }
      }

      // Фоллбек: если вид не найден, выключим всё.
      if (!found)
      {
        if (weaponViews != null)
        {
          for (var i = 0; i < weaponViews.Length; i++)
          {
            var w = weaponViews[i];
            if (w == null) continue;
            w.SetActive(false);
          }
        }
      }
    }
  }
}
