/*
 * Finds a character of a chosen type once at Start and later answers whether it stands within a
 * set distance and angle of this object's forward direction.
 */
using UnityEngine;

namespace Game.Characters.Resident.Actions {
  public class DetectCharacterType : MonoBehaviour {
    [SerializeField]
    private ECharacterType targetCharacterType;

    private Transform _target;
    private void Start() {
      // Only the first matching view found is kept; characters spawned after Start are not
      // considered.
      var baseCharacterViews = FindObjectsOfType<ACharacterView>();
      
      foreach (var baseCharacterView in baseCharacterViews) {
        if (baseCharacterView != null && baseCharacterView.CharacterType == targetCharacterType) {
          _target = baseCharacterView.transform;
          break;
        }
      }
    }
    [SerializeField] private float detectionDistance = 15f; // Радиус обнаружения
    [SerializeField] private float detectionAngle = 170f;  // Угол обнаружения (в градусах)
    public bool DetectCharacter() {
      if (_target == null) {
        return false; // Цель не назначена
      }

      Vector3 directionToTarget = _target.position - transform.position;

      // Проверка расстояния
      if (directionToTarget.magnitude > detectionDistance) {
        return false; // Цель вне радиуса
      }

      // Проверка угла
      float angle = Vector3.Angle(transform.forward, directionToTarget);
      return angle <= detectionAngle; // Цель в пределах угла обзора
    }
  }
}
