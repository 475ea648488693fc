using DG.Tweening;
using Game.Spawn;
using Game.Weapons.Views;
using UnityEngine;
using UnityEngine.UI;
using Game.Core.Interfaces;
using TMPro;
using Core.IdMapping;
using Game.Core.Uids;

namespace Game.Weapons.Capabilities
{
    /// <summary>
    /// 빨아들일 수 있는 개체의 기능을 담당합니다.
    /// 몬스터나 NPC에 부착하여 VacuumWeaponGun으로 흡입할 수 있도록 합니다.
    /// </summary>
    public class SuckableCapability : MonoBehaviour
    {
        [SerializeField] private string uid;
        [SerializeField] private EQuestEventIdType questEventId;
        [SerializeField] private Canvas suckTimeCanvas;
        [SerializeField] private Image suckBar;
        [SerializeField] private TMP_Text suckText;

        [SerializeField] private float endFlightDuration = 1f;
        [SerializeField] private float progressMoveSmoothTime = 0.15f;

        [SerializeField] private Transform moveRoot;
        [SerializeField] private bool returnToPoolOnCapture = true;

        /// <summary>포획 완료 후 머지 성공까지 머리 위 대기 시간(초).</summary>
        [SerializeField] private float holdDelay = 1f;

        /// <summary>포획 완료 후 총구 자식에 붙을 때 로컬 위치 오프셋.</summary>
        [SerializeField] private Vector3 muzzleLocalHoldOffset = Vector3.zero;

        /// <summary>흡입 완료 시 원본 크기에 곱해지는 배율 (1.0 = 원본 크기 유지, 0.5 = 절반 크기).</summary>
        [SerializeField] private float suctionScaleMultiplier = 0.5f;

        [SerializeField] private bool isNpc;

        /// <summary>포획을 끝까지 보여줄 최소 비행 시간(초).</summary>
        private const float MinFlightDuration = 0.1f;

        public Uid Uid => UidMappingService.GetOrCreateUid(uid);

        public string QuestEventId => questEventId.ToString();

        public bool IsCaptured => _isCaptured;

        public bool IsNpc => isNpc;

        /// <summary>
        /// 흡입 도중 또는 포획 완료 직후에는 이 개체로 이동할 수 없도록 이동 경로를 막습니다.
        /// </summary>
        public bool BlocksMovement =>
            _isEnding || _isCaptured || (suckTimeCanvas != null && suckTimeCanvas.gameObject.activeSelf);

        private Camera _camera;
        private Vector3 _spawnPosition;
        private Vector3 _spawnScale;
        private bool _hasSuctionStart;
        private bool _isEnding;
        private bool _isCaptured;
        private Transform _suctionTarget;
        /// <summary>흡입 시작 시점의 대상 위치. 대상이 없을 때 비행 목표로 쓰입니다.</summary>
        private Vector3 _suctionTargetPosition;
        /// <summary>포획 직전 원래 부모 Transform (복귀용)</summary>
        private Transform _originalParent;
        /// <summary>Awake 시점의 moveRoot 원래 부모 — 재풀링 시 복귀 대상</summary>
        private Transform _initialMoveRootParent;
        private bool _moveRootWasKinematic;
        private bool _kinematicOverridden;

        private Tween _progressTween;
        private Sequence _endSequence;
        private Rigidbody _moveRootRigidbody;
        private IPoolable _poolableObject;
        private VacuumWeaponView _vacuumWeaponView;
        
        protected virtual void Awake()
        {
            _camera = Camera.main;
            if (moveRoot == null)
            {
                moveRoot = transform;
            }

            _initialMoveRootParent = moveRoot.parent;

            _moveRootRigidbody = moveRoot.GetComponent<Rigidbody>();
            _poolableObject = GetComponent<IPoolable>();

            suckBar.fillAmount = 0;
            suckText.text = "";
            suckTimeCanvas.GetComponent<RectTransform>().rotation = Quaternion.identity;
            suckTimeCanvas.gameObject.SetActive(false);
            _spawnPosition = moveRoot.position;
            _spawnScale = moveRoot.localScale;

            _hasSuctionStart = false;
            _isEnding = false;
            _isCaptured = false;
            _suctionTarget = null;
            _originalParent = null;
            _kinematicOverridden = false;
        }

