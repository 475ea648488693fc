using FMODUnity;
using UnityEngine;

namespace Game.Audio
{
  /// <summary>
  /// Scene singleton that plays FMOD events; other code reaches it through instance.
  /// </summary>
  public class AudioManager : MonoBehaviour
  {
    public static AudioManager instance { get; private set; }

    private void Awake()
    {
      // As in FMODEvents, a duplicate is only logged and the newest Awake replaces instance.
      if (instance != null)
      {
        Debug.LogError("Found more than one Audio Manager in the scene.");
      }
      instance = this;
    }

    /// <summary>
    /// Fire-and-forget: FMOD releases the event instance once it has played.
    /// </summary>
    public void PlayOneShot(EventReference sound, Vector3 worldPos)
    {
      RuntimeManager.PlayOneShot(sound, worldPos);
    }
  }
}
