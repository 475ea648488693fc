/*
 * Shows at most one quest-state icon on its canvas, and in LateUpdate turns that canvas to face
 * the injected player. SetQuestState first calls Reset, which shows the canvas with all icons off,
 * then enables the icon matching the state, or hides the whole canvas for None.
 */
using System;
using Game.Characters.Interfaces;
using TMPro;
using UnityEngine;
using Zenject;

namespace Game.Characters.Lilith
{
  public sealed class LilithView : MonoBehaviour
  {
    public string uid;
    
    [SerializeField]
    private Canvas canvas;
    [SerializeField]
    private TMP_Text notAvailableIcon;
    [SerializeField] 
    private TMP_Text availableIcon;
    [SerializeField]
    private TMP_Text activeIcon;
    [SerializeField] 
    private TMP_Text completedIcon;
    
    [Inject]
    private IPlayer _player;


    private void LateUpdate()
    {
      // When the canvas is hidden, for example after the None state, the player position is not
      // read.
      if (!canvas.gameObject.activeSelf) return;
      var targetPosition = _player.Position;

      canvas.transform.LookAt(targetPosition);
      // LookAt aims the canvas's forward at the player; the 180° Y turn then flips it so forward
      // points away from the player.
      canvas.transform.Rotate(0, 180, 0);
    }

    public void SetQuestState(QuestGiverQuestsState state)
    {
      Reset();
      
      switch (state)
      {
        case QuestGiverQuestsState.NotAvailable:
          notAvailableIcon.gameObject.SetActive(true);
          break;
        case QuestGiverQuestsState.Available:
          availableIcon.gameObject.SetActive(true);
          break;
        case QuestGiverQuestsState.Active:
          activeIcon.gameObject.SetActive(true);
          break;
        case QuestGiverQuestsState.Completed:
          completedIcon.gameObject.SetActive(true);
          break;
        case QuestGiverQuestsState.None:
          canvas.gameObject.SetActive(false);
          break;
        default:
          // Any unhandled value throws after Reset has already run, leaving the canvas visible
          // with every icon off.
          throw new ArgumentOutOfRangeException(nameof(state), state, null);
      }
    }

    /// <summary>
    /// Unity also calls a MonoBehaviour method named Reset from the editor when the component is
    /// added or reset.
    /// </summary>
    private void Reset()
    {
      canvas.gameObject.SetActive(true);
      notAvailableIcon.gameObject.SetActive(false);
      availableIcon.gameObject.SetActive(false);
      activeIcon.gameObject.SetActive(false);
      completedIcon.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// The target keeps this object's own height, so it turns only around Y; a character 2 units
    /// higher causes no tilt.
    /// </summary>
    public void LookAtCharacter(Vector3 characterPosition)
    {
      // Поворачиваем объект по оси Y (как "голову")
      var targetDirection = new Vector3(characterPosition.x, transform.position.y, characterPosition.z);
      gameObject.transform.LookAt(targetDirection);
    }
  }
}