        private void OnDisable()
        {
            RestoreMoveRootParentAndPhysics();
        }

        private void LateUpdate()
        {
            // 흡입 시간 캔버스가 활성화되어 있을 때만 카메라를 바라보도록 설정합니다.
            if (!suckTimeCanvas.gameObject.activeSelf)
            {
                return;
            }
            
            Vector3 lookAtPosition = _camera.transform.position;
            
            suckTimeCanvas.transform.LookAt(lookAtPosition);
            suckTimeCanvas.transform.Rotate(0f, 180f, 0f);
        }


        /// <summary>
        /// 흡입 진행 상황 업데이트.
        /// </summary>
        public virtual void OnSuctionProgress(float current, float required)
        {
            // A zero or negative value on either side hides the bar and returns before dividing,
            // so a zero required time never reaches the fill ratio below.
            if (current <= 0 || required <= 0){
                suckTimeCanvas.gameObject.SetActive(false);
                return;
            }
            
            // Progress reports that arrive after the capture flight has started are ignored so
            // they cannot reopen or refill the bar.
            if (_isEnding || _isCaptured)
            {
                return;
            }
            
            // Fill is the fraction of required time done, e.g. 1.5 of 3 seconds gives 0.5; the
            // text shows elapsed seconds with one decimal.
            suckBar.fillAmount = current / required;
            suckText.text = $"{current:F1}";

            if (!_hasSuctionStart)
            {
                // Only the first progress report records a fallback destination, so a later camera
                // move does not change where the flight ends.
                _suctionTargetPosition = _suctionTarget != null ? _suctionTarget.position : _camera.transform.position;
                _hasSuctionStart = true;
            }
        }

        /// <summary>
        /// 흡입 시작. 무기에서 호출됩니다.
        /// </summary>
        public virtual void OnSuctionStart()
        {
            OnSuctionStart(null);
        }

        /// <summary>
        /// 흡입 시작. 대상 Transform을 받아 플레이어 앞으로 끌어옵니다.
        /// </summary>
        public virtual void OnSuctionStart(Transform target)
        {
            // Once capture has begun, a new start is ignored; only ResetSuction or ResetState can
            // clear these flags.
            if (_isEnding || _isCaptured)
            {
                return;
            }

            _endSequence?.Kill();
            _progressTween?.Kill();
            _suctionTarget = target;
            _vacuumWeaponView = _suctionTarget != null ? _suctionTarget.GetComponentInParent<VacuumWeaponView>() : null;
            _suctionTargetPosition = _suctionTarget != null ? _suctionTarget.position : _camera.transform.position;
            _hasSuctionStart = true;
            _isEnding = false;
            // The object may have been deactivated by an earlier reset, so it is reactivated
            // before the bar is shown.
            gameObject.SetActive(true);
            suckTimeCanvas.gameObject.SetActive(true);
        }

        /// <summary>
        /// 흡입 완료. 무기에서 호출됩니다. captured 여부와 무관하게 항상 대상에 달려옵니다.
        /// </summary>
        public void OnSuctionEnd()
        {
            OnSuctionEnd(0f);
        }

