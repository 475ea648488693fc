// Stand-in for UnityEngine.Events (UnityEngine.CoreModule): UnityAction and UnityEvent with runtime listeners.

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);
}
