/*
 * Holds FMOD event references assigned in the Inspector, which code can read but not set. The
 * static instance property exposes the component that ran Awake most recently.
 */
using UnityEngine;

namespace Game.Audio
{
  public class FMODEvents : MonoBehaviour
  {
    [field: Header("Ui SFX")]
    [field: SerializeField] public FMODUnity.EventReference buttonClick { get; private set; }
    
    [field: Header("Ambience")]
    [field: SerializeField] public FMODUnity.EventReference ambience { get; private set; }
    [field: Header("Music")]
    [field: SerializeField] public FMODUnity.EventReference music { get; private set; }
    [field: Header("Player SFX")]
    [field: SerializeField] public FMODUnity.EventReference playerFootsteps { get; private set; }
    [field: Header("Coin SFX")]
    [field: SerializeField] public FMODUnity.EventReference coinCollected { get; private set; }
    [field: SerializeField] public FMODUnity.EventReference coinIdle { get; private set; }
    
    
    public static FMODEvents instance { get; private set; }
    
    private void Awake()
    {
      // A second instance only logs an error; it still replaces the first, so instance ends up
      // pointing at whichever Awake ran last.
      if (instance != null)
      {
        Debug.LogError("Found more than one FMOD Events instance in the scene.");
      }
      instance = this;
    }
  }
}