        /// <summary>
        /// 흡입 완료 (거리에 비례한 비행 시간 지원)
        /// </summary>
        /// <param name="weaponRange">무기 사거리 (0이면 기본 비행 시간 사용)</param>
        public void OnSuctionEnd(float weaponRange)
        {
            if (_isEnding || _isCaptured)
            {
                return;
            }

            _progressTween?.Kill();
            suckBar.fillAmount = 0;
            suckText.text = "";
            suckTimeCanvas.gameObject.SetActive(false);

            Vector3 targetPosition;
            // Destination priority is the live target, then the position recorded at start, then
            // the camera; a recorded position of exactly zero counts as not recorded.
            if (_suctionTarget != null)
            {
                targetPosition = _suctionTarget.position;
            }
            else if (_suctionTargetPosition != Vector3.zero)
            {
                targetPosition = _suctionTargetPosition;
            }
            else
            {
                targetPosition = _camera.transform.position;
            }

            // 거리에 비례한 비행 시간 계산
            float distance = Vector3.Distance(moveRoot.position, targetPosition);
            float flightDuration = endFlightDuration;

            if (weaponRange > 0f)
            {
                // Flight time scales with distance as a share of range, e.g. 1 second at 5 units
                // of a 10-unit range gives 0.5 seconds, with a floor of 0.1.
                flightDuration = endFlightDuration * (distance / weaponRange);
                flightDuration = Mathf.Max(flightDuration, MinFlightDuration);
            }

            _originalParent = moveRoot.parent;

            if (_suctionTarget != null)
            {
                // The rigidbody is made kinematic before reparenting so physics does not fight the
                // local tween while the target moves.
                PrepareMoveRootForCapture();
                moveRoot.SetParent(_suctionTarget);
                
                // 포획 완료 애니메이션: 대상의 자식이 된 뒤 로컬 목표 위치로 이동 + 원본 크기보다 작아짐
                _endSequence?.Kill();
                _endSequence = DOTween.Sequence();

                // Both flags are set before the tween runs so BlocksMovement and the early returns
                // apply for the whole flight and hold delay.
                _isEnding = true;
                _isCaptured = true;

                _endSequence
                    .Join(moveRoot.DOLocalMove(muzzleLocalHoldOffset, flightDuration).SetEase(Ease.InQuart))
                    .Join(
                        moveRoot.DOScale(_spawnScale * suctionScaleMultiplier, flightDuration)
                            .SetEase(Ease.InQuart)
                    )
                    .AppendInterval(holdDelay);
                // Killing the sequence early, by a reset or a new capture, still restores the
                // parent, scale and physics.
                _endSequence.OnKill(RestoreMoveRootParentAndPhysics);
                _endSequence.OnComplete(() =>
                {
                    TryPlayNpcBloodVfx();
                    // The final local position is snapped in case the hold delay let the inherited
                    // anchor drift.
                    moveRoot.localPosition = muzzleLocalHoldOffset;
                    RestoreMoveRootParentAndPhysics();
                    _isEnding = false;
                    if (returnToPoolOnCapture && _poolableObject != null)
                    {
                        _poolableObject.ReturnToPool();
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }
                });
            }
            else
            {
                // 대상이 없으면 타겟 위치로 이동
                _endSequence?.Kill();
                _endSequence = DOTween.Sequence();

                _isEnding = true;
                _isCaptured = true;

                _endSequence
                    .Join(MoveRootDOMove(targetPosition, flightDuration).SetEase(Ease.InQuart))
                    .Join(
                        moveRoot.DOScale(_spawnScale * suctionScaleMultiplier, flightDuration)
                            .SetEase(Ease.InQuart)
                    )
                    .AppendInterval(holdDelay);
                _endSequence.OnKill(RestoreMoveRootParentAndPhysics);
                _endSequence.OnComplete(() =>
                {
                    TryPlayNpcBloodVfx();
                    RestoreMoveRootParentAndPhysics();
                    _isEnding = false;
                    if (returnToPoolOnCapture && _poolableObject != null)
                    {
                        _poolableObject.ReturnToPool();
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }
                });
            }
        }

        /// <summary>NPC 대상일 때 흡입이 끝나면 총구 VFX에서 혈흔 파티클을 뿌립니다.</summary>
        private void TryPlayNpcBloodVfx()
        {
            if (!isNpc)
            {
                return;
            }

            _vacuumWeaponView?.PlayBloodVfx();
        }

        /// <summary>
        /// 흡입 완료 (captured 여부를 전달받는 경우) - 하위 호환성 유지
        /// </summary>
        public virtual void OnSuctionEnd(bool captured, float weaponRange)
        {
            OnSuctionEnd(weaponRange);
        }
        
        /// <summary>
        /// The captured flag is ignored; both overloads behave like OnSuctionEnd with the given or
        /// default range.
        /// </summary>
        public virtual void OnSuctionEnd(bool captured)
        {
            OnSuctionEnd(0f);
        }

