// Stand-in for UnityEngine.MonoBehaviour (UnityEngine.CoreModule): script base with coroutines.
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// StartCoroutine passes work to Coroutines; on an inactive or detached object it logs an error
    /// and returns null, as Unity does.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool _started;
        internal bool _startQueued;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new System.NullReferenceException("routine is null");
            }
            if (_gameObject == null || !_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);
    }
}
