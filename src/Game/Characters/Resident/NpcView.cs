/*
 * Serves as the scene-side body of a resident NPC: it checks its required components in Awake,
 * exposes the agent, animator and behavior graph to the controller, and drives the world-space
 * suction progress bar. The controller feeds progress through UpdateSuctionTime, and FixedUpdate
 * keeps the bar turned toward the threatening player until ResetSuctionBar clears it. It also
 * hides the body, deactivates on capture and tweens jumps onto shelter points.
 */
using DG.Tweening;
using Game.Characters.Interfaces;
using Game.Core.Interfaces;
using Game.Weapons.Capabilities;
using TMPro;
using ModestTree;
using UnityEngine;
using UnityEngine.AI;
using Unity.Behavior;
using UnityEngine.UI;
using Canvas = UnityEngine.Canvas;
using RequireComponent = UnityEngine.RequireComponent;

namespace Game.Characters.Resident {
  [RequireComponent(typeof(NavMeshAgent), typeof(BehaviorGraphAgent), typeof(Animator))]
  public class NpcView : ACharacterView, IResidentView {
    [SerializeField]
    private Db.AI.Residents.AResidentAIData data;
    public Animator Animator { get; private set; }
    public NavMeshAgent NavMeshAgent { get; private set; }
    public BehaviorGraphAgent BehaviorAgent { get; private set; }
    public GameObject Go => gameObject;
    public string Name { get; private set; }

    [SerializeField]
    private Canvas suckTimeCanvas;
    
    [SerializeField]
    private Image suckBar;
    
    [SerializeField]
    private TMP_Text suckText;
    
    public Db.AI.Residents.AResidentAIData Data => data;
    
    private IPlayer _currentThreat;

    private Collider _collider;
    private SkinnedMeshRenderer meshRenderer;
    /// <summary>
    /// Fails fast with an exception naming the GameObject when the data asset, any suction UI
    /// reference or a required component is missing, then starts with the suction bar empty and
    /// hidden.
    /// </summary>
    private void Awake() {
      if (!data) {
        throw new System.NullReferenceException("Data is null on " + gameObject.name);
      }

      if (!suckTimeCanvas || !suckBar || !suckText) {
        throw new System.NullReferenceException("SuckCanvas, SuckBar or SuckText is null on " + gameObject.name);
      }
      
      Animator = GetComponent<Animator>() ?? throw new System.NullReferenceException("Animator is null on " + gameObject.name);
      NavMeshAgent = GetComponent<NavMeshAgent>() ?? throw new System.NullReferenceException("NavMeshAgent is null on " + gameObject.name);
      BehaviorAgent = GetComponent<BehaviorGraphAgent>() ?? throw new System.NullReferenceException("BehaviorAgent is null on " + gameObject.name);
      _collider = GetComponent<Collider>() ?? throw new System.NullReferenceException("Collider is null on " + gameObject.name);
      meshRenderer = GetComponentInChildren<SkinnedMeshRenderer>() ?? throw new System.NullReferenceException("MeshRenderer is null on " + gameObject.name);
      
      suckBar.fillAmount = 0;
      suckText.text = "";
      suckTimeCanvas.GetComponent<RectTransform>().rotation = Quaternion.identity;
      
      suckTimeCanvas.gameObject.SetActive(false);
    }

    private void FixedUpdate() {
      if (_currentThreat == null || !suckTimeCanvas.gameObject.activeSelf) {
        return;
      }

      var dir = _currentThreat.Position - suckTimeCanvas.transform.position;
      // LookRotation aims the canvas's forward axis at the player; the extra 180° yaw turns the
      // side a world-space canvas is read from, its back, toward the player.
      suckTimeCanvas.transform.rotation = Quaternion.LookRotation(dir);
      suckTimeCanvas.transform.Rotate(0, 180, 0);
    }

    public void SetVisibilityTo(bool valueValue) {
      _collider.enabled = valueValue;

      meshRenderer.enabled = valueValue;
    }

    public void OnCapture(Transform muzzle) {
      // Deactivates the whole GameObject unless a SuckableCapability is present and already
      // reports IsCaptured; a view without that component is always deactivated.
      var suckable = TryGetComponent(out SuckableCapability capability);
      if (suckable && capability.IsCaptured) {
        return;
      }
      
      gameObject.SetActive(false);
    }
    
    public Transform GetTransform() {
      return transform;
    }

    public void LookAt(Vector3 direction) {
      gameObject.transform.LookAt(direction);
    }

    public void UpdateSuctionTime(float current, float required, IPlayer target) {
      // The threat is stored before validation, so a null target also stops FixedUpdate from
      // turning the bar.
      _currentThreat = target;
      if (_currentThreat == null || current <= 0 || required <= 0) {
        Log.Warn("UpdateSuctionTime. _currentThreat is null or current <= 0 or required <= 0");
        suckTimeCanvas.gameObject.SetActive(false);
        return;
      }

      suckTimeCanvas.gameObject.SetActive(true);
      // With current 1.5 and required 3 the bar fills to 0.5 and reads 1.5.
      suckBar.fillAmount = current/required;
      suckText.text = $"{current:F1}";
    }
    
    public void ResetSuctionBar() {
      suckBar.fillAmount = 0;
      suckText.text = "";
      suckTimeCanvas.gameObject.SetActive(false);
      _currentThreat = null;
    }
    
    public void JumpInShelterPoint(Transform point) {
      if (point == null) {
        Log.Warn("JumpInShelterPoint: Target point is null");
        return;
      }
      // The agent is switched off so it does not pull the transform back while the tween moves it,
      // and this method leaves it off after landing.
      NavMeshAgent.enabled = false;
      float jumpPower = 2f;
      float jumpDuration = 0.5f;
      int numJumps = 1;
      transform.DOJump(point.position, jumpPower, numJumps, jumpDuration, false)
        .SetEase(Ease.InOutQuad)
        .OnComplete(() => {
          NavMeshAgent.transform.position = point.position;
          NavMeshAgent.Warp(point.position);
        });
    }
  }
}