        /// <summary>
        /// 흡입 상태를 리셋합니다.
        /// </summary>
        public void ResetSuction()
        {
            _progressTween?.Kill();
            _endSequence?.Kill();
            
            // A captured object stays hidden after reset, while an uncaptured one is kept active
            // so it can be sucked again; _isCaptured is left set here.
            if (_isCaptured)
            {
                RestoreMoveRootParentAndPhysics();
                
                suckBar.fillAmount = 0;
                suckText.text = "";
                suckTimeCanvas.gameObject.SetActive(false);

                gameObject.SetActive(false);
                _isEnding = false;
                return;
            }

            suckBar.fillAmount = 0;
            suckText.text = "";
            suckTimeCanvas.gameObject.SetActive(false);
            gameObject.SetActive(true);
            
            _isEnding = false;
        }

        /// <summary>
        /// 위치, UI, 상태까지 모두 초기화 (재소환 시 필요)
        /// </summary>
        public virtual void ResetState()
        {
            _progressTween?.Kill();
            _endSequence?.Kill();

            // The parent and scale are restored before the spawn position is written, so that
            // position is applied in the original hierarchy.
            RestoreMoveRootParentAndPhysics();
            moveRoot.position = _spawnPosition;
            moveRoot.localScale = _spawnScale;
            suckBar.fillAmount = 0;
            suckText.text = "";
            suckTimeCanvas.gameObject.SetActive(false);

            _hasSuctionStart = false;
            _isEnding = false;
            _isCaptured = false;
            _suctionTarget = null;
            _vacuumWeaponView = null;
            _originalParent = null;
        }

        /// <summary>
        /// 현재 위치와 스케일을 초기값으로 업데이트 (재소환 시 위치/각도 정보 반영)
        /// </summary>
        public virtual void UpdateInitialTransform()
        {
            // 진행 중인 트윈 취소
            _progressTween?.Kill();
            _endSequence?.Kill();
            
            // 현재 위치와 스케일을 초기값으로 설정
            _spawnPosition = moveRoot.position;
            _spawnScale = moveRoot.localScale;
            
            // 상태 초기화
            suckBar.fillAmount = 0;
            suckText.text = "";
            suckTimeCanvas.gameObject.SetActive(false);
            
            _hasSuctionStart = false;
            _isEnding = false;
            _isCaptured = false;
            _suctionTarget = null;
            _vacuumWeaponView = null;
        }

        private Tween MoveRootDOMove(Vector3 to, float duration)
        {
            if (_moveRootRigidbody != null)
            {
                return _moveRootRigidbody.DOMove(to, duration);
            }

            return moveRoot.DOMove(to, duration);
        }

        /// <summary>포획 후 상속 앵커가 회전/이동해도 피벗·스냅이 흔들리지 않도록 리지드바디를 잠시 고정합니다.</summary>
        private void PrepareMoveRootForCapture()
        {
            // The override flag makes this run once per capture, so the saved kinematic state is
            // not overwritten with the forced true.
            if (_moveRootRigidbody == null || _kinematicOverridden)
            {
                return;
            }

            _moveRootWasKinematic = _moveRootRigidbody.isKinematic;
            _moveRootRigidbody.linearVelocity = Vector3.zero;
            _moveRootRigidbody.angularVelocity = Vector3.zero;
            _moveRootRigidbody.isKinematic = true;
            _kinematicOverridden = true;
        }

        /// <summary>포획 시 바꾼 부모, 크기, 물리 설정을 원래대로 복구합니다.</summary>
        private void RestoreMoveRootParentAndPhysics()
        {
            if (moveRoot != null)
            {
                // A separate move root goes back under its Awake-time parent; when the root is
                // this object, it leaves the suction target for the parent it had before capture.
                if (moveRoot != transform)
                {
                    moveRoot.SetParent(_initialMoveRootParent);
                }
                else if (moveRoot.parent == _suctionTarget)
                {
                    moveRoot.SetParent(_originalParent);
                }

                // Scale is restored here too, so an object returned to the pool comes back at
                // spawn size.
                moveRoot.localScale = _spawnScale;
            }

            if (_moveRootRigidbody != null && _kinematicOverridden)
            {
                _moveRootRigidbody.isKinematic = _moveRootWasKinematic;
                _kinematicOverridden = false;
            }
        }
    }
}
